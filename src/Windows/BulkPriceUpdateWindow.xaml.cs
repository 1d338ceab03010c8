/*
 * Applies one percentage change to every product's USD sale price and recomputes each TL price
 * from the current exchange rate. After input checks and a Yes/No confirmation it loads all
 * products and fetches the rate once. For each product it rounds the new USD price to two
 * decimals, derives TL from that rounded value and saves the product on its own. Any exception is
 * logged and shown; products saved before the failure keep their new prices, because nothing is
 * undone.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Windows
{
    public partial class BulkPriceUpdateWindow : MetroWindow
    {
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        private readonly IExchangeRateService _exchangeRateService;

        public BulkPriceUpdateWindow(
            IProductService productService,
            ILogService logService,
            IExchangeRateService exchangeRateService)
        {
            InitializeComponent();
            _productService = productService;
            _logService = logService;
            _exchangeRateService = exchangeRateService;
        }

        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Lets digits, the minus sign and the comma through, so a decrease such as "-12,5" can
            // be typed; where the minus falls is checked only by the parse on save.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9-,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private async void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(PercentageTextBox.Text))
                {
                    MessageBox.Show("Lütfen bir yüzde değeri girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The comma is turned into a dot and parsed invariantly, so "-12,5" reads as -12.5
                // whatever the machine culture is. -100 or lower would make every price zero or
                // negative.
                if (!decimal.TryParse(PercentageTextBox.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal percentage) || percentage <= -100)
                {
                    MessageBox.Show("Geçerli bir sayı girin.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var result = MessageBox.Show(
                    $"Tüm ürünlerin USD satış fiyatlarına %{percentage} oranında değişiklik uygulanacak ve TL satış fiyatları güncel kur üzerinden güncellenecek. Onaylıyor musunuz?",
                    "Onay",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    // The whole list is loaded before the rate is fetched, so a rate failure stops
                    // the run before any product changes.
                    var products = await _productService.GetAllProductsWithoutLimitAsync();
                    var updatedCount = 0;
                    // One rate is read before the loop, so every product in this run is priced
                    // with the same value, which also goes into the log line.
                    var currentRate = await _exchangeRateService.GetCurrentRateAsync();

                    foreach (var product in products)
                    {
                        // Example: 10.00 USD with 5 gives 10.00 × 1.05 = 10.50; at a rate of 32.40
                        // the TL price becomes 10.50 × 32.40 = 340.20.
                        product.SalePriceUSD = Math.Round(product.SalePriceUSD * (1 + (percentage / 100m)), 2);
                        product.SalePriceTL = Math.Round(product.SalePriceUSD * currentRate, 2); // Yeni TL fiyatını hesapla

                        await _productService.UpdateProductAsync(product);
                        // Counts only products whose save returned, so the message and log show
                        // how far the loop got.
                        updatedCount++;
                    }

                    _logService.LogInformation($"Toplu fiyat güncellemesi yapıldı. {updatedCount} ürün güncellendi. USD Oran: %{percentage}, Güncel Kur: {currentRate}");
                    MessageBox.Show($"{updatedCount} ürünün USD ve TL satış fiyatları başarıyla güncellendi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                    // True reports the change to the caller; the window closes only because
                    // DialogResult is being set.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Toplu fiyat güncellemesi sırasında hata: {ex.Message}");
                MessageBox.Show($"Fiyat güncellemesi sırasında bir hata oluştu!\n\n{ex.Message}", 
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is what closes the dialog here; no explicit Close is called.
            DialogResult = false;
        }
    }
} 
