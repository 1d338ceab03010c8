/*
 * Fills the order's date, amount and tax texts and its item grid once, from the constructor. The
 * close button is the only other action.
 */
using System.Windows;
using System.Windows.Controls;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;

namespace BoruSatisProgrami.Windows
{
    public partial class OrderDetailWindow : MahApps.Metro.Controls.MetroWindow
    {
        private readonly Order _order;

        public OrderDetailWindow(Order order)
        {
            InitializeComponent();
            _order = order;
            LoadOrderDetails();
        }

        private void LoadOrderDetails()
        {
            // The date shows as day.month.year with 24-hour time, and amounts show with two
            // decimals and a TL suffix.
            OrderDateText.Text = _order.Date.ToString("dd.MM.yyyy HH:mm");
            TotalAmountText.Text = $"{_order.TotalAmount:N2} TL";
            TotalTaxText.Text = $"{_order.TotalTax:N2} TL";
            OrderItemsDataGrid.ItemsSource = _order.Items;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
