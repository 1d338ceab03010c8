using System.Threading.Tasks;

namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// Deneme süresi ve lisans anahtarı kontrolleri birlikte; anahtar kaydı ile doğrulama ayrı
    /// çağrılardır.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Lisansın geçerli olup olmadığını kontrol eder
        /// </summary>
        /// <returns>Lisans geçerliyse true, değilse false</returns>
        Task<bool> IsLicenseValidAsync();

        /// <summary>
        /// Lisansı doğrular
        /// </summary>
        /// <param name="licenseKey">Doğrulanacak lisans anahtarı</param>
        /// <returns>Doğrulama sonucu (true = başarılı, false = başarısız)</returns>
        Task<bool> ValidateLicenseKeyAsync(string licenseKey);

        /// <summary>
        /// Lisansı kaydeder
        /// </summary>
        /// <param name="licenseKey">Kaydedilecek lisans anahtarı</param>
        Task SaveLicenseKeyAsync(string licenseKey);
        
        /// <summary>
        /// Kayıtlı lisans anahtarını alır
        /// </summary>
        /// <returns>Lisans anahtarı veya null</returns>
        Task<string> GetLicenseKeyAsync();

        /// <summary>
        /// Lisans kullanılıyor mu?
        /// </summary>
        /// <returns>Lisans kullanılıyorsa true, değilse false</returns>
        Task<bool> HasLicenseKeyAsync();
        
        /// <summary>
        /// Trial durumunu kontrol eder
        /// </summary>
        /// <returns>(Trial aktif mi, kalan gün)</returns>
        Task<(bool isTrialActive, int remainingDays)> GetTrialStatusAsync();
    }
}
