/*
 * Drives a settings dialog that loads stored exchange-rate, rounding, printer, receipt, backup and
 * license values into its controls, and writes most changes back through the settings service as
 * soon as the user makes them. The constructor fills the printer list, then the stored settings,
 * then the license panel. The _isInitializing flag stops the change handlers from writing while
 * LoadSettings is still pushing stored values into the controls. Rounding is the exception: its
 * controls only change the UI, and the chosen values are written when Save is clicked, so Cancel
 * discards them but not the changes other handlers already saved. Exchange-rate and license
 * actions go through their own services, and the license panel is rebuilt after the license dialog
 * reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Media;
using BoruSatisProgrami.Services;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Windows;
using System.Linq;

namespace BoruSatisProgrami.Windows
{
    public partial class SettingsWindow : MetroWindow
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IExchangeRateService _exchangeRateService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Starts true and is cleared only as the last step of a successful LoadSettings; every
        /// guarded handler returns at once while it is set. If LoadSettings throws before that
        /// step, the flag stays true for the life of the window and those handlers save nothing.
        /// </summary>
        private bool _isInitializing = true;

        public SettingsWindow(
            ILogService logService, 
            ISettingsService settingsService,
            IExchangeRateService exchangeRateService,
            ILicenseService licenseService)
        {
            InitializeComponent();
            _logService = logService;
            _settingsService = settingsService;
            _exchangeRateService = exchangeRateService;
            _licenseService = licenseService;
            
            // The printer list comes first: LoadSettings runs to its end before it returns (the
            // database answers at once), selects the stored printer last and then clears
            // _isInitializing, so the default printer is never saved over the stored one.
            LoadPrinters();
            LoadSettings();
            // LoadSettings and LoadLicenseInfo are async void, so each runs until its first
            // unfinished await and the constructor returns without waiting for it. Both catch and
            // report their own errors, so nothing reaches the constructor.
            LoadLicenseInfo();
        }

        // Yazıcıları yükle
        private void LoadPrinters()
        {
            try
            {
                // InstalledPrinters is a non-generic collection of printer-name strings, so
                // Cast<string> is needed before ToList. These plain strings are what
                // PrinterComboBox_SelectionChanged later reads back with an 'as string' cast.
                var printers = PrinterSettings.InstalledPrinters
                    .Cast<string>()
                    .ToList();

                PrinterComboBox.ItemsSource = printers;

                // Varsayılan yazıcıyı seç
                var defaultPrinter = new PrinterSettings().PrinterName;
                // A new PrinterSettings reports the system default printer name; if that name is
                // not among the items, the combo box is left with no selection. This runs while
                // _isInitializing is still true, so the choice is not saved.
                PrinterComboBox.SelectedItem = defaultPrinter;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Yazıcılar yüklenirken hata: {ex.Message}");
                MessageBox.Show("Yazıcılar yüklenirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Mevcut ayarları yükle
        private async void LoadSettings()
        {
            try
            {
                // Manuel kur ayarı
                var useManualRate = await _settingsService.GetUseManualExchangeRateAsync();
                UseManualExchangeRateCheckBox.IsChecked = useManualRate;
                // The enabled states are set directly here because the checkbox Checked/Unchecked
                // handlers return early during loading and would not update them.
                ExchangeRateTextBox.IsEnabled = useManualRate;
                UpdateExchangeRateButton.IsEnabled = useManualRate;
                
                // Manuel kur değeri
                var manualRate = await _settingsService.GetExchangeRateAsync();
                // N2 gives two decimals with the current culture's separators. TextChanged fires
                // here but does nothing yet, because the flag is still set.
                ExchangeRateTextBox.Text = manualRate.ToString("N2");
                
                // Yuvarlama ayarı
                var (useRounding, roundTo) = await _settingsService.GetRoundingSettingsAsync();
                UseRoundingCheckBox.IsChecked = useRounding;
                RoundingOptionsPanel.IsEnabled = useRounding;
                
                // Only a stored value of exactly 5 selects the 5 button; any other value, such as
                // 0 or 10, selects 10, so a later Save stores 10 for it.
                if (roundTo == 5)
                {
                    RoundTo5RadioButton.IsChecked = true;
                }
                else
                {
                    RoundTo10RadioButton.IsChecked = true;
                }
                
                // Yazıcı ayarları
                var printerSettings = await _settingsService.GetPrinterSettingsAsync();
                // With no stored name, the selection made by LoadPrinters stays in place.
                if (!string.IsNullOrEmpty(printerSettings.PrinterName))
                {
                    PrinterComboBox.SelectedItem = printerSettings.PrinterName;
                }
                
                // Items are matched by their displayed Content text. When no item matches,
                // FirstOrDefault gives null and the combo box is left with no selection.
                BarcodeTypeComboBox.SelectedItem = BarcodeTypeComboBox.Items.Cast<ComboBoxItem>()
                    .FirstOrDefault(item => item.Content.ToString() == printerSettings.BarcodeType);
                
                BarcodeSizeTextBox.Text = printerSettings.BarcodeSize.ToString();

                // Kağıt boyutu ayarı
                string paperSize = printerSettings.PaperSize;
                // Kağıt boyutu boş ise varsayılan 80mm kullan
                if (string.IsNullOrEmpty(paperSize))
                {
                    // For example, a null or empty stored value becomes "80mm" before the matching
                    // below.
                    paperSize = "80mm";
                }

                // ComboBox'ta kağıt boyutunu seç
                var paperSizeItem = PaperSizeComboBox.Items.Cast<ComboBoxItem>()
                    .FirstOrDefault(item => item.Content.ToString() == paperSize);
                
                // If even the text matches no item, the first item is shown instead. That choice
                // is not written back, so the store keeps its old value until the user picks a
                // size.
                if (paperSizeItem != null)
                {
                    PaperSizeComboBox.SelectedItem = paperSizeItem;
                    _logService.LogInformation($"Kağıt boyutu yüklendi: {paperSize}");
                }
                else
                {
                    // Eğer belirtilen kağıt boyutu bulunamazsa, ilk öğeyi seç
                    if (PaperSizeComboBox.Items.Count > 0)
                    {
                        PaperSizeComboBox.SelectedIndex = 0;
                        _logService.LogWarning($"Belirtilen kağıt boyutu bulunamadı: {paperSize}, varsayılan seçildi");
                    }
                }

                // Fiş içeriği ayarları
                ShowBrandCheckBox.IsChecked = printerSettings.ShowBrand;
                ShowProductNameCheckBox.IsChecked = printerSettings.ShowProductName;
                ShowPriceCheckBox.IsChecked = printerSettings.ShowPrice;
                // Matched by displayed text in the same way as the barcode type; an unknown stored
                // currency leaves no selection.
                PriceCurrencyComboBox.SelectedItem = PriceCurrencyComboBox.Items.Cast<ComboBoxItem>()
                    .FirstOrDefault(item => item.Content.ToString() == printerSettings.PriceCurrency);

                // Yedekleme ayarları
                var backupSettings = await _settingsService.GetBackupSettingsAsync();
                AutoBackupCheckBox.IsChecked = backupSettings.UseAutoBackup;
                BackupPathTextBox.Text = backupSettings.BackupPath;
                
                // Cleared last, after every control holds its stored value; from here on, control
                // changes count as user edits and are saved.
                _isInitializing = false;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ayarlar yüklenirken hata: {ex.Message}");
                MessageBox.Show("Ayarlar yüklenirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Kur Ayarları Event Handlers
        
        // Manuel kur ayarına geçiş
        private async void UseManualExchangeRateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Also reached when the Unchecked handler forces the box back on after a failed
            // automatic lookup, so true is stored again here.
            if (_isInitializing) return;
            
            try
            {
                await _settingsService.UpdateUseManualExchangeRateAsync(true);
                
                // UI kontrollerini güncelle
                ExchangeRateTextBox.IsEnabled = true;
                UpdateExchangeRateButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Manuel kur ayarına geçilirken hata: {ex.Message}");
                MessageBox.Show("Manuel kur ayarına geçilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // Otomatik kur ayarına geçiş
        private async void UseManualExchangeRateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                // The stored flag switches to automatic before the lookup, so a failed lookup is
                // undone below by re-checking the box.
                await _settingsService.UpdateUseManualExchangeRateAsync(false);
                
                // UI kontrollerini güncelle
                ExchangeRateTextBox.IsEnabled = false;
                UpdateExchangeRateButton.IsEnabled = false;
                
                // Otomatik kuru al
                var exchangeRateResult = await _exchangeRateService.GetCurrentExchangeRateAsync();
                
                if (exchangeRateResult.IsSuccess)
                {
                    // On success the fetched rate is shown and also stored as the manual rate, so
                    // switching back to manual starts from the latest automatic value. Setting
                    // Text raises ExchangeRateTextBox_TextChanged, which only checks that the
                    // value is positive.
                    ExchangeRateTextBox.Text = exchangeRateResult.Rate.ToString("N2");
                    // Otomatik kuru manuel kur olarak da kaydet (yedek olarak)
                    await _settingsService.UpdateExchangeRateAsync(exchangeRateResult.Rate);
                }
                else
                {
                    MessageBox.Show("Otomatik kur alınamadı! Manuel kura geçiliyor.", "Uyarı", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Setting IsChecked raises Checked; because loading has finished,
                    // UseManualExchangeRateCheckBox_Checked stores true and re-enables the rate
                    // controls.
                    UseManualExchangeRateCheckBox.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Otomatik kur ayarına geçilirken hata: {ex.Message}");
                MessageBox.Show("Otomatik kur ayarına geçilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // Yuvarlama seçeneği değiştirildiğinde
        private void UseRoundingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;
            
            // Only the panel state changes here; the rounding flag itself is written by
            // SaveButton_Click.
            RoundingOptionsPanel.IsEnabled = true;
        }
        
        // Yuvarlama seçeneği kaldırıldığında
        private void UseRoundingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;
            
            RoundingOptionsPanel.IsEnabled = false;
        }
        
        // Yuvarlama türü değiştirildiğinde
        private void RoundingType_Changed(object sender, RoutedEventArgs e)
        {
            // Değişiklikleri hemen kaydetme, tüm işlemler bittikten sonra SaveButton_Click'te kaydet
        }
        
        // Kur alanı değiştiğinde validasyon
        private void ExchangeRateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isInitializing) return;
            
            // Commas are turned into dots and the text is parsed with the invariant culture, so
            // "2,5" and "2.5" both give 2.5. Text that fails to parse is left as it is without a
            // warning; only a parsed value of zero or less is replaced.
            if (decimal.TryParse(ExchangeRateTextBox.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate))
            {
                // Negatif veya sıfır değerlere izin verme
                if (rate <= 0)
                {
                    MessageBox.Show("Kur değeri 0'dan büyük olmalıdır!", "Uyarı", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Writing "1.00" raises this handler again. It parses to 1, which passes the
                    // check, so the replacement does not repeat.
                    ExchangeRateTextBox.Text = "1.00";
                }
            }
        }
        
        // Kuru güncelle butonu
        private async void UpdateExchangeRateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same parsing as the TextChanged check, but here text that does not
                // parse stops the save with a warning. For example, "1.234,50" becomes "1.234.50",
                // which does not parse.
                if (!decimal.TryParse(ExchangeRateTextBox.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate))
                {
                    MessageBox.Show("Lütfen geçerli bir kur değeri girin!", "Uyarı", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                // This click handler has no _isInitializing guard, and TextChanged skips its check
                // while loading, so the sign is tested here as well. The rate is saved through the
                // exchange-rate service, not the settings service.
                if (rate <= 0)
                {
                    MessageBox.Show("Kur değeri 0'dan büyük olmalıdır!", "Uyarı", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                // Manuel kuru kaydet
                await _exchangeRateService.SaveManualExchangeRateAsync(rate);
                
                MessageBox.Show("Kur başarıyla güncellendi!", "Bilgi", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                _logService.LogError($"Kur güncellenirken hata: {ex.Message}");
                MessageBox.Show("Kur güncellenirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        #endregion

        #region Kaydet ve İptal Butonları
        
        // Tüm ayarları kaydet
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the rounding settings are written here; every other setting was already saved
            // by its own handler when it changed. The ?? operator binds tighter than ?:, so a null
            // or unchecked 5 button gives 10.
            try
            {
                // Yuvarlama ayarları
                await _settingsService.UpdateRoundingSettingsAsync(
                    UseRoundingCheckBox.IsChecked ?? false,
                    RoundTo5RadioButton.IsChecked ?? false ? 5 : 10);
                
                // Reached only when the save succeeded; if it throws, the window stays open and
                // the user can try again.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ayarlar kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Ayarlar kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // İptal butonu
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the unsaved rounding choices are discarded; changes that other handlers already
            // stored remain.
            DialogResult = false;
            Close();
        }
        
        #endregion
        
        #region Yazıcı ve Barkod Ayarları Event Handlers
        
        // Yazıcı seçildiğinde
        private async void PrinterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                // The items are the printer-name strings from LoadPrinters, so the cast works for
                // any real selection. A cleared selection gives null, and nothing is saved.
                var selectedPrinter = PrinterComboBox.SelectedItem as string;
                if (!string.IsNullOrEmpty(selectedPrinter))
                {
                    await _settingsService.UpdatePrinterNameAsync(selectedPrinter);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Yazıcı ayarı kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Yazıcı ayarı kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // Barkod tipi seçildiğinde
        private async void BarcodeTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                // Items are ComboBoxItem objects. Their displayed text is what gets stored, and it
                // is the same text LoadSettings matches on the next load.
                var selectedItem = BarcodeTypeComboBox.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    var barcodeType = selectedItem.Content.ToString();
                    if (!string.IsNullOrEmpty(barcodeType))
                    {
                        await _settingsService.UpdateBarcodeTypeAsync(barcodeType);
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Barkod tipi kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Barkod tipi kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // Barkod boyutu değiştiğinde
        private async void BarcodeSizeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                // Saves on each keystroke that leaves a positive whole number: typing "25" saves 2
                // and then 25, while "", "0" or "-3" are skipped and the last saved size stays.
                if (int.TryParse(BarcodeSizeTextBox.Text, out int barcodeSize) && barcodeSize > 0)
                {
                    await _settingsService.UpdateBarcodeSizeAsync(barcodeSize);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Barkod boyutu kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Barkod boyutu kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private async void TestPrintButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new PrintService is created for each click and shares this window's settings
                // and log services.
                var printService = new PrintService(_settingsService, _logService);
                await printService.PrintTestBarcodeAsync();
                
                // Success is only logged; the user sees a message only when printing fails.
                _logService.LogInformation("Test barkodu başarıyla yazdırıldı.");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Test barkodu yazdırılırken hata: {ex.Message}");
                MessageBox.Show("Test barkodu yazdırılırken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        #endregion

        /// <summary>
        /// Runs at construction and again after the license dialog succeeds. Each run rebuilds the
        /// key box, status text, status colour and button caption from the license service.
        /// </summary>
        private async void LoadLicenseInfo()
        {
            try
            {
                // Lisans anahtarını görüntüle (eğer varsa)
                string licenseKey = await _licenseService.GetLicenseKeyAsync();
                LicenseKeyTextBox.Text = licenseKey;

                // Lisans durumunu kontrol et - önce lisans anahtarını da kontrol et
                bool hasLicenseKey = await _licenseService.HasLicenseKeyAsync();
                bool isLicenseValid = false;
                
                // Validity is checked only when a key is stored; without a key the window goes
                // straight to the trial branch.
                if (hasLicenseKey)
                {
                    isLicenseValid = await _licenseService.IsLicenseValidAsync();
                }

                if (isLicenseValid)
                {
                    // Tam lisanslı sürüm
                    LicenseStatusTextBlock.Text = "PROGRAM DURUMU: TAM LİSANSLI SÜRÜM";
                    // ColorConverter returns an object, so it is cast to Color before being
                    // wrapped in a brush.
                    LicenseStatusTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CAF50"));
                    ChangeLicenseButton.Content = "LİSANSI DEĞİŞTİR";
                }
                else
                {
                    // Demo sürüm
                    var (isTrialValid, remainingCount) = await _licenseService.GetTrialStatusAsync();
                    
                    // The trial status is read only in the unlicensed case. remainingCount is
                    // shown as it is, so 3 gives "Kalan ürün kayıt hakkı: 3 adet".
                    if (isTrialValid)
                    {
                        LicenseStatusTextBlock.Text = $"PROGRAM DURUMU: DEMO SÜRÜMÜ\nKalan ürün kayıt hakkı: {remainingCount} adet";
                        LicenseStatusTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC107"));
                    }
                    else
                    {
                        LicenseStatusTextBlock.Text = "PROGRAM DURUMU: DEMO SÜRÜMÜ\nKayıt hakkınız dolmuştur. Lütfen lisans satın alın.";
                        LicenseStatusTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F44336"));
                    }
                    
                    ChangeLicenseButton.Content = "LİSANSI ETKİNLEŞTİR";
                }

                _logService.LogInformation("Lisans bilgisi başarıyla yüklendi.");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Lisans bilgisi yüklenirken hata: {ex.Message}");
                MessageBox.Show("Lisans bilgisi yüklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ChangeLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Lisans ekranını göster
                var licenseWindow = new LicenseWindow(_licenseService, _logService, false);
                // ShowDialog blocks until the license window closes; only a true result, not false
                // or null, reloads the license panel.
                bool? result = licenseWindow.ShowDialog();
                
                if (result == true)
                {
                    // Lisans bilgilerini yeniden yükle
                    LoadLicenseInfo();
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Lisans değiştirme penceresi açılırken hata: {ex.Message}");
                MessageBox.Show("Lisans değiştirme penceresi açılırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the chosen paper size and points the user to a test print. The fallback selection
        /// in LoadSettings happens while _isInitializing is set, so it neither saves nor shows this
        /// message.
        /// </summary>
        private async void PaperSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                var selectedItem = PaperSizeComboBox.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    var paperSize = selectedItem.Content.ToString();
                    if (!string.IsNullOrEmpty(paperSize))
                    {
                        await _settingsService.UpdatePaperSizeAsync(paperSize);
                        _logService.LogInformation($"Kağıt boyutu başarıyla güncellendi: {paperSize}");
                        
                        // Kullanıcıya bilgi mesajı göster
                        MessageBox.Show($"Kağıt boyutu {paperSize} olarak güncellendi. Değişikliği test etmek için 'TEST YAZDIR' butonunu kullanabilirsiniz.", "Bilgi", 
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Kağıt boyutu kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Kağıt boyutu kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the whole stored printer settings, replaces only the three show flags with the
        /// current boxes and writes the object back, so the printer, barcode, paper and currency
        /// values are kept. All three flags are copied together, so the stored set matches the
        /// screen whichever box changed; a null IsChecked counts as true.
        /// </summary>
        private async void PrintContentCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                var printerSettings = await _settingsService.GetPrinterSettingsAsync();
                
                // Checkbox değerlerini güncelle
                printerSettings.ShowBrand = ShowBrandCheckBox.IsChecked ?? true;
                printerSettings.ShowProductName = ShowProductNameCheckBox.IsChecked ?? true;
                printerSettings.ShowPrice = ShowPriceCheckBox.IsChecked ?? true;
                
                await _settingsService.UpdatePrinterSettingsAsync(printerSettings);
            }
            catch (Exception ex)
            {
                _logService.LogError($"Fiş içeriği ayarları kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Fiş içeriği ayarları kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void PriceCurrencyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) return;
            
            try
            {
                // The displayed text of the chosen item is stored, and LoadSettings matches that
                // same text against PriceCurrency on the next load.
                var selectedItem = PriceCurrencyComboBox.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    var currency = selectedItem.Content.ToString();
                    if (!string.IsNullOrEmpty(currency))
                    {
                        await _settingsService.UpdatePriceCurrencyAsync(currency);
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Para birimi kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Para birimi kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void AutoBackupCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;

            try
            {
                // Reads the box state instead of assuming it is checked, so the stored value
                // follows the box; a null state is stored as false.
                var useAutoBackup = AutoBackupCheckBox.IsChecked ?? false;
                await _settingsService.UpdateUseAutoBackupAsync(useAutoBackup);
                _logService.LogInformation($"Otomatik yedekleme ayarı güncellendi: {(useAutoBackup ? "Açık" : "Kapalı")}");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Otomatik yedekleme ayarı kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Otomatik yedekleme ayarı kaydedilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void SelectBackupPathButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Windows Forms folder dialog is used from this WPF window; its ShowDialog
                // returns OK only when the user confirms a folder.
                var dialog = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = "Yedekleme konumunu seçin",
                    UseDescriptionForTitle = true,
                    ShowNewFolderButton = true
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var selectedPath = dialog.SelectedPath;
                    // The path is stored before the text box changes, so if saving throws, the box
                    // still shows the previous path. Cancelling the dialog changes nothing.
                    await _settingsService.UpdateBackupPathAsync(selectedPath);
                    BackupPathTextBox.Text = selectedPath;
                    _logService.LogInformation($"Yedekleme konumu güncellendi: {selectedPath}");
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Yedekleme konumu seçilirken hata: {ex.Message}");
                MessageBox.Show("Yedekleme konumu seçilirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
} 
