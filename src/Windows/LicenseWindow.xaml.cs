/*
 * Shows the machine's licence state and lets the user enter and activate a key. On load it reads
 * the hardware ID and the trial and key status from the licence service, then picks one of several
 * messages. Typed text is regrouped into dash-separated blocks of five. Activation validates the
 * key, saves it, and closes the window with a true dialog result. When the window is opened as a
 * startup check, a valid licence closes it at once, and closing it any other way asks the user to
 * confirm.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Windows;
using MahApps.Metro.Controls;

namespace BoruSatisProgrami.Windows
{
    public partial class LicenseWindow : MetroWindow
    {
        private readonly ILicenseService _licenseService;
        private readonly ILogService _logService;
        /// <summary>
        /// Set only by the constructor. It decides whether the closing confirmation is wired up and
        /// whether a valid licence closes the window on load.
        /// </summary>
        private bool _isStartupCheck;

        public LicenseWindow(ILicenseService licenseService, ILogService logService, bool isStartupCheck = false)
        {
            InitializeComponent();
            _licenseService = licenseService;
            _logService = logService;
            _isStartupCheck = isStartupCheck;

            Loaded += LicenseWindow_Loaded;
            if (_isStartupCheck)
            {
                // Hooked only for the startup check, so an ordinary licence window closes without
                // a prompt.
                Closing += LicenseWindow_Closing;
            }
        }

        private void LicenseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The prompt is skipped on paths that set a true dialog result first: a valid licence
            // on load, or a successful activation. The exit button sets false, so it still asks.
            if (_isStartupCheck && !DialogResult.GetValueOrDefault())
            {
                var result = MessageBox.Show(
                    "Lisans aktivasyonu yapmadan programı kapatmak istediğinize emin misiniz?",
                    "Programı Kapat",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.No)
                {
                    // Answering No keeps the window open; Yes lets the close continue with a false
                    // or unset result.
                    e.Cancel = true;
                }
            }
        }

        private async void LicenseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // ID'yi göster
                if (_licenseService is LicenseService licenseService)
                {
                    // The hardware ID is read only when the service is the concrete
                    // LicenseService. A failure here is logged and shown in the box but does not
                    // stop the trial check below.
                    try
                    {
                        var hwid = licenseService.GetHardwareId();
                        HardwareIdTextBox.Text = hwid;
                        _logService.LogInformation($"Hardware ID başarıyla alındı: {hwid}");
                    }
                    catch (Exception ex)
                    {
                        _logService.LogError($"Hardware ID alınırken hata: {ex.Message}");
                        HardwareIdTextBox.Text = "Hardware ID alınamadı!";
                    }
                }

                // Deneme süresini kontrol et
                var (isValid, remainingUses) = await _licenseService.GetTrialStatusAsync();
                // The trial status is read before the key check, so the remaining count is at hand
                // for every message below.
                var hasLicense = await _licenseService.HasLicenseKeyAsync();

                // Eğer lisans yoksa veya geçersizse, deneme bilgilerini göster
                if (!hasLicense || !await _licenseService.IsLicenseValidAsync())
                {
                    // Reached when there is no key, or a key that IsLicenseValidAsync rejects. The
                    // validity call is skipped when there is no key because the || short-circuits.
                    TrialInfoPanel.Visibility = Visibility.Visible;

                    // A stored key that failed validation is reported ahead of the trial state, so
                    // any remaining trial uses are not shown in that case.
                    if (hasLicense)
                    {
                        TrialStatusText.Text = "Lisans anahtarınız geçersiz veya bu bilgisayar için uygun değil.";
                        TrialStatusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F44336"));
                    }
                    else if (isValid)
                    {
                        TrialStatusText.Text = $"Kalan ücretsiz ürün kaydı hakkı: {remainingUses} adet";
                        TrialStatusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC107"));
                    }
                    else
                    {
                        TrialStatusText.Text = "Demo sürüm sona erdi. Programı kullanmaya devam etmek için lisans anahtarı girmeniz gerekiyor.";
                        TrialStatusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F44336"));
                        // At startup with the trial used up, the exit button is relabelled as the
                        // way to quit the program.
                        if (_isStartupCheck)
                        {
                            ExitButton.Content = "PROGRAMI KAPAT";
                            Title = "Lisans Gerekli";
                        }
                    }
                }
                else
                {
                    // Geçerli lisans varsa paneli gizle
                    TrialInfoPanel.Visibility = Visibility.Collapsed;
                    // At startup a valid licence needs no interaction, so the window closes itself
                    // with a true result.
                    if (_isStartupCheck)
                    {
                        DialogResult = true;
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Pencere yüklenirken hata: {ex.Message}");
                MessageBox.Show("Pencere yüklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LicenseKeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Dashes are stripped first, so the groups are rebuilt from the raw characters on
                // every change, whatever was typed or pasted.
                string text = textBox.Text.Replace("-", "");

                // Beyond 25 raw characters (five groups of five) the text is left as it stands and
                // not regrouped.
                if (text.Length > 25)
                    return;

                // Her 5 karakterde bir tire ekle
                string formatted = "";
                for (int i = 0; i < text.Length; i++)
                {
                    // A dash goes before every fifth character after the first. ABCDEFGHIJ becomes
                    // ABCDE-FGHIJ, and 25 characters become 29 with four dashes.
                    if (i > 0 && i % 5 == 0)
                        formatted += "-";
                    formatted += text[i];
                }

                // Writing Text can raise this handler again. That pass sees already-grouped text
                // and rebuilds the same string.
                textBox.Text = formatted;
                // Moving the caret to the end lets typing continue after the last character once
                // the text has been replaced.
                textBox.CaretIndex = formatted.Length;
            }
        }

        private async void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The key goes to the service with its dashes, exactly as shown in the box.
                var licenseKey = LicenseKeyTextBox.Text;

                if (string.IsNullOrWhiteSpace(licenseKey))
                {
                    MessageBox.Show("Lütfen lisans anahtarını girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (await _licenseService.ValidateLicenseKeyAsync(licenseKey))
                {
                    // The key is saved only after the service accepts it. An exception from either
                    // call lands in the catch below and leaves the window open.
                    await _licenseService.SaveLicenseKeyAsync(licenseKey);
                    _logService.LogInformation("Lisans başarıyla aktive edildi.");
                    MessageBox.Show("Lisans başarıyla aktive edildi!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                    DialogResult = true;
                    Close();
                }
                else
                {
                    _logService.LogWarning("Geçersiz lisans anahtarı girişi.");
                    MessageBox.Show("Geçersiz lisans anahtarı!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Lisans aktivasyonu sırasında hata: {ex.Message}");
                MessageBox.Show("Lisans aktivasyonu sırasında bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // False marks the close as a refusal; during the startup check the closing prompt
            // still runs.
            DialogResult = false;
            Close();
        }
    }
}
