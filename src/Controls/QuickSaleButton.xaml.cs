/*
 * A quick-sale tile that is bound to one grid position and shows one assigned product, or an empty
 * icon when none is assigned. After construction, SetServices must be called: it stores the
 * services and the position, takes the Card content, and starts loading the saved config for that
 * position. _product, _customName, _showPrice and _showStock are the shared state that
 * UpdateButtonDisplay renders. Clicking an assigned tile refreshes the product and raises
 * ProductSelected. The other handlers assign, edit, clear, restyle or delete the tile, and most of
 * them finish by redrawing.
 */
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.Runtime.InteropServices;
using BoruSatisProgrami.Services.Interfaces;

namespace BoruSatisProgrami.Controls
{
    public partial class QuickSaleButton : UserControl
    {
        /// <summary>
        /// Set by SetServices and passed on to the select and edit windows.
        /// </summary>
        private ILogService _logService;
        private IQuickSaleButtonService _buttonService;
        private IProductService _productService;
        private ISettingsService _settingsService;
        /// <summary>
        /// Key passed to every get, save and clear config call, and written into the log messages.
        /// </summary>
        private int _position;
        /// <summary>
        /// Null means the tile is empty; the click, edit and clear handlers all check this before
        /// acting.
        /// </summary>
        private Product? _product;
        /// <summary>
        /// Both flags stay true until a loaded or edited config changes them, and
        /// SelectProduct_Click copies them into each new config.
        /// </summary>
        private bool _showPrice = true;
        private bool _showStock = true;
        /// <summary>
        /// When this is null or empty, the product's own Name is shown instead.
        /// </summary>
        private string? _customName;
        private string _selectedIconKind = "ShoppingCart";
        /// <summary>
        /// Set in SetServices from Content; UpdateButtonDisplay and ColorSelect_Click read it, so
        /// they rely on SetServices having run first.
        /// </summary>
        private Card? _card;

        /// <summary>
        /// Raised only from Button_Click, after a successful refresh, and it carries the refreshed
        /// product.
        /// </summary>
        public event EventHandler<Product>? ProductSelected;

        public QuickSaleButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The config load is started without awaiting, so this returns before the config arrives,
        /// and the tile fills in when the load completes.
        /// </summary>
        public void SetServices(
            IQuickSaleButtonService buttonService,
            IProductService productService,
            ISettingsService settingsService,
            ILogService logService,
            int position)
        {
            _buttonService = buttonService;
            _productService = productService;
            _settingsService = settingsService;
            _logService = logService;
            _position = position;
            // The as cast yields null when Content is not a Card.
            this._card = this.Content as Card;
            // The task is discarded; its exceptions are caught and logged inside
            // LoadButtonConfigAsync.
            _ = LoadButtonConfigAsync();
        }

        private async Task LoadButtonConfigAsync()
        {
            try
            {
                var config = await _buttonService.GetButtonConfigAsync(_position);
                // With no config, or a config whose ProductId is null, nothing is redrawn, so the
                // tile keeps its initial XAML look.
                if (config?.ProductId != null)
                {
                    // If the lookup returns null, _product becomes null and the redraw shows the
                    // empty view, even though the config still names a product id.
                    _product = await _productService.GetProductByIdAsync(config.ProductId.Value);
                    _customName = config.CustomName;
                    _showPrice = config.ShowPrice;
                    _showStock = config.ShowStock;
                    UpdateButtonDisplay();
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError("Buton konfigürasyonu yüklenirken hata: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks one of two views from _product alone. For example, a SalePriceTL of 1234.5 with
        /// _showPrice set formats as "1,234.50 TL" under an en-US culture, because N2 follows the
        /// current culture.
        /// </summary>
        private void UpdateButtonDisplay()
        {
            try
            {
                if (_product != null)
                {
                    ProductNameTextBlock.Text = string.IsNullOrEmpty(_customName) ? _product.Name : _customName;
                    PriceTextBlock.Text = _showPrice ? $"{_product.SalePriceTL:N2} TL" : "";
                    StockTextBlock.Text = _showStock ? $"Stok: {_product.CurrentStock}" : "";

                    // Boş buton görünümünü gizle
                    EmptyIcon.Visibility = Visibility.Collapsed;
                    ProductNameTextBlock.Visibility = Visibility.Visible;
                    PriceTextBlock.Visibility = _showPrice ? Visibility.Visible : Visibility.Collapsed;
                    StockTextBlock.Visibility = _showStock ? Visibility.Visible : Visibility.Collapsed;
                    
                    // Full opacity marks an assigned tile, and 0.8 below marks an empty one.
                    _card.Opacity = 1.0;
                }
                else
                {
                    ProductNameTextBlock.Text = "";
                    PriceTextBlock.Text = "";
                    StockTextBlock.Text = "";
                    
                    EmptyIcon.Visibility = Visibility.Visible;
                    ProductNameTextBlock.Visibility = Visibility.Collapsed;
                    PriceTextBlock.Visibility = Visibility.Collapsed;
                    StockTextBlock.Visibility = Visibility.Collapsed;
                    
                    _card.Opacity = 0.8;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the tile can be left partly updated.
                _logService?.LogError("UpdateButtonDisplay sırasında hata: " + ex.Message + "\nStack Trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking an empty tile does nothing. The product is fetched again so the price and stock
        /// are current before the event fires; a null result means neither a redraw nor the event.
        /// </summary>
        private async void Button_Click(object sender, MouseButtonEventArgs e)
        {
            if (_product != null)
            {
                // Ürün seçildiğinde, _product'ı yeniden yükle
                // This runs on the UI thread, like every other change to the tile.
                try
                {
                    var productRefreshed = await _productService.GetProductByIdAsync(_product.Id);
                    if (productRefreshed != null)
                    {
                        _product = productRefreshed;
                        UpdateButtonDisplay();
                        ProductSelected?.Invoke(this, _product);
                    }
                }
                catch (Exception ex)
                {
                    _logService?.LogError("Ürün güncellenirken hata: " + ex.Message);
                }
            }
        }

        private async void SelectProduct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var productSelectWindow = new ProductSelectWindow(_productService, _logService);
                productSelectWindow.Owner = Window.GetWindow(this);
                // A cancelled dialog, or one with no product chosen, leaves the tile and its
                // config unchanged.
                if (productSelectWindow.ShowDialog() == true && productSelectWindow.SelectedProduct != null)
                {
                    // The current custom name and flags go into the new config, so choosing
                    // another product keeps them.
                    var config = new QuickSaleButtonConfig
                    {
                        Position = _position,
                        ProductId = productSelectWindow.SelectedProduct.Id,
                        CustomName = _customName,
                        ShowPrice = _showPrice,
                        ShowStock = _showStock
                    };
                    // The tile takes the product only once its config is saved.
                    await _buttonService.SaveButtonConfigAsync(config);
                    _product = productSelectWindow.SelectedProduct;
                    UpdateButtonDisplay();
                }
            }
            catch (Exception ex)
            {
                // A failed save lands here before _product is assigned, so the tile keeps its
                // previous product.
                _logService?.LogError($"Ürün seçilirken hata oluştu: {ex.Message}");
                MessageBox.Show("Ürün seçilirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only an assigned tile can be edited. The dialog has already saved or cleared the config;
        /// the tile takes its product (none after Temizle) and its values.
        /// </summary>
        private void EditQuickSaleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_product != null)
                {
                    var editWindow = new QuickSaleButtonEditWindow(
                        _position,
                        _buttonService,
                        _productService,
                        _logService);

                    editWindow.Owner = Window.GetWindow(this);
                    if (editWindow.ShowDialog() == true)
                    {
                        _product = editWindow.SelectedProduct;
                        _showPrice = editWindow.ShowPrice;
                        _showStock = editWindow.ShowStock;
                        // The custom name is dropped when the dialog returns no product, so a
                        // later SelectProduct_Click does not save the old name with the new
                        // product.
                        _customName = _product == null ? null : editWindow.CustomName;
                        UpdateButtonDisplay();
                    }
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError("Hızlı satış butonu düzenlenirken hata oluştu: " + ex.Message + "\nStack Trace: " + ex.StackTrace);
                // Unlike the other handlers, this one shows the exception text to the user.
                MessageBox.Show($"Hızlı satış butonu düzenlenirken bir hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// On an empty tile, answering Yes does nothing. The stored config is cleared before local
        /// state, so if ClearButtonConfigAsync throws, the tile keeps its product; _showPrice and
        /// _showStock are kept either way.
        /// </summary>
        private async void RemoveQuickSaleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = MessageBox.Show(
                    "Bu butonu temizlemek istediğinize emin misiniz?",
                    "Buton Temizle",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    if (_product != null)
                    {
                        await _buttonService.ClearButtonConfigAsync(_position);
                        this._product = null;
                        this._customName = null;
                        UpdateButtonDisplay();
                        _logService?.LogInformation($"Hızlı satış butonu temizlendi. Pozisyon: {_position}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Buton temizlenirken hata oluştu: {ex.Message}");
                MessageBox.Show("Buton temizlenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void IconSelect_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be the name of a PackIconKind member, because Enum.Parse throws
            // ArgumentException for any other string.
            if (sender is MenuItem menuItem && menuItem.Tag is string iconKind)
            {
                _selectedIconKind = iconKind;
                this.EmptyIcon.Kind = (PackIconKind)Enum.Parse(typeof(PackIconKind), iconKind);
                // On an assigned tile the redraw keeps EmptyIcon collapsed, so the new icon
                // appears only once the tile is empty.
                UpdateButtonDisplay();
            }
        }

        private void RemoveIcon_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed after the redraw, which would show the icon again on an empty tile.
            UpdateButtonDisplay();
            EmptyIcon.Visibility = Visibility.Collapsed;
        }

        private void ColorSelect_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is a colour string that ColorConverter can parse, such as "#FF2196F3" or a
            // named colour.
            if (sender is MenuItem menuItem && menuItem.Tag is string colorHex)
            {
                // UpdateButtonDisplay changes only the opacity and never the Background, and this
                // handler does not pass the colour to _buttonService.
                _card.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
                UpdateButtonDisplay();
            }
        }

        /// <summary>
        /// Only the control itself is removed; the stored config for _position is left as it is.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = MessageBox.Show(
                    "Bu butonu silmek istediğinize emin misiniz?",
                    "Buton Sil",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    var parentPanel = this.Parent as Panel;
                    // When the parent is not a Panel, nothing is removed and nothing is logged.
                    if (parentPanel != null)
                    {
                        parentPanel.Children.Remove(this);
                        _logService?.LogInformation($"Hızlı satış butonu silindi. Pozisyon: {_position}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Buton silinirken hata oluştu: {ex.Message}");
                MessageBox.Show("Buton silinirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
