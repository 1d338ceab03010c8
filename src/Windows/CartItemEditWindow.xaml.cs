/*
 * Edits the TL unit price of a cart item and its product's USD sale price, keeping the two tied
 * through the current exchange rate and optional rounding settings. The constructor records the
 * starting prices, starts the rate load without awaiting it, and fills both boxes in tr-TR format;
 * once the rate arrives, UpdatePrices recomputes USD from the TL box. Leaving either box
 * recomputes the other and writes both values straight into the cart item and its product, with
 * _isUpdatingPrice letting only one recompute run at a time. Kaydet sets DialogResult true; any
 * other close makes OnClosed restore the saved prices, and a failed rate load closes the window
 * with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace BoruSatisProgrami.Windows
{
    public partial class CartItemEditWindow : Window
    {
        private readonly CartItem _cartItem;
        private readonly ISettingsService _settingsService;
        private readonly ILogService _logService;
        private readonly IExchangeRateService _exchangeRateService;
        /// <summary>
        /// Stays zero until a rate load succeeds; both LostFocus handlers fetch again while it is
        /// zero or below.
        /// </summary>
        private decimal _exchangeRate;
        /// <summary>
        /// The item's and its product's prices as the window found them; they are put back when
        /// the window closes without Kaydet.
        /// </summary>
        private readonly decimal _originalUnitPrice;
        private readonly decimal _originalSalePriceUSD;
        /// <summary>
        /// Set before the first await in a LostFocus handler, so a second focus loss during that
        /// await returns at once instead of writing prices at the same time.
        /// </summary>
        private bool _isUpdatingPrice;
        /// <summary>
        /// Under tr-TR the comma is the decimal separator and the dot groups thousands, so N2 shows
        /// 1234.5 as "1.234,50".
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Every service is optional: a null log service is skipped through ?., a null settings
        /// service skips rounding, and a null rate service makes LoadExchangeRate close the window.
        /// </summary>
        public CartItemEditWindow(CartItem cartItem, ISettingsService settingsService = null, ILogService logService = null, IExchangeRateService exchangeRateService = null)
        {
            try
            {
                // This throw is inside the try, so a null item shows the error box and the window
                // closes as soon as the caller shows it, instead of the error reaching the caller.
                if (cartItem == null)
                    throw new ArgumentNullException(nameof(cartItem));

                InitializeComponent();
                // Reading Product here before _cartItem is set means a missing product throws
                // while _cartItem is still null, so OnClosed restores nothing.
                _originalUnitPrice = cartItem.UnitPrice;
                _originalSalePriceUSD = cartItem.Product.SalePriceUSD;
                _cartItem = cartItem;
                _settingsService = settingsService;
                _logService = logService;
                _exchangeRateService = exchangeRateService;
                
                // Exchange rate'i yükle
                LoadExchangeRate();

                // Veri bağlamını ayarla
                DataContext = cartItem;
                
                // TextBox'ları hazırla
                SalePriceTLTextBox.Text = cartItem.UnitPrice.ToString("N2", _culture);
                // LoadExchangeRate has already started, but its UI work goes through
                // Dispatcher.InvokeAsync, which queues it. So UpdatePrices later reads this filled
                // TL text rather than an empty box.
                SalePriceUSDTextBox.Text = cartItem.Product.SalePriceUSD.ToString("N2", _culture);

                _logService?.LogInformation($"CartItemEditWindow açıldı - Ürün: {cartItem.Product.Name}, " +
                    $"Miktar: {cartItem.Quantity}, " +
                    $"Fiyat TL: {cartItem.UnitPrice.ToString("N2", _culture)}, " +
                    $"Fiyat USD: {cartItem.Product.SalePriceUSD.ToString("N2", _culture)}");
            }
            catch (Exception ex)
            {
                // Uses ?. because the exception may come before _logService is assigned.
                _logService?.LogError($"CartItemEditWindow oluşturulurken hata: {ex.Message}");
                MessageBox.Show("Pencere açılırken bir hata oluştu!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                // A window closed before it is shown makes the caller's ShowDialog throw.
                Loaded += (sender, e) => Close();
            }
        }

        /// <summary>
        /// DialogResult is true only after Kaydet succeeds, so closing through Vazgeç, the title
        /// bar or a failed rate load puts both prices back.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // _cartItem stays null when the item or its product was missing.
            if (DialogResult != true && _cartItem != null)
            {
                _cartItem.UnitPrice = _originalUnitPrice;
                _cartItem.Product.SalePriceUSD = _originalSalePriceUSD;
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Re-derives USD from the TL text once the rate is known; for example, 345,00 / 30 gives
        /// 11,50. Both the item price and the product's USD price are overwritten until the window
        /// closes without Kaydet.
        /// </summary>
        private void UpdatePrices()
        {
            // The text is parsed under tr-TR, so "1.234,50" gives 1234.50; text that does not
            // parse leaves both prices as they were.
            if (decimal.TryParse(SalePriceTLTextBox.Text, NumberStyles.Any, _culture, out decimal tlPrice))
            {
                decimal usdPrice = Math.Round(tlPrice / _exchangeRate, 2);
                SalePriceUSDTextBox.Text = usdPrice.ToString("N2", _culture);
                
                // CartItem'ı güncelle
                _cartItem.UnitPrice = tlPrice;
                _cartItem.Product.SalePriceUSD = usdPrice;
            }
        }

        /// <summary>
        /// As async void it returns to the constructor at its first await, and every error is
        /// caught here. Each failure path shows a message and closes the window with DialogResult
        /// false, so OnClosed restores the prices.
        /// </summary>
        private async void LoadExchangeRate()
        {
            try
            {
                if (_exchangeRateService == null)
                {
                    _logService?.LogError("ExchangeRateService başlatılmamış!");
                    await Dispatcher.InvokeAsync(() =>
                    {
                        MessageBox.Show("Döviz kuru servisi başlatılamadı!", "Hata",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        DialogResult = false;
                        Close();
                    });
                    return;
                }

                var rateResult = await _exchangeRateService.GetCurrentExchangeRateAsync();
                if (rateResult.IsSuccess)
                {
                    _exchangeRate = rateResult.Rate;
                    _logService?.LogInformation($"Döviz kuru yüklendi: {_exchangeRate:N2} (Kaynak: {rateResult.Source})");
                    // Runs on the window's dispatcher because it reads and writes the text boxes.
                    await Dispatcher.InvokeAsync(() => UpdatePrices());
                }
                else
                {
                    _logService?.LogWarning($"Döviz kuru yüklenemedi: {rateResult.ErrorMessage}");
                    await Dispatcher.InvokeAsync(() =>
                    {
                        MessageBox.Show("Döviz kuru yüklenemedi! İşleme devam edilemiyor.", "Uyarı",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        DialogResult = false;
                        Close();
                    });
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Döviz kuru yüklenirken hata: {ex.Message}");
                await Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show("Döviz kuru yüklenirken bir hata oluştu!", "Hata",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    DialogResult = false;
                    Close();
                });
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Only digits and the comma can be typed; the dots in the N2 text come from
            // formatting, not from the keyboard.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private async void SalePriceTL_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingPrice)
                return;

            // Dots are turned into commas so that "12.5" is read as 12,5 under tr-TR. A text that
            // already has a comma keeps its dots as group separators, as in "1.234,50".
            if (decimal.TryParse(SalePriceTLTextBox.Text.Contains(',') ? SalePriceTLTextBox.Text : SalePriceTLTextBox.Text.Replace(".", ","), 
                NumberStyles.Any, _culture, out decimal tlPrice))
            {
                // A return inside the try below still runs the finally, so the flag is always
                // cleared.
                _isUpdatingPrice = true;
                try
                {
                    // Döviz kuru kontrolü
                    if (_exchangeRate <= 0)
                    {
                        // Reached when the initial load has not finished or found no rate; with no
                        // rate service this call throws and the catch below shows the error box.
                        var rateResult = await _exchangeRateService.GetCurrentExchangeRateAsync();
                        if (rateResult.IsSuccess)
                        {
                            _exchangeRate = rateResult.Rate;
                        }
                        else
                        {
                            MessageBox.Show("Döviz kuru alınamadı! İşlem yapılamıyor.", "Hata",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // Yuvarlama ayarlarını al
                    if (_settingsService != null)
                    {
                        // Rounding is applied to TL before USD is derived, so USD follows the
                        // rounded value. Example with rate 30 and type 5: 347 becomes 345 and USD
                        // 11,50.
                        var roundingSettings = await _settingsService.GetRoundingSettingsAsync();
                        if (roundingSettings.UseRounding)
                        {
                            tlPrice = RoundPrice(tlPrice, roundingSettings.RoundingType);
                            SalePriceTLTextBox.Text = tlPrice.ToString("N2", _culture);
                        }
                    }

                    // USD fiyatını güncelle
                    decimal usdPrice = Math.Round(tlPrice / _exchangeRate, 2);
                    SalePriceUSDTextBox.Text = usdPrice.ToString("N2", _culture);

                    // CartItem'ı güncelle
                    _cartItem.UnitPrice = tlPrice;
                    _cartItem.Product.SalePriceUSD = usdPrice;

                    _logService?.LogInformation($"TL fiyat güncellendi: {tlPrice:N2} TL (USD: {usdPrice:N2})");
                }
                catch (Exception ex)
                {
                    _logService?.LogError($"TL fiyat güncellenirken hata: {ex.Message}");
                    MessageBox.Show("Fiyat güncellenirken bir hata oluştu!", "Hata",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    _isUpdatingPrice = false;
                }
            }
        }

        private async void SalePriceUSD_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingPrice)
                return;

            if (decimal.TryParse(SalePriceUSDTextBox.Text.Contains(',') ? SalePriceUSDTextBox.Text : SalePriceUSDTextBox.Text.Replace(".", ","), 
                NumberStyles.Any, _culture, out decimal usdPrice))
            {
                _isUpdatingPrice = true;
                try
                {
                    // Döviz kuru kontrolü
                    if (_exchangeRate <= 0)
                    {
                        var rateResult = await _exchangeRateService.GetCurrentExchangeRateAsync();
                        if (rateResult.IsSuccess)
                        {
                            _exchangeRate = rateResult.Rate;
                        }
                        else
                        {
                            MessageBox.Show("Döviz kuru alınamadı! İşlem yapılamıyor.", "Hata",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // TL fiyatını hesapla
                    decimal tlPrice = Math.Round(usdPrice * _exchangeRate, 2);

                    // Yuvarlama ayarlarını al
                    if (_settingsService != null)
                    {
                        var roundingSettings = await _settingsService.GetRoundingSettingsAsync();
                        if (roundingSettings.UseRounding)
                        {
                            // The typed USD value is kept while TL alone is rounded, so the pair
                            // can drift: 11,57 × 30 = 347,10 rounds to 345,00 while USD stays
                            // 11,57.
                            tlPrice = RoundPrice(tlPrice, roundingSettings.RoundingType);
                        }
                    }

                    // TextBox'ları güncelle
                    SalePriceTLTextBox.Text = tlPrice.ToString("N2", _culture);

                    // CartItem'ı güncelle
                    _cartItem.UnitPrice = tlPrice;
                    // The USD box is not reformatted, so it keeps the text as the user typed it.
                    _cartItem.Product.SalePriceUSD = usdPrice;

                    _logService?.LogInformation($"USD fiyat güncellendi: {usdPrice:N2} USD (TL: {tlPrice:N2})");
                }
                catch (Exception ex)
                {
                    _logService?.LogError($"USD fiyat güncellenirken hata: {ex.Message}");
                    MessageBox.Show("Fiyat güncellenirken bir hata oluştu!", "Hata",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    _isUpdatingPrice = false;
                }
            }
        }

        // Fiyatları yuvarlama metodu
        private decimal RoundPrice(decimal price, int roundingType)
        {
            // Decimal % keeps the fraction, so 347,10 % 5 is 2,10; a roundingType of 0 throws
            // DivideByZeroException, which the caller's catch turns into an error box.
            decimal remainder = price % roundingType;
            
            if (remainder == 0)
                return price;

            decimal roundedPrice;
            // Halves round up: 347,50 has remainder 2,5, which reaches 5 / 2 and gives 350, while
            // 347,10 drops to 345,00.
            if (remainder >= roundingType / 2m)
            {
                roundedPrice = price + (roundingType - remainder);
            }
            else
            {
                roundedPrice = price - remainder;
            }

            _logService?.LogInformation($"Fiyat yuvarlandı: {price:N2} -> {roundedPrice:N2} (Yuvarlama tipi: {roundingType})");
            return roundedPrice;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Yükleme göstergesini aktif et
                SaveButton.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Fiyatları doğrula
                if (!decimal.TryParse(SalePriceTLTextBox.Text, NumberStyles.Any, _culture, out decimal tlPrice) ||
                    !decimal.TryParse(SalePriceUSDTextBox.Text, NumberStyles.Any, _culture, out decimal usdPrice))
                {
                    MessageBox.Show("Lütfen geçerli fiyat değerleri girin!", "Uyarı",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The return still runs the finally, which enables the button again and resets
                    // the cursor.
                    return;
                }

                // Both values must be positive, so a box left at 0,00 blocks saving.
                if (tlPrice <= 0 || usdPrice <= 0)
                {
                    MessageBox.Show("Fiyatlar 0'dan büyük olmalıdır!", "Uyarı",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Sepet öğesini güncelle
                _cartItem.UnitPrice = tlPrice;
                // The box texts are the final source, so they overwrite whatever the LostFocus
                // handlers last wrote.
                _cartItem.Product.SalePriceUSD = usdPrice;

                _logService?.LogInformation($"Ürün fiyatları güncellendi - TL: {tlPrice:N2}, USD: {usdPrice:N2}");
                // True is what keeps OnClosed from restoring the original prices.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Değişiklikler kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Değişiklikler kaydedilirken bir hata oluştu!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Yükleme göstergesini deaktif et
                SaveButton.IsEnabled = true;
                // Runs after Close as well, so the wait cursor never stays over the application.
                Mouse.OverrideCursor = null;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False makes OnClosed put back the prices the window found.
            DialogResult = false;
            Close();
        }
    }
} 
