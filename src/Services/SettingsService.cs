/*
 * Every getter reads a row's text through AppDbContext.GetSettingAsync, substitutes the default's
 * text when the row is missing, and parses the result. Every setter turns its values into
 * invariant text and hands them to SaveSettingsAsync, which adds or updates rows and saves once
 * per call. Setters that take several values therefore store them together, while the single-value
 * printer and backup setters each save and log on their own. ExchangeRateService relies on the
 * rate and its timestamp being written in one call.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BoruSatisProgrami.Data;

namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// Keeps every setting as a text row in the program's database, so it survives a restart. A
    /// setting never written reads as its default.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly AppDbContext _context;
        private readonly ILogService _logService;

        public SettingsService(AppDbContext context, ILogService logService)
        {
            _context = context;
            _logService = logService;
        }

        /// <summary>
        /// Only a missing row takes the default; a stored empty string comes back as it is.
        /// </summary>
        private async Task<string> GetAsync(string key, string defaultValue) =>
            await _context.GetSettingAsync(key) ?? defaultValue;

        /// <summary>
        /// Wraps one pair so that single-value setters share the batch path.
        /// </summary>
        private Task SetAsync(string key, object value) => SetAsync((key, value));

        /// <summary>
        /// Writes the values as invariant text in one save.
        /// </summary>
        private async Task SetAsync(params (string Key, object Value)[] values)
        {
            // Invariant text keeps reads independent of the user's culture: 32.5 is stored as
            // 32.5, never 32,5, and a bool as True or False.
            await _context.SaveSettingsAsync(values.Select(v => (v.Key, Convert.ToString(v.Value, CultureInfo.InvariantCulture))).ToArray());
            _logService.LogInformation($"Ayar kaydedildi: {string.Join(", ", values.Select(v => v.Key))}");
        }

        /// <summary>
        /// The default's ToString gives True or False, which bool.Parse reads; stored text that is
        /// not a bool throws to the caller.
        /// </summary>
        private async Task<bool> GetBoolAsync(string key, bool defaultValue) =>
            bool.Parse(await GetAsync(key, defaultValue.ToString()));

        /// <summary>
        /// Parsed with the invariant culture, matching how SetAsync writes it.
        /// </summary>
        private async Task<int> GetIntAsync(string key, int defaultValue) =>
            int.Parse(await GetAsync(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

        // Döviz kuru ayarları: the rate is never 0, since MainWindow divides by it.
        public async Task<decimal> GetExchangeRateAsync() =>
            decimal.Parse(await GetAsync("ExchangeRate", "1"), CultureInfo.InvariantCulture);

        /// <summary>
        /// Rate and timestamp go in one save; the o format keeps the full round-trip date and time.
        /// </summary>
        public Task UpdateExchangeRateAsync(decimal rate) =>
            SetAsync(("ExchangeRate", rate), ("LastExchangeRateUpdate", DateTime.Now.ToString("o")));

        public Task<bool> GetUseManualExchangeRateAsync() => GetBoolAsync("UseManualExchangeRate", false);

        public Task UpdateUseManualExchangeRateAsync(bool useManual) => SetAsync("UseManualExchangeRate", useManual);

        public async Task<DateTime> GetLastExchangeRateUpdateAsync()
        {
            // A null default, rather than a date, lets a never-written timestamp be told apart.
            var text = await GetAsync("LastExchangeRateUpdate", null);
            // RoundtripKind keeps the Kind written by the o format, so a local time reads back as
            // local.
            return text == null ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        // Hızlı satış ayarları
        public async Task<(bool ShowPrice, bool ShowStock)> GetSettingsAsync() =>
            (await GetBoolAsync("QuickSaleShowPrice", true), await GetBoolAsync("QuickSaleShowStock", true));

        /// <summary>
        /// Both flags are stored in one save.
        /// </summary>
        public Task UpdateQuickSaleSettingsAsync(bool showPrice, bool showStock) =>
            SetAsync(("QuickSaleShowPrice", showPrice), ("QuickSaleShowStock", showStock));

        // Yuvarlama ayarları: off until the user turns it on.
        public async Task<(bool UseRounding, int RoundingType)> GetRoundingSettingsAsync() =>
            (await GetBoolAsync("UseRounding", false), await GetIntAsync("RoundingType", 5));

        /// <summary>
        /// Written together, so the flag and the step always come from the same save.
        /// </summary>
        public Task UpdateRoundingSettingsAsync(bool useRounding, int roundingType) =>
            SetAsync(("UseRounding", useRounding), ("RoundingType", roundingType));

        // FreeCurrency API ayarları
        public Task<string> GetFreeCurrencyApiKeyAsync() => GetAsync("FreeCurrencyApiKey", string.Empty);

        /// <summary>
        /// An empty key makes ExchangeRateService skip the FreeCurrency request.
        /// </summary>
        public Task UpdateFreeCurrencyApiKeyAsync(string apiKey) => SetAsync("FreeCurrencyApiKey", apiKey);

        // Yazıcı ayarları: an empty paper size is read by SettingsWindow as 80mm.
        public async Task<(string PrinterName, string BarcodeType, int BarcodeSize, string PaperSize, bool ShowBrand, bool ShowProductName, bool ShowPrice, string PriceCurrency)> GetPrinterSettingsAsync() =>
            (await GetAsync("PrinterName", string.Empty),
             await GetAsync("BarcodeType", "CODE128"),
             await GetIntAsync("BarcodeSize", 50),
             await GetAsync("PaperSize", string.Empty),
             await GetBoolAsync("ShowBrand", true),
             await GetBoolAsync("ShowProductName", true),
             await GetBoolAsync("ShowPrice", true),
             await GetAsync("PriceCurrency", "TL"));

        /// <summary>
        /// Each single-value setter here saves and logs separately; UpdatePrinterSettingsAsync
        /// writes all eight values in one save.
        /// </summary>
        public Task UpdatePrinterNameAsync(string printerName) => SetAsync("PrinterName", printerName);

        public Task UpdateBarcodeTypeAsync(string barcodeType) => SetAsync("BarcodeType", barcodeType);

        public Task UpdateBarcodeSizeAsync(int size) => SetAsync("BarcodeSize", size);

        public Task UpdatePaperSizeAsync(string size) => SetAsync("PaperSize", size);

        public Task UpdateShowBrandAsync(bool show) => SetAsync("ShowBrand", show);

        public Task UpdateShowProductNameAsync(bool show) => SetAsync("ShowProductName", show);

        public Task UpdateShowPriceAsync(bool show) => SetAsync("ShowPrice", show);

        public Task UpdatePriceCurrencyAsync(string currency) => SetAsync("PriceCurrency", currency);

        /// <summary>
        /// Its keys match those read by GetPrinterSettingsAsync.
        /// </summary>
        public Task UpdatePrinterSettingsAsync((string PrinterName, string BarcodeType, int BarcodeSize, string PaperSize, bool ShowBrand, bool ShowProductName, bool ShowPrice, string PriceCurrency) settings) =>
            SetAsync(
                ("PrinterName", settings.PrinterName),
                ("BarcodeType", settings.BarcodeType),
                ("BarcodeSize", settings.BarcodeSize),
                ("PaperSize", settings.PaperSize),
                ("ShowBrand", settings.ShowBrand),
                ("ShowProductName", settings.ShowProductName),
                ("ShowPrice", settings.ShowPrice),
                ("PriceCurrency", settings.PriceCurrency));

        // Yedekleme ayarları: no backup happens without a path.
        public async Task<(bool UseAutoBackup, string BackupPath)> GetBackupSettingsAsync() =>
            (await GetBoolAsync("UseAutoBackup", false), await GetAsync("BackupPath", string.Empty));

        public Task UpdateUseAutoBackupAsync(bool useAutoBackup) => SetAsync("UseAutoBackup", useAutoBackup);

        /// <summary>
        /// An empty path is stored as empty text and reads back the same way.
        /// </summary>
        public Task UpdateBackupPathAsync(string backupPath) => SetAsync("BackupPath", backupPath);
    }
}
