/*
 * Loads every order with its items and products from the database, newest first, and shows them in
 * a grid with a grand total in Turkish lira. The constructor runs the first load, and the refresh
 * button repeats it. Each load opens its own service scope, so the database context lives only for
 * that query. Failures are logged and shown in a message box.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Models;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BoruSatisProgrami.Windows
{
    public partial class SalesReportWindow : MetroWindow
    {
        /// <summary>
        /// Used to create a fresh scope, and so a fresh context, on each load, so results are not
        /// mixed with earlier tracked entities.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogService _logService;
        private readonly IExchangeRateService _exchangeRateService;

        public SalesReportWindow(
            IServiceScopeFactory serviceScopeFactory,
            IExchangeRateService exchangeRateService,
            ILogService logService)
        {
            InitializeComponent();
            _serviceScopeFactory = serviceScopeFactory;
            _exchangeRateService = exchangeRateService;
            _logService = logService;

            LoadOrders();
        }

        /// <summary>
        /// The constructor and the button call this without awaiting it, and any exception is
        /// caught inside, so the window opens before the rows arrive.
        /// </summary>
        private async void LoadOrders()
        {
            try
            {
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
                    // Items and their Products are loaded in the same query, so the Items text can
                    // be built without further loads.
                    var orders = await context.Orders
                        .Include(o => o.Items)
                        .ThenInclude(i => i.Product)
                        .OrderByDescending(o => o.Date)
                        .ToListAsync();

                    // An order with three units of A and one of B gets the Items text "A x3, B
                    // x1".
                    var reportData = orders.Select(o => new
                    {
                        o.Date,
                        o.TotalAmount,
                        o.TotalTax,
                        o.PaymentMethod,
                        Items = string.Join(", ", o.Items.Select(i => $"{i.Product.Name} x{i.Quantity}"))
                    }).ToList();

                    OrdersDataGrid.ItemsSource = reportData;
                    
                    // With no orders, the sum is zero and the label shows a zero total.
                    var totalSales = reportData.Sum(o => o.TotalAmount);
                    TotalSalesTextBlock.Text = $"{totalSales:N2} TL";
                    
                    _logService?.LogInformation($"Satış raporu yüklendi. Toplam kayıt: {orders.Count}");
                }
            }
            catch (Exception ex)
            {
                // On failure, the grid and total keep whatever the last successful load set.
                _logService?.LogError($"Satış raporu yüklenirken hata: {ex.Message}");
                MessageBox.Show($"Satış raporu yüklenirken bir hata oluştu!\n\nHata detayı: {ex.Message}", 
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            LoadOrders();
        }
    }
} 
