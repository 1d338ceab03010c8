/*
 * A stock management window that lists products in a grid bound to _products and shows totals,
 * recomputed after every change of the list, for stock units and for purchase and sale values. By
 * default it shows the 20 most recently created products. Searching, "show all" and
 * ShowSimilarProducts replace those rows with other sets. The add, edit, detail and bulk price
 * dialogs trigger a reload of the default list when they return true, and delete always reloads
 * after a successful delete. Most of the injected services are held only to pass on to child
 * windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class StockWindow : MetroWindow
    {
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        /// <summary>
        /// Together with the exchange rate, print and license services, this is used only to
        /// construct ProductDetailWindow, ProductEditWindow or BulkPriceUpdateWindow.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IExchangeRateService _exchangeRateService;
        private readonly IPrintService _printService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// A single instance is bound once as ItemsSource. Every load clears and refills it instead
        /// of replacing it, so the grid keeps its binding.
        /// </summary>
        private ObservableCollection<Product> _products;
        /// <summary>
        /// Mirrors the grid's selection through SelectionChanged and is null when nothing is
        /// selected.
        /// </summary>
        private Product? _selectedProduct;
        /// <summary>
        /// Set while a load runs and cleared in each finally block; nothing shown here reads it.
        /// </summary>
        private bool _isLoading = false;

        public Product? SelectedProduct => _selectedProduct;

        public StockWindow(
            IProductService productService,
            ILogService logService,
            ISettingsService settingsService,
            IExchangeRateService exchangeRateService,
            IPrintService printService,
            ILicenseService licenseService)
        {
            InitializeComponent();
            _productService = productService;
            _logService = logService;
            _settingsService = settingsService;
            _exchangeRateService = exchangeRateService;
            _printService = printService;
            _licenseService = licenseService;
            _products = new ObservableCollection<Product>();
            ProductsDataGrid.ItemsSource = _products;
            // The task is not awaited, so the constructor returns while loading continues on the
            // UI thread. Errors are handled inside LoadProducts.
            LoadProducts();
        }

        /// <summary>
        /// Fetches every product and then keeps the 20 with the newest CreatedAt. With 35 products
        /// the grid shows 20, and the totals cover only those 20. Resetting the title clears the
        /// count that LoadAllProducts adds to it.
        /// </summary>
        private async Task LoadProducts()
        {
            try
            {
                _isLoading = true;
                var products = await _productService.GetAllProductsAsync();
                // The collection is cleared only after the fetch completes, so the old rows stay
                // visible during the wait and also remain if the fetch throws.
                _products.Clear();
                // Sadece son eklenen 20 ürünü göster
                foreach (var product in products.OrderByDescending(p => p.CreatedAt).Take(20).ToList())
                {
                    _products.Add(product);
                }
                UpdateTotalInformation();
                this.Title = "Stok Yönetimi";
            }
            catch (Exception ex)
            {
                _logService.LogError("Ürünler yüklenirken hata: " + ex.Message);
                MessageBox.Show("Ürünler yüklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// The totals cover only the rows currently in the grid, not the whole database. Example:
        /// one product with purchase price 10 TL, sale price 15 TL and stock 4 gives a purchase
        /// total of 40.00, a sale total of 60.00 and a profit of 20.00. Adding a second product
        /// with stock 2 raises the unit count by 2 and the kind count by 1.
        /// </summary>
        private void UpdateTotalInformation()
        {
            try
            {
                // Toplam ürün sayısını hesapla
                var totalProductCount = _products.Sum(p => p.CurrentStock);
                // N0 and N2 format with the current culture's group and decimal separators.
                TotalProductCountTextBlock.Text = totalProductCount.ToString("N0");

                // Ürün cinsi sayısını hesapla
                var uniqueProductCount = _products.Count;
                UniqueProductCountTextBlock.Text = uniqueProductCount.ToString("N0");

                // Toplam alım fiyatını TL olarak hesapla
                var totalPurchaseTL = _products.Sum(p => p.PurchasePriceTL * p.CurrentStock);
                TotalPurchaseTLTextBlock.Text = totalPurchaseTL.ToString("N2");

                // Toplam alım fiyatını USD olarak hesapla
                var totalPurchaseUSD = _products.Sum(p => p.PurchasePriceUSD * p.CurrentStock);
                TotalPurchaseUSDTextBlock.Text = totalPurchaseUSD.ToString("N2");

                // Toplam satış fiyatını TL olarak hesapla
                var totalSaleTL = _products.Sum(p => p.SalePriceTL * p.CurrentStock);
                TotalSaleTLTextBlock.Text = totalSaleTL.ToString("N2");

                // Toplam satış fiyatını USD olarak hesapla
                var totalSaleUSD = _products.Sum(p => p.SalePriceUSD * p.CurrentStock);
                TotalSaleUSDTextBlock.Text = totalSaleUSD.ToString("N2");

                // Toplam kar/zararı TL olarak hesapla
                var totalProfit = totalSaleTL - totalPurchaseTL;
                TotalProfitTextBlock.Text = totalProfit.ToString("N2");
            }
            catch (Exception ex)
            {
                _logService.LogError("Toplam bilgileri güncellenirken hata: " + ex.Message);
            }
        }

        /// <summary>
        /// Each text change starts a new search. Search results are not limited to 20 and do not
        /// change the title. Blank or whitespace-only text falls back to the default 20-row list.
        /// </summary>
        private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null-conditional operator keeps null text from throwing; null then counts as
            // blank below.
            var searchText = SearchTextBox.Text?.Trim();
            if (string.IsNullOrWhiteSpace(searchText))
            {
                await LoadProducts();
                return;
            }

            try
            {
                _isLoading = true;
                var products = await _productService.SearchProductsAsync(searchText);
                _products.Clear();
                foreach (var product in products)
                {
                    _products.Add(product);
                }
                UpdateTotalInformation();
            }
            catch (Exception ex)
            {
                _logService.LogError("Arama yapılırken hata: " + ex.Message);
                MessageBox.Show("Arama yapılırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// The list is reloaded only when the detail dialog returns true. The reload is not
        /// awaited, and any error is handled inside LoadProducts.
        /// </summary>
        private void ProductsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ProductsDataGrid.SelectedItem is Product selectedProduct)
            {
                var detailWindow = new ProductDetailWindow(selectedProduct, _productService, _logService, _settingsService, _exchangeRateService, _printService, _licenseService);
                detailWindow.Owner = this;
                if (detailWindow.ShowDialog() == true)
                {
                    LoadProducts(); // Stok güncellenmiş olabilir, listeyi yeniliyoruz.
                }
            }
        }

        /// <summary>
        /// Edit and Add open the same ProductEditWindow. Edit passes the selected product, while
        /// Add passes null.
        /// </summary>
        private async void EditButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ProductsDataGrid.SelectedItem is Product selectedProduct)
                {
                    var productEditWindow = new ProductEditWindow(
                        _productService,
                        _logService,
                        _settingsService,
                        _exchangeRateService,
                        _printService,
                        _licenseService,
                        selectedProduct
                    );

                    productEditWindow.Owner = this;
                    if (productEditWindow.ShowDialog() == true)
                    {
                        await LoadProducts();
                    }
                }
                else
                {
                    MessageBox.Show("Lütfen düzenlenecek ürünü seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError("Ürün düzenleme penceresi açılırken hata: " + ex.Message);
                MessageBox.Show("Ürün düzenleme penceresi açılırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var productEditWindow = new ProductEditWindow(
                    _productService,
                    _logService,
                    _settingsService,
                    _exchangeRateService,
                    _printService,
                    _licenseService,
                    null
                );

                productEditWindow.Owner = this;
                if (productEditWindow.ShowDialog() == true)
                {
                    await LoadProducts();
                }
            }
            catch (Exception ex)
            {
                _logService.LogError("Ürün ekleme penceresi açılırken hata: " + ex.Message);
                MessageBox.Show("Ürün ekleme penceresi açılırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadProducts();
        }

        private async void ShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadAllProducts();
        }

        /// <summary>
        /// Unlike LoadProducts, this keeps every row, so the totals cover every product the service
        /// returns, and the title shows their count.
        /// </summary>
        private async Task LoadAllProducts()
        {
            try
            {
                _isLoading = true;
                var products = await _productService.GetAllProductsWithoutLimitAsync();
                _products.Clear();
                foreach (var product in products)
                {
                    _products.Add(product);
                }
                UpdateTotalInformation();
                this.Title = $"Stok Yönetimi - Toplam {products.Count} Ürün Gösteriliyor";
            }
            catch (Exception ex)
            {
                _logService.LogError("Tüm ürünler yüklenirken hata: " + ex.Message);
                MessageBox.Show("Tüm ürünler yüklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// The exception message is included in the dialog shown to the user, unlike the other
        /// handlers.
        /// </summary>
        private async void BulkPriceUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var bulkUpdateWindow = new BulkPriceUpdateWindow(_productService, _logService, _exchangeRateService);
                
                if (bulkUpdateWindow.ShowDialog() == true)
                {
                    await LoadProducts();
                }
            }
            catch (Exception ex)
            {
                _logService.LogError("Toplu fiyat güncelleme penceresi açılırken hata: " + ex.Message);
                MessageBox.Show($"Toplu fiyat güncelleme penceresi açılırken bir hata oluştu!\n\n{ex.Message}", 
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes by Id after a yes/no confirmation. It then reloads the default list, so any
        /// search results or similar-product view is replaced.
        /// </summary>
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProductsDataGrid.SelectedItem is Product selectedProduct)
            {
                var result = MessageBox.Show($"{selectedProduct.Name} ürününü silmek istediğinize emin misiniz?", 
                    "Ürün Silme", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        await _productService.DeleteProductAsync(selectedProduct.Id);
                        _logService.LogInformation($"Ürün silindi: {selectedProduct.Name}");
                        await LoadProducts();
                    }
                    catch (Exception ex)
                    {
                        _logService.LogError("Ürün silinirken hata: " + ex.Message);
                        MessageBox.Show("Ürün silinirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("Lütfen silinecek ürünü seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Replaces the grid contents with the given list, and the totals follow the new rows.
        /// </summary>
        public void ShowSimilarProducts(List<Product> similarProducts)
        {
            _products.Clear();
            foreach (var product in similarProducts)
            {
                _products.Add(product);
            }
            UpdateTotalInformation();
            // The title stays until LoadProducts or LoadAllProducts sets it again. A search leaves
            // it unchanged.
            this.Title = "Benzer Ürünler";
        }

        private void ProductsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as cast gives null when nothing, or something other than a Product, is selected.
            _selectedProduct = ProductsDataGrid.SelectedItem as Product;
        }
    }
}
