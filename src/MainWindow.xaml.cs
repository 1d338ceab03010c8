/*
 * The main sales screen. Products enter a cart from barcode lookups or from quick-sale buttons,
 * get an optionally rounded unit price, and are then edited in a data grid. A sale is completed by
 * saving an order built from the cart, emptying the cart and reducing each product's stock.
 * `_cartItems` is the grid's source and is shared by every cart handler, and each change to it is
 * followed by `UpdateTotalAmount` to refresh the TL, USD and tax totals. Other windows are
 * resolved from the service provider and shown modally, and a timer re-checks the license every 30
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Controls;
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Text.RegularExpressions;
using MahApps.Metro.Controls;

namespace BoruSatisProgrami
{
    public partial class MainWindow : MetroWindow
    {
        private readonly IProductService _productService;
        private readonly IOrderService _orderService;
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IQuickSaleButtonService _quickSaleButtonService;
        private readonly IExchangeRateService _exchangeRateService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Only read in `OpenReportsWindow_Click`, where a null context stops that window from
        /// opening.
        /// </summary>
        private readonly AppDbContext _context;
        /// <summary>
        /// The single cart list shared by every handler below. Add, Remove and Clear on it show up
        /// in `CartItemsDataGrid` because it is the grid's `ItemsSource`.
        /// </summary>
        private ObservableCollection<CartItem> _cartItems;
        /// <summary>
        /// Divisor for the USD total in `UpdateTotalAmount`. It stays at 1 until `LoadExchangeRate`
        /// finishes, so totals computed before then show the same figure in TL and USD.
        /// </summary>
        private decimal _exchangeRate = 1;
        /// <summary>
        /// Used to resolve every child window, so each dialog gets its dependencies from the
        /// container instead of being built here.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Kept in a field so `CheckLicenseStatusAsync` can stop it while the license dialog is
        /// open and restart it afterwards.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _licenseCheckTimer;

        public MainWindow(
            IProductService productService,
            IOrderService orderService,
            ILogService logService,
            ISettingsService settingsService,
            IQuickSaleButtonService quickSaleButtonService,
            IExchangeRateService exchangeRateService,
            ILicenseService licenseService,
            AppDbContext context,
            IServiceProvider serviceProvider)
        {
            // The named XAML elements used below, such as `CartItemsDataGrid`, only exist after
            // this call, so it must run before the grid binding.
            InitializeComponent();
            
            _productService = productService;
            _orderService = orderService;
            _logService = logService;
            _settingsService = settingsService;
            _quickSaleButtonService = quickSaleButtonService;
            _exchangeRateService = exchangeRateService;
            _licenseService = licenseService;
            _context = context;
            _serviceProvider = serviceProvider;
            
            _cartItems = new ObservableCollection<CartItem>();
            CartItemsDataGrid.ItemsSource = _cartItems;

            // `LoadExchangeRate` is async void, so the constructor does not wait for it. The rate
            // arrives later, on the UI thread.
            LoadExchangeRate();
            // Quick-sale buttons need their services and event handler before the user can click
            // them, so they are wired here at construction time.
            InitializeQuickSaleButtons();
            SetupLicenseCheckTimer();
        }

        /// <summary>
        /// Fire-and-forget loader called from the constructor. A failure is logged and shown, and
        /// `_exchangeRate` then keeps its previous value (1 at start-up).
        /// </summary>
        private async void LoadExchangeRate()
        {
            try
            {
                _exchangeRate = await _settingsService.GetExchangeRateAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Döviz kuru yüklenirken hata: {ex.Message}");
                MessageBox.Show("Döviz kuru yüklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the stock window modally. Setting `Owner` keeps the dialog centred on and in front
        /// of this window.
        /// </summary>
        private void OpenStockWindow_Click(object sender, RoutedEventArgs e)
        {
            var stockWindow = _serviceProvider.GetRequiredService<StockWindow>();
            stockWindow.Owner = this;
            stockWindow.ShowDialog();
        }

        private void OpenOrderListWindow_Click(object sender, RoutedEventArgs e)
        {
            var orderListWindow = _serviceProvider.GetRequiredService<OrderListWindow>();
            orderListWindow.Owner = this;
            orderListWindow.ShowDialog();
        }

        /// <summary>
        /// Unlike the other open-window handlers, this one checks its dependencies and catches
        /// every exception, so a failure while building or showing the reports window becomes a
        /// message box and does not surface as an unhandled exception.
        /// </summary>
        private void OpenReportsWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The context is not passed to the reports window here. Checking it first means
                // the dialog is never opened when the database context is missing.
                if (_context == null)
                {
                    var contextError = "AppDbContext null - veritabanı bağlantısı başlatılamadı.";
                    _logService?.LogError(contextError);
                    MessageBox.Show(contextError, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (_logService == null)
                {
                    MessageBox.Show("LogService null - log servisi başlatılamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                _logService.LogInformation("Raporlar penceresi açılıyor...");

                // `GetRequiredService` throws when the type is not registered, and that exception
                // lands in the catch below.
                var reportsWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.ReportsWindow>();
                if (reportsWindow == null)
                {
                    throw new InvalidOperationException("ReportsWindow oluşturulamadı.");
                }

                reportsWindow.Owner = this;
                reportsWindow.ShowDialog();

                // Logged after `ShowDialog` returns, which means the user has already closed the
                // dialog.
                _logService.LogInformation("Raporlar penceresi başarıyla açıldı ve kapatıldı.");
            }
            catch (Exception ex)
            {
                // The log gets the full stack trace, while the user sees only the exception
                // message.
                var errorMessage = $"Raporlar penceresi açılırken hata: {ex.Message}\nStack Trace: {ex.StackTrace}";
                _logService?.LogError(errorMessage);
                MessageBox.Show($"Raporlar penceresi açılırken bir hata oluştu!\n\nHata detayı: {ex.Message}", 
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenSettingsWindow_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.SettingsWindow>();
            settingsWindow.Owner = this;
            settingsWindow.ShowDialog();
        }

        private void OpenAboutWindow_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.AboutWindow>();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Editing by clicking the quantity text. The row comes from the clicked `TextBlock`'s
        /// `DataContext`, not from the grid selection.
        /// </summary>
        private void Quantity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock textBlock && textBlock.DataContext is CartItem cartItem)
            {
                // The dialog receives the cart item object itself, along with the services it
                // uses.
                var editWindow = new CartItemEditWindow(cartItem, _settingsService, _logService, _exchangeRateService)
                {
                    Owner = this
                };
                
                // Only a `true` dialog result leads to a grid refresh and recomputed totals.
                // Cancelling leaves the displayed values as they were.
                if (editWindow.ShowDialog() == true)
                {
                    CartItemsDataGrid.Items.Refresh();
                    UpdateTotalAmount();
                    _logService?.LogInformation($"Sepet ürünü düzenlendi: {cartItem.Product.Name}");
                }
            }
        }

        /// <summary>
        /// Same edit dialog as above, but it targets the grid's selected row. It does not call
        /// `Items.Refresh`; it only recomputes totals.
        /// </summary>
        private void EditCartItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected nothing happens and no message is shown.
                if (CartItemsDataGrid.SelectedItem is CartItem cartItem)
                {
                    var editWindow = new CartItemEditWindow(cartItem, _settingsService, _logService, _exchangeRateService)
                    {
                        Owner = this
                    };
                    
                    if (editWindow.ShowDialog() == true)
                    {
                        UpdateTotalAmount();
                        _logService?.LogInformation($"Sepet ürünü düzenlendi: {cartItem.Product.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Sepet ürünü düzenlenirken hata: {ex.Message}");
                MessageBox.Show("Ürün düzenlenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the selected product's TL and USD purchase prices, formatted with two decimals,
        /// without changing the cart.
        /// </summary>
        private void ShowPurchasePrice_Click(object sender, RoutedEventArgs e)
        {
            if (CartItemsDataGrid.SelectedItem is CartItem selectedItem)
            {
                var message = $"Ürün: {selectedItem.Product.Name}\n" +
                            $"Geliş Fiyatı (TL): {selectedItem.Product.PurchasePriceTL:N2} TL\n" +
                            $"Geliş Fiyatı (USD): {selectedItem.Product.PurchasePriceUSD:N2} USD";
                
                MessageBox.Show(message, "Geliş Fiyatı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Removes the selected line completely, whatever its quantity. Totals are recomputed
        /// because the grid source changed.
        /// </summary>
        private void RemoveCartItem_Click(object sender, RoutedEventArgs e)
        {
            if (CartItemsDataGrid.SelectedItem is CartItem selectedItem)
            {
                _cartItems.Remove(selectedItem);
                UpdateTotalAmount();
            }
        }

        /// <summary>
        /// The button's `DataContext` is its own row's `CartItem`, so the increase applies to that
        /// row even if another row is selected.
        /// </summary>
        private void IncreaseQuantity_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is CartItem cartItem)
            {
                cartItem.Quantity++;
                UpdateTotalAmount();
            }
        }

        private void DecreaseQuantity_Click(object sender, RoutedEventArgs e)
        {
            // The `Quantity > 1` condition keeps the minimum at 1. At 1 the click does nothing,
            // and a line can only be removed through `RemoveCartItem_Click`.
            if (sender is Button button && button.DataContext is CartItem cartItem && cartItem.Quantity > 1)
            {
                cartItem.Quantity--;
                UpdateTotalAmount();
            }
        }

        /// <summary>
        /// One handler shared by all payment buttons. The payment method is read from the label
        /// inside the clicked button, the order is saved, the cart is emptied and stock is reduced.
        /// </summary>
        private async void CompleteSaleButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty cart is rejected before anything else, so no order with zero items is ever
            // created.
            if (_cartItems.Count == 0)
            {
                MessageBox.Show("Sepet boş!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The button's content must be a `Grid` whose first `TextBlock` holds the payment
            // label. If any step of that shape is missing, the handler returns silently.
            var button = sender as Button;
            if (button == null) return;

            var grid = button.Content as Grid;
            if (grid == null) return;

            var text = grid.Children.OfType<TextBlock>().FirstOrDefault();
            if (text == null) return;

            var paymentMethodText = text.Text;
            _logService.LogInformation($"Buton metni: {paymentMethodText}");
            
            // Maps the label text to the enum by exact match. Any other text, including a
            // different case or extra spaces, falls back to Cash. For example, "HAVALE" becomes
            // `BankTransfer`.
            var paymentMethod = paymentMethodText switch
            {
                "HAVALE" => PaymentMethod.BankTransfer,
                "K.KARTI" => PaymentMethod.CreditCard,
                "VERESİYE" => PaymentMethod.Credit,
                "NAKİT" => PaymentMethod.Cash,
                _ => PaymentMethod.Cash
            };

            // The same label is turned into the display name used in the success message. Unknown
            // text shows "Nakit", which matches the Cash fallback above.
            paymentMethodText = paymentMethodText switch
            {
                "HAVALE" => "Havale",
                "K.KARTI" => "Kredi Kartı",
                "VERESİYE" => "Veresiye",
                "NAKİT" => "Nakit",
                _ => "Nakit"
            };

            _logService.LogInformation($"Seçilen ödeme yöntemi: {paymentMethod}");

            // `ToList` copies the cart lines into order items now. That copy is what lets the
            // stock loop below keep working after `_cartItems` is cleared. `TotalAmount` sums
            // `TotalPrice`, while the screen total uses `TotalPriceWithTax`.
            var order = new Order
            {
                Date = DateTime.Now,
                Items = _cartItems.Select(item => new OrderItem
                {
                    ProductId = item.Product.Id,
                    Product = item.Product,
                    Quantity = item.Quantity,
                    UnitPrice = item.UnitPrice
                }).ToList(),
                PaymentMethod = paymentMethod,
                TotalAmount = _cartItems.Sum(item => item.TotalPrice),
                TotalTax = _cartItems.Sum(item => item.TotalTax)
            };

            try
            {
                // The order is saved first and stock is reduced after it, one product at a time.
                // The cart is cleared as soon as the order is saved, so a failed stock update
                // (earlier decrements stay applied) cannot lead to the same sale being saved again.
                await _orderService.CreateOrderAsync(order);
                _cartItems.Clear();
                UpdateTotalAmount();
                
                // Loops over `order.Items` because the cart is already empty at this point.
                foreach (var item in order.Items)
                {
                    // Each product's stock changes by the negative of the sold quantity. For
                    // example, 3 units sold gives a change of -3.
                    await _productService.UpdateStockAsync(item.ProductId, -item.Quantity);
                }

                // Shown only after every stock update has succeeded. A failure anywhere above
                // skips it and goes to the catch.
                MessageBox.Show($"{paymentMethodText} ile satış başarıyla tamamlandı!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The same message appears whether the order save or a stock update failed. Only
                // the log holds the exception text.
                _logService.LogError($"Satış tamamlanırken hata: {ex.Message}");
                MessageBox.Show("Satış tamamlanırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Recomputes all three displayed totals from the whole cart, not incrementally, so calling
        /// it after any change always gives consistent figures.
        /// </summary>
        private void UpdateTotalAmount()
        {
            var totalTL = _cartItems.Sum(item => item.TotalPriceWithTax);
            // For example, 1,250.00 TL at a rate of 25 shows 50.00 USD.
            var totalUSD = totalTL / _exchangeRate;
            var totalTax = _cartItems.Sum(item => item.TotalTax);

            TotalTLTextBlock.Text = $"{totalTL:N2}";
            TotalUSDTextBlock.Text = $"{totalUSD:N2}";
            TotalTaxTextBlock.Text = $"{totalTax:N2}";
        }

        /// <summary>
        /// Barcode entry happens on Enter. Blank or whitespace-only input is ignored before any
        /// lookup.
        /// </summary>
        private async void BarcodeSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                string barcode = BarcodeSearchBox.Text?.Trim();
                if (string.IsNullOrEmpty(barcode))
                    return;

                try
                {
                    var product = await _productService.GetProductByBarcodeAsync(barcode);
                    if (product != null)
                    {
                        // Lines are matched by product `Id`, so scanning the same product again
                        // increases the existing line instead of adding a second one.
                        var existingItem = _cartItems.FirstOrDefault(item => item.Product.Id == product.Id);
                        // Each scan starts again from the product's current sale price and ignores
                        // the price already stored on the line.
                        decimal unitPrice = product.SalePriceTL;

                        if (_settingsService != null)
                        {
                            // Rounding settings are read again on every scan, so a settings change
                            // affects the next item added.
                            var (isRoundingEnabled, roundingType) = await _settingsService.GetRoundingSettingsAsync();
                            
                            if (isRoundingEnabled)
                            {
                                unitPrice = RoundPrice(unitPrice, roundingType);
                            }

                            // Adding to the cart happens only inside this `_settingsService` null
                            // check.
                            if (existingItem != null)
                            {
                                existingItem.Quantity++;
                                // The existing line's unit price is overwritten with the freshly
                                // computed price, so the whole line is repriced at the current
                                // rounded price.
                                existingItem.UnitPrice = unitPrice;
                                existingItem.SetRoundingSettings(isRoundingEnabled, roundingType);
                            }
                            else
                            {
                                var cartItem = new CartItem
                                {
                                    Product = product,
                                    Quantity = 1,
                                    UnitPrice = unitPrice
                                };
                                cartItem.SetRoundingSettings(isRoundingEnabled, roundingType);
                                _cartItems.Add(cartItem);
                            }
                        }
                        
                        UpdateTotalAmount();
                        // The box is cleared only when a product was found. After "not found" or
                        // an error, the text stays for correction.
                        BarcodeSearchBox.Clear();
                    }
                    else
                    {
                        MessageBox.Show("Ürün bulunamadı!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    _logService.LogError($"Barkod arama hatası: {ex.Message}");
                    MessageBox.Show("Ürün aranırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Wires the quick-sale buttons declared in XAML by looking up the names `QuickSaleButton1`
        /// to `QuickSaleButton20`. Names that do not exist are skipped, and each button gets its
        /// number as its position.
        /// </summary>
        private void InitializeQuickSaleButtons()
        {
            for (int i = 1; i <= 20; i++)
            {
                var button = FindName($"QuickSaleButton{i}") as QuickSaleButton;
                if (button != null)
                {
                    button.SetServices(_quickSaleButtonService, _productService, _settingsService, _logService, i);
                    button.ProductSelected += QuickSaleButton_ProductSelected;
                }
            }
        }

        /// <summary>
        /// Raised by a quick-sale button with its product. It follows the same merge-or-add and
        /// rounding steps as the barcode path.
        /// </summary>
        private void QuickSaleButton_ProductSelected(object sender, Product product)
        {
            var existingItem = _cartItems.FirstOrDefault(item => item.Product.Id == product.Id);
            decimal unitPrice = product.SalePriceTL;

            if (_settingsService != null)
            {
                // This handler is synchronous, so the settings task is waited on here with
                // `.Result`.
                var (isRoundingEnabled, roundingType) = _settingsService.GetRoundingSettingsAsync().Result;
                
                if (isRoundingEnabled)
                {
                    unitPrice = RoundPrice(unitPrice, roundingType);
                }

                if (existingItem != null)
                {
                    existingItem.Quantity++;
                    existingItem.UnitPrice = unitPrice;
                    existingItem.SetRoundingSettings(isRoundingEnabled, roundingType);
                }
                else
                {
                    var cartItem = new CartItem
                    {
                        Product = product,
                        Quantity = 1,
                        UnitPrice = unitPrice
                    };
                    cartItem.SetRoundingSettings(isRoundingEnabled, roundingType);
                    _cartItems.Add(cartItem);
                }
            }
            
            UpdateTotalAmount();
            _logService.LogInformation($"Ürün sepete eklendi: {product.Name} (ID: {product.Id})");
        }

        /// <summary>
        /// Rounds a price to the nearest multiple of `roundingType`, with exact halves going up.
        /// For example, with a step of 5, 123.40 becomes 125.00, 122.00 becomes 120.00 and 122.50
        /// becomes 125.00.
        /// </summary>
        private decimal RoundPrice(decimal price, int roundingType)
        {
            // `%` on decimals keeps the fraction. For example, 123.40 % 5 gives 3.40, and a zero
            // remainder returns the price unchanged without logging.
            decimal remainder = price % roundingType;
            if (remainder == 0)
                return price;

            decimal roundedPrice;
            // `2m` forces decimal division, so an odd step keeps its half. With a step of 5 the
            // threshold is 2.5, not 2.
            if (remainder >= roundingType / 2m)
            {
                // Rounds up by the missing amount. For example, 123.40 + (5 − 3.40) = 125.00.
                roundedPrice = price + (roundingType - remainder);
            }
            else
            {
                // Rounds down by dropping the remainder. For example, 122.00 − 2 = 120.00.
                roundedPrice = price - remainder;
            }

            _logService?.LogInformation($"Fiyat yuvarlandı: {price:N2} -> {roundedPrice:N2} (Yuvarlama tipi: {roundingType})");
            return roundedPrice;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Focus goes to the barcode box once the window handle exists, so a scanner can type
            // into it straight away.
            BarcodeSearchBox.Focus();
        }

        /// <summary>
        /// Input filter for numeric text boxes. `[^0-9]+` matches any non-digit, and setting
        /// `Handled` to true drops that typed text.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // A minus sign is blocked too, so negative quantities cannot be typed, but "0" still
            // can. That is why `QuantityTextBox_LostFocus` still checks for values of 0 or less.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Applies a typed quantity when the box loses focus. Invalid input always puts back the
        /// line's current quantity.
        /// </summary>
        private void QuantityTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // The item to change is the TextBox's own row, whichever row is selected.
                var cartItem = textBox.DataContext as CartItem;
                if (cartItem != null)
                {
                    // `TryParse` fails for empty text and for values beyond `int` range, such as
                    // 99999999999. Both cases reach the silent revert below.
                    if (int.TryParse(textBox.Text, out int newQuantity))
                    {
                        // An input of "0" shows a warning and then puts back the old quantity,
                        // keeping every line at 1 or more.
                        if (newQuantity <= 0)
                        {
                            MessageBox.Show("Miktar 0'dan büyük olmalıdır!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                            textBox.Text = cartItem.Quantity.ToString();
                            return;
                        }

                        cartItem.Quantity = newQuantity;
                        UpdateTotalAmount();
                        _logService?.LogInformation($"Ürün miktarı güncellendi - {cartItem.Product.Name}: {newQuantity} adet");
                    }
                    else
                    {
                        // An unparseable entry is replaced by the current quantity without any
                        // message.
                        textBox.Text = cartItem.Quantity.ToString();
                    }
                }
            }
        }

        // Pencere boyutu ve konum ayarları
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Ekran boyutlarını al
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // Uses the primary screen even when the window opens on another monitor.
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            // Pencere boyutlarını ekran boyutlarına göre ayarla
            this.Width = screenWidth * 0.8;  // Ekranın %80'i kadar
            // For example, a 1920×1080 screen gives a 1536×864 window.
            this.Height = screenHeight * 0.8; // Ekranın %80'i kadar

            // Minimum boyut kontrolü
            if (this.Width < this.MinWidth)
                this.Width = this.MinWidth;
            // The minimum size wins over the 80% rule on small screens, so the centring below can
            // produce a negative `Left` or `Top`.
            if (this.Height < this.MinHeight)
                this.Height = this.MinHeight;

            // Pencereyi ekranın ortasına yerleştir
            this.Left = (screenWidth - this.Width) / 2;
            // For example, (1920 − 1536) / 2 = 192 and (1080 − 864) / 2 = 108.
            this.Top = (screenHeight - this.Height) / 2;
        }

        // Menü olayları
        private void MenuItemSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.SettingsWindow>();
            settingsWindow.Owner = this;
            settingsWindow.ShowDialog();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes this window. Whether the application then ends depends on its shutdown mode.
            Close();
        }

        private void MenuItemStock_Click(object sender, RoutedEventArgs e)
        {
            var stockWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.StockWindow>();
            stockWindow.Owner = this;
            stockWindow.ShowDialog();
        }

        private void MenuItemProducts_Click(object sender, RoutedEventArgs e)
        {
            var productWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.ProductEditWindow>();
            productWindow.Owner = this;
            productWindow.ShowDialog();
        }

        private void MenuItemReports_Click(object sender, RoutedEventArgs e)
        {
            var reportsWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.ReportsWindow>();
            reportsWindow.Owner = this;
            reportsWindow.ShowDialog();
        }

        private void MenuItemAnalysis_Click(object sender, RoutedEventArgs e)
        {
            var analysisWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.ProductAnalysisWindow>();
            analysisWindow.Owner = this;
            analysisWindow.ShowDialog();
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = _serviceProvider.GetRequiredService<BoruSatisProgrami.Windows.AboutWindow>();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Adds a quick-sale button at runtime to `QuickSaleButtonsGrid`, grows the grid by a row
        /// when needed and keeps the "+" button last.
        /// </summary>
        private void AddQuickSaleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var grid = QuickSaleButtonsGrid;
                // The "+" button is always the last child of the grid, so Count is the number of
                // quick-sale buttons plus one: positions count from 1, so with the 13 XAML buttons
                // plus "+" the new button gets position 14.
                int nextPosition = grid.Children.Count;

                // The grid has two columns. An even count of children means every row is full, so
                // one row is added before the new button goes in.
                if (nextPosition % 2 == 0)
                {
                    // For example, with 13 XAML buttons plus "+" there are 14 children, which is
                    // even, so a row is added for button 14.
                    grid.Rows++;
                }

                var button = new QuickSaleButton();
                // The new button gets the same services and event handler as the XAML buttons, so
                // selecting it goes through `QuickSaleButton_ProductSelected` like the others.
                button.SetServices(_quickSaleButtonService, _productService, _settingsService, _logService, nextPosition);
                button.ProductSelected += QuickSaleButton_ProductSelected;

                // The "+" button is removed and added again so that it stays after the new button
                // as the last child. The Count calculation above depends on that.
                grid.Children.Remove(sender as UIElement);
                grid.Children.Add(button);
                grid.Children.Add(sender as UIElement);

                // The log shows the position twice: once as the position and once as the total.
                _logService?.LogInformation($"Yeni hızlı satış butonu eklendi. Pozisyon: {nextPosition}, Toplam: {nextPosition}, Satır Sayısı: {grid.Rows}");
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Yeni buton eklenirken hata oluştu: {ex.Message}");
                MessageBox.Show("Yeni buton eklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Lisans kontrolü için zamanlayıcı kurulumu
        /// </summary>
        private void SetupLicenseCheckTimer()
        {
            // `DispatcherTimer` raises `Tick` on the UI thread, so the check can show dialogs
            // directly.
            _licenseCheckTimer = new System.Windows.Threading.DispatcherTimer();
            // The lambda is async void and is not awaited by the timer, so a tick can arrive while
            // an earlier check is still waiting on the license service.
            _licenseCheckTimer.Tick += async (s, e) => await CheckLicenseStatusAsync();
            // Periodic re-check every 30 seconds for as long as the window is running.
            _licenseCheckTimer.Interval = TimeSpan.FromSeconds(30); // 30 saniyede bir kontrol
            _licenseCheckTimer.Start();

            // İlk açılışta da kontrol et
            Loaded += async (s, e) => await CheckLicenseStatusAsync();
        }

        /// <summary>
        /// Lisans durumunu kontrol eder
        /// </summary>
        private async Task CheckLicenseStatusAsync()
        {
            try
            {
                // Only an invalid result leads to action. A valid license returns quietly and the
                // timer keeps running.
                bool isLicenseValid = await _licenseService.IsLicenseValidAsync();
                
                if (!isLicenseValid)
                {
                    // The timer is stopped before the modal dialogs because `ShowDialog` keeps the
                    // dispatcher running. Without the stop, further ticks could open more license
                    // windows on top of this one.
                    _logService.LogWarning("Çalışma sırasında lisans geçersiz veya demo sürüm sona erdi.");
                    
                    // Timer'ı durdur
                    _licenseCheckTimer.Stop();
                    
                    // Kullanıcıyı uyar
                    MessageBox.Show(
                        "Demo sürümünüz sona erdi veya lisansınız geçersiz. Lütfen lisans anahtarı girin.",
                        "Lisans Gerekli",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                        
                    // Lisans penceresini aç
                    var licenseWindow = new BoruSatisProgrami.Windows.LicenseWindow(_licenseService, _logService, true);
                    // Any result other than `true`, including closing the window, leads to
                    // shutdown.
                    bool? result = licenseWindow.ShowDialog();
                    
                    // Lisans penceresi kapatıldıktan sonra kontrol
                    if (result != true)
                    {
                        _logService.LogInformation("Lisans aktivasyonu yapılmadı, program kapatılıyor.");
                        Application.Current.Shutdown();
                        return;
                    }
                    
                    // Lisans penceresi kapatıldıysa ama geçerli lisans yoksa çık
                    bool isStillInvalid = !await _licenseService.IsLicenseValidAsync();
                    if (isStillInvalid)
                    {
                        _logService.LogWarning("Geçersiz lisans girişi, program kapatılıyor.");
                        MessageBox.Show(
                            "Geçerli bir lisans girmediniz. Program kapatılacak.",
                            "Lisans Hatası",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        Application.Current.Shutdown();
                        return;
                    }
                    
                    // Lisans geçerliyse timer'ı tekrar başlat
                    _licenseCheckTimer.Start();
                    // The timer is restarted only on this path, so periodic checks resume once a
                    // valid license is confirmed.
                    _logService.LogInformation("Lisans başarıyla etkinleştirildi, program çalışmaya devam ediyor.");
                }
            }
            catch (Exception ex)
            {
                // An exception in the check is only logged; the window stays open and no message
                // is shown.
                _logService.LogError($"Lisans kontrolü sırasında hata: {ex.Message}");
                // Hata durumunda uygulamayı çalıştırmaya devam et
            }
        }
    }
}
