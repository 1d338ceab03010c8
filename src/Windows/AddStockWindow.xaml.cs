/*
 * Lets the user add a positive whole-number quantity to one product's stock and save it. The
 * window shows the product's name and current stock and blocks non-digit typing. On save it adds
 * the amount to the caller's Product object and hands that object to the product service's update
 * method. A successful update sets DialogResult to true and closes; a failed one subtracts the
 * amount again, shows the error and leaves the window open.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class AddStockWindow : MetroWindow
    {
        private readonly Product _product;
        private readonly IProductService _productService;
        /// <summary>
        /// Matches any run of characters other than 0-9; it is static, so one instance serves every
        /// window.
        /// </summary>
        private static readonly Regex _numericRegex = new Regex("[^0-9]+");

        public AddStockWindow(Product product, IProductService productService)
        {
            InitializeComponent();
            _product = product;
            _productService = productService;
            InitializeProductInfo();
        }

        private void InitializeProductInfo()
        {
            ProductNameText.Text = _product.Name;
            UpdateCurrentStockText();
        }

        private void UpdateCurrentStockText()
        {
            CurrentStockText.Text = $"Mevcut Stok: {_product.CurrentStock}";
        }

        private void AmountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text before it reaches the box, so a
            // keystroke such as "-" or "," never appears.
            e.Handled = _numericRegex.IsMatch(e.Text);
        }

        private void AmountTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(AmountTextBox.Text))
            {
                MessageBox.Show("Lütfen eklenecek miktarı giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // TryParse also fails for digit strings beyond int range, such as "99999999999", so
            // those get the same warning as zero.
            if (!int.TryParse(AmountTextBox.Text, out int amount) || amount <= 0)
            {
                MessageBox.Show("Lütfen geçerli bir miktar giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The caller's Product instance is changed in place before saving, so the caller
                // sees the new stock through its own reference; a failed save takes it back.
                _product.CurrentStock += amount;
                await _productService.UpdateProductAsync(_product);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                _product.CurrentStock -= amount;
                MessageBox.Show($"Stok güncellenirken bir hata oluştu: {ex.Message}", "Hata", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller that no stock was added, so it has nothing to refresh.
            DialogResult = false;
            Close();
        }
    }
} 
