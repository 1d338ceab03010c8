/*
 * Builds a per-product sales report from the orders passed in and binds it to four views: a full
 * grid sorted by revenue, and three top-five lists ranked by units sold, profit and margin. All
 * figures are computed once in LoadData. The constructor calls it after InitializeComponent, so
 * the named controls already exist. With no orders, only an information message is shown and no
 * list gets a source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using System.Windows.Media.Effects;
using Microsoft.EntityFrameworkCore;

namespace BoruSatisProgrami.Windows
{
    public partial class ProductAnalysisWindow : Window
    {
        public ProductAnalysisWindow(List<Order> orders)
        {
            InitializeComponent();
            LoadData(orders);
        }

        private void LoadData(List<Order> orders)
        {
            if (!orders.Any())
            {
                MessageBox.Show("Seçilen tarih aralığında sipariş bulunmamaktadır.",
                              "Bilgi",
                              MessageBoxButton.OK,
                              MessageBoxImage.Information);
                return;
            }

            // Order lines are grouped by their Product. Profit per line is TotalPrice minus the
            // product's current PurchasePriceTL times quantity. Margin is total profit over total
            // sales as a percentage, so 50 profit on 200 sales gives 25. Zero total sales yields a
            // 0 margin, which avoids a division by zero.
            var productPerformance = orders
                .SelectMany(o => o.Items)
                .GroupBy(i => i.Product)
                .Select(g => new
                {
                    g.Key.Barcode,
                    g.Key.Name,
                    g.Key.Brand,
                    SoldQuantity = g.Sum(i => i.Quantity),
                    TotalSales = g.Sum(i => i.TotalPrice),
                    TotalProfit = g.Sum(i => i.TotalPrice - (i.Product.PurchasePriceTL * i.Quantity)),
                    ProfitMargin = g.Sum(i => i.TotalPrice) == 0 ? 0m :
                                 g.Sum(i => i.TotalPrice - (i.Product.PurchasePriceTL * i.Quantity)) /
                                 g.Sum(i => i.TotalPrice) * 100
                })
                .OrderByDescending(x => x.TotalSales)
                .ToList();

            ProductPerformanceGrid.ItemsSource = productPerformance;

            // En çok satan ürünler
            var topSelling = productPerformance
                .OrderByDescending(p => p.SoldQuantity)
                .Take(5)
                .Select(p => new { p.Name, p.SoldQuantity })
                .ToList();
            // Each ranking re-sorts the already computed list into a new list, so the grid keeps
            // its revenue order. Take(5) returns fewer rows when there are fewer than five
            // products.
            TopSellingProductsList.ItemsSource = topSelling;

            // En çok kazandıran ürünler
            var topProfitable = productPerformance
                .OrderByDescending(p => p.TotalProfit)
                .Take(5)
                .Select(p => new { p.Name, p.TotalProfit })
                .ToList();
            TopProfitableProductsList.ItemsSource = topProfitable;

            // En yüksek kar marjına sahip ürünler
            var topMargin = productPerformance
                .OrderByDescending(p => p.ProfitMargin)
                .Take(5)
                .Select(p => new { p.Name, p.ProfitMargin })
                .ToList();
            TopMarginProductsList.ItemsSource = topMargin;
        }
    }
} 
