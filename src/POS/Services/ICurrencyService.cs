using System.Threading.Tasks;

namespace POS.Services
{
    /// <summary>
    /// USD kurları ile ilgili işlemleri yöneten servis arayüzü
    /// </summary>
    public interface ICurrencyService
    {
        /// <summary>
        /// Güncel USD/TRY kurunu getirir.
        /// </summary>
        decimal GetUSDRate();

        /// <summary>
        /// USD/TRY kurunu güncelleme işlemini icra eder.
        /// </summary>
        /// <returns>Asenkron işlem</returns>
        Task UpdateRatesAsync();

        /// <summary>
        /// USD/TRY kurunu manuel olarak günceller.
        /// </summary>
        /// <param name="rate">Yeni USD/TRY kuru</param>
        void SetManualRate(decimal rate);
    }
}
