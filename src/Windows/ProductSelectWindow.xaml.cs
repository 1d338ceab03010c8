/*
 * Shows every product from the product service in a grid and lets the user narrow it with a search
 * box. It works as a modal dialog that hands the chosen product back to the caller. The
 * constructor fills one ObservableCollection bound to the grid. Searching rebinds the grid to a
 * filtered copy, while that collection keeps the full list. Select and double-click both set
 * SelectedProduct and a true DialogResult; cancel sets it false and leaves SelectedProduct null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class ProductSelectWindow : MetroWindow
    {
        private readonly IProductService _productService;
        private readonly ILogService _logService;
        /// <summary>
        /// Full product list; the search handler reads from it but never changes it.
        /// </summary>
        private ObservableCollection<Product> _products;

        public Product? SelectedProduct { get; private set; }

        public ProductSelectWindow(IProductService productService, ILogService logService)
        {
            InitializeComponent();
            _productService = productService;
            _logService = logService;
            _products = new ObservableCollection<Product>();
            ProductsDataGrid.ItemsSource = _products;
            LoadProducts();
        }

        /// <summary>
        /// Started from the constructor without being awaited, so the window can appear before the
        /// rows arrive. A failure is logged and shown to the user but leaves the grid empty.
        /// </summary>
        private async void LoadProducts()
        {
            try
            {
                var products = await _productService.GetAllProductsWithoutLimitAsync();
                _products.Clear();
                foreach (var product in products)
                {
                    _products.Add(product);
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürünler yüklenirken hata: {ex.Message}");
                MessageBox.Show("Ürünler yüklenirken bir hata oluştu!", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SearchTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // An empty search text matches every product, since Contains with an empty string is
            // true, so clearing the box shows the whole list again.
            var searchText = SearchTextBox.Text?.ToLower() ?? "";
            var filteredProducts = _products.Where(p => 
                p.Name.ToLower().Contains(searchText) || 
                p.Barcode.ToLower().Contains(searchText) ||
                p.Brand?.ToLower().Contains(searchText) == true
            ).ToList();

            // The grid now shows a separate list built from _products, so the search needs no
            // changes to the full collection.
            ProductsDataGrid.ItemsSource = filteredProducts;
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProductsDataGrid.SelectedItem is Product product)
            {
                SelectedProduct = product;
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Lütfen bir ürün seçin.", "Uyarı", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ProductsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ProductsDataGrid.SelectedItem is Product product)
            {
                SelectedProduct = product;
                DialogResult = true;
                Close();
            }
        }
    }
} 
