/*
 * Declares application settings that are read and written asynchronously, grouped into exchange
 * rate, quick-sale display, rounding, API key, printer and backup groups. Values that belong
 * together are returned as named tuples, and each tuple has matching setters.
 */
using System;
using System.Threading.Tasks;

namespace BoruSatisProgrami.Services;

public interface ISettingsService
{
    // Döviz kuru ayarları
    Task<decimal> GetExchangeRateAsync();
    Task UpdateExchangeRateAsync(decimal rate);
    Task<bool> GetUseManualExchangeRateAsync();
    Task UpdateUseManualExchangeRateAsync(bool useManual);

    // Hızlı satış ayarları
    Task<(bool ShowPrice, bool ShowStock)> GetSettingsAsync();
    /// <summary>
    /// Takes the two flags in the same order that GetSettingsAsync returns them, ShowPrice first.
    /// </summary>
    Task UpdateQuickSaleSettingsAsync(bool showPrice, bool showStock);

    // Yuvarlama ayarları
    Task<(bool UseRounding, int RoundingType)> GetRoundingSettingsAsync();
    /// <summary>
    /// roundingType is a plain int with no enum attached, so its allowed values are set by the
    /// implementation.
    /// </summary>
    Task UpdateRoundingSettingsAsync(bool useRounding, int roundingType);

    // Son döviz kuru güncelleme zamanı
    Task<DateTime> GetLastExchangeRateUpdateAsync();
    
    // FreeCurrency API ayarları
    Task<string> GetFreeCurrencyApiKeyAsync();
    /// <summary>
    /// The key is passed as plain text.
    /// </summary>
    Task UpdateFreeCurrencyApiKeyAsync(string apiKey);

    // Yazıcı ayarları
    Task<(string PrinterName, string BarcodeType, int BarcodeSize, string PaperSize, bool ShowBrand, bool ShowProductName, bool ShowPrice, string PriceCurrency)> GetPrinterSettingsAsync();
    /// <summary>
    /// Each setter from here on changes one field of the tuple returned by GetPrinterSettingsAsync.
    /// </summary>
    Task UpdatePrinterNameAsync(string printerName);
    Task UpdateBarcodeTypeAsync(string barcodeType);
    Task UpdateBarcodeSizeAsync(int size);
    Task UpdatePaperSizeAsync(string size);
    Task UpdateShowBrandAsync(bool show);
    Task UpdateShowProductNameAsync(bool show);
    Task UpdateShowPriceAsync(bool show);
    Task UpdatePriceCurrencyAsync(string currency);
    /// <summary>
    /// Writes all eight printer fields at once, using the same tuple shape that
    /// GetPrinterSettingsAsync returns.
    /// </summary>
    Task UpdatePrinterSettingsAsync((string PrinterName, string BarcodeType, int BarcodeSize, string PaperSize, bool ShowBrand, bool ShowProductName, bool ShowPrice, string PriceCurrency) settings);

    // Yedekleme ayarları
    Task<(bool UseAutoBackup, string BackupPath)> GetBackupSettingsAsync();
    Task UpdateUseAutoBackupAsync(bool useAutoBackup);
    /// <summary>
    /// Sets the folder path only; turning automatic backup on or off is done separately by
    /// UpdateUseAutoBackupAsync.
    /// </summary>
    Task UpdateBackupPathAsync(string backupPath);
}
