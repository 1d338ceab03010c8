/*
 * Edits one quick sale button slot: its linked product, a display name, and whether price and
 * stock are shown. On opening it loads the stored config for that position, and the product picker
 * dialog can replace the product. Save writes a new config only when a product is set and the name
 * is not blank. Clear deletes the slot's config after a confirmation, and both Save and Clear
 * close with DialogResult true. The properties raise no change notification; instead their setters
 * reset DataContext so that the bindings read every value again.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class QuickSaleButtonEditWindow : MetroWindow
    {
        /// <summary>
        /// Slot this window edits; it is the key for loading, saving and clearing.
        /// </summary>
        private readonly int _position;
        private readonly IQuickSaleButtonService _buttonService;
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        private Product? _selectedProduct;
        private string _customName;
        private bool _showPrice = true;
        private bool _showStock = true;

        public QuickSaleButtonEditWindow(
            int position,
            IQuickSaleButtonService buttonService,
            IProductService productService,
            ILogService logService)
        {
            InitializeComponent();
            _position = position;
            _buttonService = buttonService;
            _productService = productService;
            _logService = logService;
            DataContext = this;
            LoadConfigAsync();
        }

        /// <summary>
        /// Runs from the constructor without being awaited. SelectedProduct is set before
        /// CustomName, so the product name first fills the empty name and the config's own name
        /// then replaces it. For a config with neither a name nor a product, the name ends up
        /// empty.
        /// </summary>
        private async void LoadConfigAsync()
        {
            try
            {
                var config = await _buttonService.GetButtonConfigAsync(_position);
                if (config != null)
                {
                    // Ürün bilgisini yükle
                    if (config.ProductId.HasValue)
                    {
                        var product = await _productService.GetProductByIdAsync(config.ProductId.Value);
                        SelectedProduct = product;
                    }
                    
                    // Ayarları yükle
                    ShowPrice = config.ShowPrice;
                    ShowStock = config.ShowStock;
                    CustomName = config.CustomName ?? SelectedProduct?.Name ?? string.Empty;
                }
                else
                {
                    // Varsayılan değerleri ayarla
                    ShowPrice = true;
                    ShowStock = true;
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Buton konfigürasyonu yüklenirken hata: {ex.Message}");
                MessageBox.Show("Buton ayarları yüklenirken bir hata oluştu!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public Product? SelectedProduct
        {
            get => _selectedProduct;
            // Copies the product name into CustomName only while the name is null or empty, so a
            // name that was typed or loaded survives a product change; setting null keeps the
            // current name.
            private set
            {
                _selectedProduct = value;
                if (string.IsNullOrEmpty(CustomName))
                {
                    CustomName = value?.Name ?? string.Empty;
                }
            }
        }

        public string CustomName
        {
            get => _customName;
            set
            {
                _customName = value;
                // Clearing and then restoring DataContext makes every binding read its source
                // again, which takes the place of change notification; ShowPrice and ShowStock do
                // the same.
                DataContext = null;
                DataContext = this;
            }
        }

        public bool ShowPrice
        {
            get => _showPrice;
            set
            {
                _showPrice = value;
                DataContext = null;
                DataContext = this;
            }
        }

        public bool ShowStock
        {
            get => _showStock;
            set
            {
                _showStock = value;
                DataContext = null;
                DataContext = this;
            }
        }

        private async void SelectProductButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var productSelectWindow = new ProductSelectWindow(_productService, _logService);
                productSelectWindow.Owner = this;
                // ShowDialog blocks until the picker closes and is true only after a product was
                // chosen, so a cancel leaves the current product and name as they were.
                if (productSelectWindow.ShowDialog() == true)
                {
                    SelectedProduct = productSelectWindow.SelectedProduct;
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün seçilirken hata: {ex.Message}");
                MessageBox.Show("Ürün seçilirken bir hata oluştu!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked before the name, so when neither is set only the product warning
                // appears.
                if (SelectedProduct == null)
                {
                    MessageBox.Show("Lütfen bir ürün seçin!", "Uyarı",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(CustomName))
                {
                    MessageBox.Show("Lütfen bir isim girin!", "Uyarı",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Built fresh from the window's current state; the position comes from the
                // constructor and cannot change.
                var config = new QuickSaleButtonConfig
                {
                    Position = _position,
                    ProductId = SelectedProduct.Id,
                    CustomName = CustomName,
                    ShowPrice = ShowPrice,
                    ShowStock = ShowStock
                };

                await _buttonService.SaveButtonConfigAsync(config);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Buton ayarları kaydedilirken hata: {ex.Message}");
                MessageBox.Show("Buton ayarları kaydedilirken bir hata oluştu!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = MessageBox.Show(
                    "Bu butonu temizlemek istediğinize emin misiniz?",
                    "Onay",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    // The stored config is removed before the window state changes, so if this
                    // throws, the window stays open with its values intact.
                    await _buttonService.ClearButtonConfigAsync(_position);
                    // Reports true just as Save does; the cleared SelectedProduct tells the
                    // caller that the tile is empty now.
                    SelectedProduct = null;
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Buton temizlenirken hata: {ex.Message}");
                MessageBox.Show("Buton temizlenirken bir hata oluştu!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
} 
