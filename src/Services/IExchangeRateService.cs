using System.Threading.Tasks;

namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// Kur kaynaklarının tümü burada: TCMB, yedek API, son kaydedilen değer ve elle girilen kur.
    /// </summary>
    public interface IExchangeRateService
    {
        /// <summary>
        /// Mevcut döviz kurunu getirir.
        /// </summary>
        /// <returns>Dolar kuru</returns>
        Task<ExchangeRateResult> GetCurrentExchangeRateAsync();

        /// <summary>
        /// TCMB API'sinden dolar kurunu getirir.
        /// </summary>
        /// <returns>Dolar kuru veya null</returns>
        Task<ExchangeRateResult> GetExchangeRateFromTCMBAsync();

        /// <summary>
        /// API yedek kaynağından döviz kurunu getirir.
        /// </summary>
        /// <returns>Dolar kuru veya null</returns>
        Task<ExchangeRateResult> GetExchangeRateFromBackupAPIAsync();

        /// <summary>
        /// Son kaydedilen döviz kurunu getirir.
        /// </summary>
        /// <returns>Son kaydedilen dolar kuru</returns>
        Task<ExchangeRateResult> GetLastSavedExchangeRateAsync();

        /// <summary>
        /// Manuel girilen döviz kurunu kaydeder.
        /// </summary>
        /// <param name="rate">Manuel döviz kuru</param>
        Task SaveManualExchangeRateAsync(decimal rate);

        /// <summary>
        /// Mevcut döviz kurunu getirir
        /// </summary>
        Task<decimal> GetCurrentRateAsync();

        /// <summary>
        /// Belirtilen tarihteki dolar/TL kurunu getirir
        /// </summary>
        /// <param name="date">Tarih (YYYY-MM-DD)</param>
        /// <returns>Dolar/TL kuru</returns>
        Task<decimal> GetRateAsync(string date);

        /// <summary>
        /// Kuru günceller
        /// </summary>
        /// <param name="rate">Dolar/TL kuru</param>
        Task<bool> UpdateRateAsync(decimal rate);
    }
}
