/*
 * Summarises a list of orders. It builds one row per calendar day with sales, profit, order count
 * and average order value, newest day first, plus totals and averages over the whole range. Sales
 * and profit are summed from item totals, not from the order's own total. An empty list shows a
 * message and leaves every field unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Windows
{
    public partial class OverviewWindow : Window
    {
        public OverviewWindow(List<Order> orders)
        {
            InitializeComponent();
            LoadData(orders);
        }

        private void LoadData(List<Order> orders)
        {
            if (!orders.Any())
            {
                MessageBox.Show("Seçilen tarih aralığında sipariş bulunmamaktadır.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Günlük satışları hesapla
            var dailySales = orders
                .GroupBy(o => o.Date.Date)
                .Select(g => new
                {
                    Date = g.Key,
                    TotalSales = g.Sum(o => o.Items.Sum(i => i.TotalPrice)),
                    TotalProfit = g.Sum(o => o.Items.Sum(i => i.TotalPrice - (i.Product.PurchasePriceTL * i.Quantity))),
                    OrderCount = g.Count(),
                    AverageOrderAmount = g.Sum(o => o.Items.Sum(i => i.TotalPrice)) / g.Count()
                })
                .OrderByDescending(x => x.Date)
                .ToList();

            // Each daily row groups orders by calendar date and divides that day's sales by its
            // order count, which is at least one in any group.
            DailySalesGrid.ItemsSource = dailySales;

            // Aylık özet bilgileri
            var totalSales = orders.Sum(o => o.Items.Sum(i => i.TotalPrice));
            // Profit per item is its total price minus the purchase price in TL times the
            // quantity, summed over all orders.
            var totalProfit = orders.Sum(o => o.Items.Sum(i => i.TotalPrice - (i.Product.PurchasePriceTL * i.Quantity)));
            var totalOrders = orders.Count;

            MonthlyTotalSalesText.Text = $"{totalSales:N2} TL";
            MonthlyTotalProfitText.Text = $"{totalProfit:N2} TL";
            MonthlyTotalOrdersText.Text = totalOrders.ToString();

            // Günlük ortalama ve diğer istatistikler
            var days = (orders.Max(o => o.Date).Date - orders.Min(o => o.Date).Date).Days + 1;
            // Days run from the first to the last order date inclusive and count days with no
            // orders. For example, orders on the 3rd and 5th give 3 days, so 900 TL averages 300
            // TL.
            var dailyAverage = totalSales / days;
            // The order count is at least one here, because an empty list returned earlier.
            var averageOrderAmount = totalSales / totalOrders;
            // The margin is profit as a percentage of sales: 250 of 1000 TL gives 25. Orders that
            // sold nothing give 0.
            var profitMargin = totalSales == 0 ? 0 : (totalProfit / totalSales) * 100;

            DailyAverageSalesText.Text = $"{dailyAverage:N2} TL";
            AverageOrderAmountText.Text = $"{averageOrderAmount:N2} TL";
            ProfitMarginText.Text = $"%{profitMargin:N2}";
        }
    }
}
