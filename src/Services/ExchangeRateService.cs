/*
 * GetCurrentExchangeRateAsync returns the stored rate in manual mode. Otherwise it tries TCMB's
 * today file, then FreeCurrency only if TCMB failed, and stores any fetched rate through the
 * settings service; if both fail it falls back to the stored rate. Each source method catches its
 * own errors, logs a warning and returns a Failure, so the chain keeps going. GetCurrentRateAsync
 * turns a final Failure into an exception. GetRateAsync reads a past day's TCMB file directly,
 * with no fallback and no storing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// USD/TL rate from the central bank's (TCMB) daily rates, then the FreeCurrency API, then the
    /// last saved rate; in manual mode the stored manual rate. Fetched rates are stored in settings.
    /// </summary>
    public class ExchangeRateService : IExchangeRateService
    {
        /// <summary>
        /// Points both sources at another server (for example one on 127.0.0.1 in tests) in place
        /// of the real addresses.
        /// </summary>
        public const string ServerVariable = "BORUSATIS_RATE_SERVER";

        /// <summary>
        /// Shared by every instance; the 10-second timeout makes a stalled source fail, so the next
        /// one is tried.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly ISettingsService _settingsService;
        private readonly ILogService _logService;
        private readonly string _tcmbBaseUrl;
        private readonly string _freeCurrencyUrl;

        public ExchangeRateService(ISettingsService settingsService, ILogService logService)
        {
            _settingsService = settingsService;
            _logService = logService;
            // Trimming a trailing slash makes a server value with or without one give the same
            // paths, such as the server followed by /kurlar/today.xml.
            var server = Environment.GetEnvironmentVariable(ServerVariable)?.TrimEnd('/');
            _tcmbBaseUrl = (server ?? "https://www.tcmb.gov.tr") + "/kurlar/";
            _freeCurrencyUrl = (server ?? "https://api.freecurrencyapi.com") + "/v1/latest";
        }

        public async Task<ExchangeRateResult> GetCurrentExchangeRateAsync()
        {
            try
            {
                // Manual mode makes no request and leaves the update timestamp as it was.
                if (await _settingsService.GetUseManualExchangeRateAsync())
                {
                    return ExchangeRateResult.Success(await _settingsService.GetExchangeRateAsync(), "Manuel");
                }

                var result = await GetExchangeRateFromTCMBAsync();
                if (!result.IsSuccess)
                {
                    // The backup API is asked only when TCMB failed.
                    result = await GetExchangeRateFromBackupAPIAsync();
                }

                if (result.IsSuccess)
                {
                    // Storing also stamps LastExchangeRateUpdate, which is what later lets
                    // GetLastSavedExchangeRateAsync offer this rate.
                    await _settingsService.UpdateExchangeRateAsync(result.Rate);
                    return result;
                }

                // Both sources failed, so the result is the stored rate or a Failure.
                return await GetLastSavedExchangeRateAsync();
            }
            catch (Exception ex)
            {
                // Reached when a settings read or write throws; source failures are already caught
                // inside their own methods.
                _logService.LogError($"Döviz kuru alınırken hata: {ex.Message}");
                return ExchangeRateResult.Failure(ex.Message);
            }
        }

        public async Task<ExchangeRateResult> GetExchangeRateFromTCMBAsync()
        {
            try
            {
                return ExchangeRateResult.Success(await ReadTcmbRateAsync("today.xml"), "TCMB");
            }
            catch (Exception ex)
            {
                _logService.LogWarning($"TCMB kuru alınamadı: {ex.Message}");
                return ExchangeRateResult.Failure($"TCMB kuru alınamadı: {ex.Message}");
            }
        }

        public async Task<ExchangeRateResult> GetExchangeRateFromBackupAPIAsync()
        {
            try
            {
                var apiKey = await _settingsService.GetFreeCurrencyApiKeyAsync();
                // Without a key no request is made.
                if (string.IsNullOrWhiteSpace(apiKey))
                {
                    return ExchangeRateResult.Failure("FreeCurrency API anahtarı tanımlı değil.");
                }

                // Escaping keeps characters such as & or + in the key from changing the query.
                var url = $"{_freeCurrencyUrl}?apikey={Uri.EscapeDataString(apiKey)}&base_currency=USD&currencies=TRY";
                using var document = JsonDocument.Parse(await HttpClient.GetStringAsync(url));
                // Any reply without data.TRY throws, and the catch below turns that into a
                // Failure.
                var rate = document.RootElement.GetProperty("data").GetProperty("TRY").GetDecimal();
                // Kept to four decimals: 32.123456 becomes 32.1235.
                return ExchangeRateResult.Success(Math.Round(rate, 4), "FreeCurrency API");
            }
            catch (Exception ex)
            {
                _logService.LogWarning($"Yedek API kuru alınamadı: {ex.Message}");
                return ExchangeRateResult.Failure($"Yedek API kuru alınamadı: {ex.Message}");
            }
        }

        public async Task<ExchangeRateResult> GetLastSavedExchangeRateAsync()
        {
            try
            {
                // MinValue means no rate was ever stored, so the settings default of 1 is not
                // reported as a real rate.
                if (await _settingsService.GetLastExchangeRateUpdateAsync() == DateTime.MinValue)
                {
                    return ExchangeRateResult.Failure("Kayıtlı döviz kuru bulunamadı.");
                }

                return ExchangeRateResult.Success(await _settingsService.GetExchangeRateAsync(), "Son kaydedilen kur");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Kayıtlı kur okunurken hata: {ex.Message}");
                return ExchangeRateResult.Failure(ex.Message);
            }
        }

        public async Task SaveManualExchangeRateAsync(decimal rate)
        {
            // This also stamps the update time, but it does not switch manual mode on.
            await _settingsService.UpdateExchangeRateAsync(rate);
            _logService.LogInformation($"Manuel döviz kuru kaydedildi: {rate:N4}");
        }

        /// <summary>
        /// Throws when no rate can be had, so a caller never converts prices at 0.
        /// </summary>
        public async Task<decimal> GetCurrentRateAsync()
        {
            var result = await GetCurrentExchangeRateAsync();
            if (!result.IsSuccess)
            {
                throw new InvalidOperationException($"Döviz kuru alınamadı: {result.ErrorMessage}");
            }
            return result.Rate;
        }

        public async Task<decimal> GetRateAsync(string date)
        {
            // The date must be exactly yyyy-MM-dd; the day is formatted into TCMB's folder yyyyMM
            // and file ddMMyyyy.xml. Parse and request errors reach the caller.
            var day = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return await ReadTcmbRateAsync($"{day:yyyyMM}/{day:ddMMyyyy}.xml");
        }

        public async Task<bool> UpdateRateAsync(decimal rate)
        {
            try
            {
                // Errors are logged and reported as false, not thrown.
                await _settingsService.UpdateExchangeRateAsync(rate);
                return true;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Döviz kuru güncellenirken hata: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The USD selling rate (ForexSelling) from one of TCMB's daily rate files.
        /// </summary>
        private async Task<decimal> ReadTcmbRateAsync(string file)
        {
            var document = XDocument.Parse(await HttpClient.GetStringAsync(_tcmbBaseUrl + file));
            // First throws when the file lists no USD entry.
            var usd = document.Descendants("Currency").First(c => (string)c.Attribute("CurrencyCode") == "USD");
            // The file writes decimals with a dot, hence the invariant culture.
            return decimal.Parse(usd.Element("ForexSelling").Value, CultureInfo.InvariantCulture);
        }
    }
}
