/*
 * Shows a read-only summary of one product and offers edit, delete and close actions. The
 * constructor stores the product and the services, then fills the labels from the product. On
 * edit, every service is handed on to ProductEditWindow. A successful edit or delete sets
 * DialogResult to true so the opening window can tell something changed. Close leaves it unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class ProductDetailWindow : MetroWindow
    {
        /// <summary>
        /// The product on display. After a successful edit, the labels are re-read from this same
        /// instance rather than reloaded through the service.
        /// </summary>
        private readonly Product _product;
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IExchangeRateService _exchangeRateService;
        private readonly IPrintService _printService;
        private readonly ILicenseService _licenseService;

        public ProductDetailWindow(Product product, IProductService productService, ILogService logService, ISettingsService settingsService, IExchangeRateService exchangeRateService, IPrintService printService, ILicenseService licenseService)
        {
            InitializeComponent();
            _product = product;
            _productService = productService;
            _logService = logService;
            _settingsService = settingsService;
            _exchangeRateService = exchangeRateService;
            _printService = printService;
            _licenseService = licenseService;

            LoadProductDetails();
        }

        private void LoadProductDetails()
        {
            ProductNameText.Text = _product.Name;
            BarcodeText.Text = _product.Barcode;
            BrandText.Text = _product.Brand;
            StockText.Text = $"{_product.CurrentStock} adet";
            MinStockText.Text = $"{_product.MinimumStockLevel} adet";
            PurchasePriceText.Text = $"{_product.PurchasePriceTL:N2} TL / {_product.PurchasePriceUSD:N2} USD";
            SalePriceText.Text = $"{_product.SalePriceTL:N2} TL / {_product.SalePriceUSD:N2} USD";
            
            // Treats SalePriceTL as tax-inclusive. It backs out the net price by dividing by one
            // plus the rate fraction, and the difference is shown as the KDV amount.
            decimal kdvTutari = _product.SalePriceTL - (_product.SalePriceTL / (1 + _product.KdvRate / 100));
            KdvText.Text = $"%{_product.KdvRate:N0} ({kdvTutari:N2} TL)";

            CreatedAtText.Text = _product.CreatedAt.ToString("dd.MM.yyyy HH:mm");
            UpdatedAtText.Text = _product.UpdatedAt.ToString("dd.MM.yyyy HH:mm");

            // Dummy data for update history
            var updateHistory = new[]
            {
                new { Date = _product.CreatedAt, Description = "Ürün oluşturuldu" },
                new { Date = _product.UpdatedAt, Description = "Stok güncellendi" }
            };
            UpdateHistoryListView.ItemsSource = updateHistory;
        }

        private async void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var editWindow = new ProductEditWindow(_productService, _logService, _settingsService, _exchangeRateService, _printService, _licenseService, _product) { Owner = this };
            // ShowDialog blocks until the edit window closes. Only a true result refreshes the
            // labels and sets this window's DialogResult. That ends this window's modal session
            // and passes true back to the caller.
            if (editWindow.ShowDialog() == true)
            {
                LoadProductDetails();
                DialogResult = true;
            }
        }

        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show($"{_product.Name} ürününü silmek istediğinize emin misiniz?",
                "Ürün Silme", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // Nothing is deleted unless the user confirms. On success the deletion is logged,
            // DialogResult is set and the window closes. If DeleteProductAsync throws, the error
            // is logged with the exception message, a message box is shown, and the window stays
            // open with DialogResult unset.
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    await _productService.DeleteProductAsync(_product.Id);
                    _logService.LogInformation($"Ürün silindi: {_product.Name}");
                    DialogResult = true;
                    Close();
                }
                catch (Exception ex)
                {
                    _logService.LogError($"Ürün silinirken hata: {ex.Message}");
                    MessageBox.Show("Ürün silinirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a caller using ShowDialog receives false.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
