/*
 * A modal dialog that shows a product's name and current stock and asks for a positive whole
 * quantity. Save stores the parsed number in Quantity and closes with DialogResult true, while
 * Cancel closes with false. Callers should read Quantity only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using MahApps.Metro.Controls;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Windows
{
    public partial class StockEntryWindow : MetroWindow
    {
        private readonly Product _product;
        /// <summary>
        /// Stays 0 unless Save has passed validation.
        /// </summary>
        public int Quantity { get; private set; }

        public StockEntryWindow(Product product)
        {
            InitializeComponent();
            _product = product;
            ProductInfoTextBlock.Text = $"Ürün: {product.Name}\nMevcut Stok: {product.CurrentStock}";
            QuantityTextBox.Focus();
        }

        /// <summary>
        /// Rejects any composed text that contains a non-digit character. Text reaching the box by
        /// other routes is not checked here, which is why SaveButton_Click still parses the final
        /// value.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(QuantityTextBox.Text))
            {
                MessageBox.Show("Lütfen miktar giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Rejects 0, negative numbers and anything outside the int range; for example,
            // "99999999999" fails TryParse.
            if (!int.TryParse(QuantityTextBox.Text, out int quantity) || quantity <= 0)
            {
                MessageBox.Show("Lütfen geçerli bir miktar giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Quantity = quantity;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
} 
