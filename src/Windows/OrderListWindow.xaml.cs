/*
 * Lists the products the product service reports as low on stock and lets the user top one up. The
 * list is one observable collection bound to the grid, so clearing and refilling it updates the
 * view. Double-clicking a row opens a stock entry dialog; on confirmation the quantity goes to the
 * service and the list reloads. The context menu only removes a row from the shown collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class OrderListWindow : MahApps.Metro.Controls.MetroWindow
    {
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        /// <summary>
        /// Created once in the constructor and never replaced, because the grid's ItemsSource holds
        /// this instance.
        /// </summary>
        private ObservableCollection<Product> _lowStockProducts;

        public OrderListWindow(IProductService productService, ILogService logService)
        {
            InitializeComponent();
            _productService = productService;
            _logService = logService;
            _lowStockProducts = new ObservableCollection<Product>();
            OrdersDataGrid.ItemsSource = _lowStockProducts;
            // The load is async void, so the constructor returns before the data arrives, and any
            // error is handled inside the method.
            LoadLowStockProducts();
        }

        private async void LoadLowStockProducts()
        {
            try
            {
                var lowStockProducts = await _productService.GetLowStockProductsAsync();
                // The collection is cleared in place rather than replaced, so the grid stays bound
                // to the same instance.
                _lowStockProducts.Clear();

                foreach (var product in lowStockProducts)
                {
                    _lowStockProducts.Add(product);
                }

                _logService.LogInformation($"Düşük stoklu ürünler yüklendi. Toplam: {_lowStockProducts.Count}");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Düşük stoklu ürünler yüklenirken hata: {ex.Message}");
                MessageBox.Show("Düşük stoklu ürünler yüklenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void OrdersDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (OrdersDataGrid.SelectedItem is Product product)
                {
                    var stockWindow = new StockEntryWindow(product);
                    stockWindow.Owner = this;

                    // Only a confirmed dialog writes to the service; cancelling changes nothing.
                    if (stockWindow.ShowDialog() == true)
                    {
                        try
                        {
                            // The dialog's quantity goes to the service by product ID; how it
                            // combines with the current stock is decided there.
                            await _productService.UpdateStockAsync(product.Id, stockWindow.Quantity);
                            // The reload is not awaited and reports its own errors, so the log
                            // line below can be written before the list is refreshed.
                            LoadLowStockProducts(); // Listeyi yenile
                            _logService?.LogInformation($"Stok güncellendi: {product.Name}, Yeni stok: {product.CurrentStock}");
                        }
                        catch (Exception ex)
                        {
                            _logService?.LogError($"Stok güncellenirken hata: {ex.Message}");
                            MessageBox.Show("Stok güncellenirken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Stok giriş penceresi açılırken hata: {ex.Message}\nStack Trace: {ex.StackTrace}");
                MessageBox.Show("Stok giriş penceresi açılırken bir hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OrdersDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (OrdersDataGrid.SelectedItem is Product product)
            {
                var contextMenu = new ContextMenu();

                var deleteMenuItem = new MenuItem
                {
                    Header = "SİL"
                };
                deleteMenuItem.Click += async (s, args) =>
                {
                    // Removes the row from the displayed collection only. Nothing is sent to the
                    // product service, so the next reload brings the product back if it is still
                    // low.
                    _lowStockProducts.Remove(product);
                    _logService.LogInformation($"Ürün sipariş listesinden silindi: {product.Name}");
                };

                contextMenu.Items.Add(deleteMenuItem);

                // A fresh menu is built each time the menu opens, capturing the product selected
                // at that moment.
                OrdersDataGrid.ContextMenu = contextMenu;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
