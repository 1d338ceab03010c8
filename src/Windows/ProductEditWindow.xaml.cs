/*
 * Opens with the product's values in the boxes, or with default KDV and stock for a new one, and
 * starts loading the exchange rate without waiting for it. When a price box loses focus,
 * ConvertPriceAsync fills the matching box in the other currency and rounds TL sale prices by the
 * rounding settings. Saving parses every box and, for a new product, checks the licence and
 * similar products. It then either adds a new Product or writes the values onto the given one
 * before calling the product service. Printing takes the sale price in the currency the printer
 * settings name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    /// <summary>
    /// Adds a product (product null) or edits the given one in place. DialogResult is true after a
    /// save, on which the callers reload.
    /// </summary>
    public partial class ProductEditWindow : MetroWindow
    {
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IExchangeRateService _exchangeRateService;
        private readonly IPrintService _printService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Null in add mode; in edit mode this same instance gets the new values and is passed to
        /// UpdateProductAsync.
        /// </summary>
        private readonly Product _product;
        /// <summary>
        /// Fetched as the window opens; fetched again at a conversion if that failed.
        /// </summary>
        private decimal _exchangeRate;
        /// <summary>
        /// Set while a conversion awaits, so a LostFocus from another price box in that time
        /// returns at once instead of starting a second conversion.
        /// </summary>
        private bool _isUpdatingPrice;
        /// <summary>
        /// tr-TR uses a comma as the decimal mark, so FormatPrice(12.5m) gives 12,50.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("tr-TR");

        public ProductEditWindow(
            IProductService productService,
            ILogService logService,
            ISettingsService settingsService,
            IExchangeRateService exchangeRateService,
            IPrintService printService,
            ILicenseService licenseService,
            Product product = null)
        {
            InitializeComponent();
            _productService = productService;
            _logService = logService;
            _settingsService = settingsService;
            _exchangeRateService = exchangeRateService;
            _printService = printService;
            _licenseService = licenseService;
            _product = product;
            // Not awaited: the rate arrives in _exchangeRate later, a failure is only logged, and
            // ConvertPriceAsync asks again while the rate is still 0.
            _ = LoadExchangeRateAsync();

            if (product == null)
            {
                Title = "Yeni Ürün";
                // The price boxes stay empty for a new product, so saving refuses until all four
                // prices are filled.
                KdvRateTextBox.Text = "20";
                CurrentStockTextBox.Text = "0";
                MinimumStockTextBox.Text = "0";
            }
            else
            {
                Title = "Ürün Düzenle";
                BarcodeTextBox.Text = product.Barcode;
                NameTextBox.Text = product.Name;
                BrandTextBox.Text = product.Brand;
                PurchasePriceTLTextBox.Text = FormatPrice(product.PurchasePriceTL);
                PurchasePriceUSDTextBox.Text = FormatPrice(product.PurchasePriceUSD);
                SalePriceTLTextBox.Text = FormatPrice(product.SalePriceTL);
                SalePriceUSDTextBox.Text = FormatPrice(product.SalePriceUSD);
                // 0.## drops trailing zeros: 20 shows as 20 and 18.5 as 18,5.
                KdvRateTextBox.Text = product.KdvRate.ToString("0.##", _culture);
                CurrentStockTextBox.Text = product.CurrentStock.ToString();
                MinimumStockTextBox.Text = product.MinimumStockLevel.ToString();
            }
        }

        private string FormatPrice(decimal price) => price.ToString("F2", _culture);

        /// <summary>
        /// Reads a comma or a dot as the decimal mark, so "12.5" and "12,5" are both 12,5.
        /// </summary>
        private bool TryParsePrice(string text, out decimal value) =>
            decimal.TryParse(text?.Replace('.', ','), NumberStyles.Number, _culture, out value);

        private void PriceValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed text that holds anything but digits, commas and dots.
            e.Handled = new Regex("[^0-9,.]+").IsMatch(e.Text);
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Digits only, so a minus sign can't be typed for stock.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        /// <summary>
        /// The flags give the source currency and whether this is the sale price; purchase prices
        /// are never rounded.
        /// </summary>
        private async void PurchasePriceTL_LostFocus(object sender, RoutedEventArgs e) =>
            await ConvertPriceAsync(PurchasePriceTLTextBox, PurchasePriceUSDTextBox, true, false);

        private async void PurchasePriceUSD_LostFocus(object sender, RoutedEventArgs e) =>
            await ConvertPriceAsync(PurchasePriceUSDTextBox, PurchasePriceTLTextBox, false, false);

        private async void SalePriceTL_LostFocus(object sender, RoutedEventArgs e) =>
            await ConvertPriceAsync(SalePriceTLTextBox, SalePriceUSDTextBox, true, true);

        private async void SalePriceUSD_LostFocus(object sender, RoutedEventArgs e) =>
            await ConvertPriceAsync(SalePriceUSDTextBox, SalePriceTLTextBox, false, true);

        /// <summary>
        /// Fills the other currency's box at the current rate. For the sale price the TL value is
        /// rounded first when rounding is on, and USD follows from the rounded TL.
        /// </summary>
        private async Task ConvertPriceAsync(TextBox source, TextBox target, bool sourceIsTL, bool isSalePrice)
        {
            // An empty or unparsable source leaves the other box unchanged.
            if (_isUpdatingPrice || !TryParsePrice(source.Text, out decimal amount))
                return;

            _isUpdatingPrice = true;
            try
            {
                // A rate at or below 0, as before the opening load has set it or after that load
                // failed, triggers a fresh request here.
                if (_exchangeRate <= 0 && !await LoadExchangeRateAsync())
                {
                    MessageBox.Show("Döviz kuru alınamadı! Fiyatı iki para biriminde de girin.", "Uyarı",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The target box stays as it was, and the user types both prices.
                    return;
                }

                if (sourceIsTL)
                {
                    if (isSalePrice)
                    {
                        // With rounding on at step 5, 47.30 becomes 45 and the source box is
                        // rewritten to 45,00.
                        amount = await RoundSalePriceAsync(amount);
                        source.Text = FormatPrice(amount);
                    }
                    // USD follows from the rounded TL: 45 at a rate of 32.5 gives 1.3846, shown as
                    // 1,38.
                    target.Text = FormatPrice(Math.Round(amount / _exchangeRate, 2));
                }
                else
                {
                    // 2 USD at 32.5 gives 65.00 TL; a sale price is then rounded, and 65 already
                    // sits on step 5.
                    var tlPrice = Math.Round(amount * _exchangeRate, 2);
                    target.Text = FormatPrice(isSalePrice ? await RoundSalePriceAsync(tlPrice) : tlPrice);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Fiyat hesaplanırken hata: {ex.Message}");
                MessageBox.Show("Fiyat hesaplanırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Cleared on every exit, early return included, so later conversions can run.
                _isUpdatingPrice = false;
            }
        }

        /// <summary>
        /// Started as the window opens, the way the cart editor loads its rate, so that a
        /// conversion at LostFocus needs no request and is done before a click on Kaydet is handled.
        /// </summary>
        private async Task<bool> LoadExchangeRateAsync()
        {
            var rateResult = await _exchangeRateService.GetCurrentExchangeRateAsync();
            if (rateResult.IsSuccess)
            {
                _exchangeRate = rateResult.Rate;
            }
            else
            {
                _logService.LogWarning($"Döviz kuru yüklenemedi: {rateResult.ErrorMessage}");
            }
            return rateResult.IsSuccess;
        }

        private async Task<decimal> RoundSalePriceAsync(decimal price)
        {
            // Read at each conversion, so a change in the settings takes effect without reopening
            // the window.
            var (useRounding, roundingType) = await _settingsService.GetRoundingSettingsAsync();
            return useRounding ? CartItem.RoundToStep(price, roundingType) : price;
        }

        /// <summary>
        /// Exceptions are caught inside, since an async void handler has no caller to receive them.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops a second click while the awaits below run; the finally block turns it back
                // on after any return.
                SaveButton.IsEnabled = false;

                if (string.IsNullOrWhiteSpace(BarcodeTextBox.Text) || string.IsNullOrWhiteSpace(NameTextBox.Text))
                {
                    MessageBox.Show("Barkod ve ürün adı zorunludur!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // All seven boxes must parse, and KDV is read like a price, so 18.5 and 18,5 are
                // both accepted.
                if (!TryParsePrice(PurchasePriceTLTextBox.Text, out decimal purchaseTL) ||
                    !TryParsePrice(PurchasePriceUSDTextBox.Text, out decimal purchaseUSD) ||
                    !TryParsePrice(SalePriceTLTextBox.Text, out decimal saleTL) ||
                    !TryParsePrice(SalePriceUSDTextBox.Text, out decimal saleUSD) ||
                    !TryParsePrice(KdvRateTextBox.Text, out decimal kdvRate) ||
                    !int.TryParse(CurrentStockTextBox.Text, out int currentStock) ||
                    !int.TryParse(MinimumStockTextBox.Text, out int minimumStock))
                {
                    MessageBox.Show("Lütfen geçerli fiyat, KDV ve stok değerleri girin!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A new product takes one trial registration unless a licence is valid.
                if (_product == null && !await _licenseService.IsLicenseValidAsync())
                {
                    // Reached when neither a valid key nor a trial registration is left.
                    MessageBox.Show("Ürün kayıt hakkınız dolmuştur. Yeni ürün eklemek için lisans anahtarı girmeniz gerekiyor.",
                        "Lisans Gerekli", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // In edit mode the caller's own Product object receives the values below.
                var product = _product ?? new Product();
                // Barcode, name and brand are trimmed; the brand may be empty.
                product.Barcode = BarcodeTextBox.Text.Trim();
                product.Name = NameTextBox.Text.Trim();
                product.Brand = BrandTextBox.Text.Trim();
                product.PurchasePriceTL = purchaseTL;
                product.PurchasePriceUSD = purchaseUSD;
                product.SalePriceTL = saleTL;
                product.SalePriceUSD = saleUSD;
                product.KdvRate = kdvRate;
                product.CurrentStock = currentStock;
                product.MinimumStockLevel = minimumStock;

                if (_product == null)
                {
                    // Asked only when adding; the number of matching products goes into the
                    // question.
                    var similarProducts = await _productService.GetSimilarProductsAsync(product.Name, product.Brand);
                    if (similarProducts.Any())
                    {
                        var answer = MessageBox.Show(
                            $"Aynı ad ve markada {similarProducts.Count} ürün kayıtlı. Yine de eklemek istiyor musunuz?",
                            "Benzer Ürünler", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (answer != MessageBoxResult.Yes)
                        {
                            // The stock screen lists them; it reloads only on true, so they stay.
                            (Owner as StockWindow)?.ShowSimilarProducts(similarProducts);
                            // Closes the window without adding the product.
                            DialogResult = false;
                            return;
                        }
                    }

                    await _productService.AddProductAsync(product);
                }
                else
                {
                    // Edits skip the similar-product check.
                    await _productService.UpdateProductAsync(product);
                }

                DialogResult = true;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Ürün kaydedilirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Prints the label with the sale price in the currency the printer settings name.
        /// </summary>
        private async void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(BarcodeTextBox.Text))
                {
                    MessageBox.Show("Lütfen barkod girin!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Read at each print, so the currency matches the current printer settings.
                var printerSettings = await _settingsService.GetPrinterSettingsAsync();
                // An empty or unparsable price box leaves price at 0, and the label is printed
                // with that value.
                TryParsePrice(printerSettings.PriceCurrency == "USD" ? SalePriceUSDTextBox.Text : SalePriceTLTextBox.Text, out decimal price);
                // Name and brand may be empty; only the barcode is required here.
                await _printService.PrintBarcodeAsync(BarcodeTextBox.Text.Trim(), NameTextBox.Text.Trim(), price, BrandTextBox.Text.Trim());
            }
            catch (Exception ex)
            {
                _logService.LogError($"Barkod yazdırılırken hata: {ex.Message}");
                MessageBox.Show("Barkod yazdırılırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving, so any values already converted in the boxes are discarded.
            DialogResult = false;
        }
    }
}
