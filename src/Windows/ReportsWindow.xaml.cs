/*
 * Builds a sales report for a date range by loading orders with their items and products through
 * the EF Core context and turning them into totals, per-payment-method totals and one grid row per
 * item. The range is kept in _startDate and _endDate. It is set either from a preset period chosen
 * in cbPeriod or from the two date pickers through the show button, and both paths end by calling
 * LoadData. The constructor zeroes every label before InitializeDates picks the first period.
 * Failures are logged through ILogService and shown to the user in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Windows.Threading;

namespace BoruSatisProgrami.Windows
{
    public partial class ReportsWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// The context is reused for every load; each LoadData call queries it again with the
        /// current range.
        /// </summary>
        private readonly AppDbContext _context;
        private readonly ILogService _logService;
        /// <summary>
        /// Inclusive start of the range that LoadData filters on; _endDate is the inclusive end,
        /// normally one second before a midnight, so a single day runs from 00:00:00 to 23:59:59.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;

        /// <summary>
        /// Fails fast: any error, including a null argument or a missing control, is logged, shown
        /// in a message box and then rethrown, so the caller never gets a half-built window.
        /// </summary>
        public ReportsWindow(AppDbContext context, ILogService logService)
        {
            try
            {
                InitializeComponent();
                // These checks come after InitializeComponent, so a null argument still leaves the
                // controls created but the window unusable.
                if (context == null)
                {
                    throw new ArgumentNullException(nameof(context), "AppDbContext null olamaz.");
                }
                if (logService == null)
                {
                    throw new ArgumentNullException(nameof(logService), "LogService null olamaz.");
                }
                _context = context;
                _logService = logService;

                // Only these four controls are checked, because InitializeDates and LoadData
                // depend on them first.
                if (dpStartDate == null || dpEndDate == null || cbPeriod == null || LoadingIndicator == null)
                {
                    _logService.LogError("XAML kontrolleri başlatılamadı.");
                    throw new InvalidOperationException("XAML kontrolleri başlatılamadı.");
                }

                // Placeholder values keep the labels readable even when no load ever runs, for
                // example when cbPeriod has no items.
                TotalQuantityText.Text = "0";
                TotalTaxText.Text = "0.00 TL";
                TotalTLText.Text = "0.00 TL";
                TotalUSDText.Text = "0.00 USD";
                TotalProfitText.Text = "0.00 TL";
                CashTotalTLText.Text = "0.00 TL";
                CashTotalUSDText.Text = "0.00 USD";
                CreditCardTotalTLText.Text = "0.00 TL";
                CreditCardTotalUSDText.Text = "0.00 USD";
                BankTransferTotalTLText.Text = "0.00 TL";
                BankTransferTotalUSDText.Text = "0.00 USD";
                CreditSaleTotalTLText.Text = "0.00 TL";
                CreditSaleTotalUSDText.Text = "0.00 USD";
                SalesDataGrid.ItemsSource = null;
                // Last, after the zeros: its period selection loads today's report, which runs to
                // its end before InitializeDates returns.
                InitializeDates();
                _logService.LogInformation("ReportsWindow başarıyla başlatıldı.");
            }
            catch (Exception ex)
            {
                string errorMessage = $"ReportsWindow başlatılırken hata: {ex.Message}\nStack Trace: {ex.StackTrace}";
                // Null-conditional because the catch can be reached before _logService is
                // assigned, such as when context is null.
                _logService?.LogError(errorMessage);
                System.Windows.MessageBox.Show(
                    $"Raporlar penceresi başlatılırken bir hata oluştu!\n\nHata detayı: {ex.Message}",
                    "Hata",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Sets today's range and picks the first period entry; an exception here is logged and
        /// then logged again by the constructor's catch.
        /// </summary>
        private void InitializeDates()
        {
            try
            {
                _startDate = DateTime.Today;
                _endDate = DateTime.Today.AddDays(1).AddSeconds(-1); // Günlük periyot için geçerli

                if (dpStartDate == null || dpEndDate == null || cbPeriod == null)
                {
                    _logService?.LogError("Tarih kontrolleri başlatılamadı.");
                    throw new InvalidOperationException("Tarih kontrolleri başlatılamadı.");
                }

                dpStartDate.SelectedDate = _startDate;
                dpEndDate.SelectedDate = _endDate;
                // With no items in the box nothing gets selected, so no period handler runs and
                // the labels stay at zero.
                if (cbPeriod.Items.Count > 0)
                {
                    cbPeriod.SelectedIndex = 0; // "Günlük" seçiliyor
                    _logService?.LogInformation("ComboBox başlangıç seçimi yapıldı: Günlük");
                }
                else
                {
                    _logService?.LogWarning("ComboBox öğeleri bulunamadı.");
                }

                _logService?.LogInformation("Tarihler başarıyla başlatıldı.");
            }
            catch (Exception ex)
            {
                _logService?.LogError($"InitializeDates sırasında hata: {ex.Message}");
                throw;
            }
        }

        private void PeriodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The period is matched by the ComboBoxItem's Content text, so the XAML labels
                // must equal the case strings below exactly.
                if (cbPeriod?.SelectedItem == null || !(cbPeriod.SelectedItem is ComboBoxItem item))
                {
                    _logService?.LogInformation("ComboBox seçimi boş veya geçersiz.");
                    return;
                }

                string selectedPeriod = item.Content?.ToString();
                if (string.IsNullOrEmpty(selectedPeriod))
                {
                    _logService?.LogInformation("Seçilen öğenin içeriği boş.");
                    return;
                }

                _logService?.LogInformation($"Seçilen periyot: {selectedPeriod}");

                switch (selectedPeriod)
                {
                    case "Günlük":
                        _startDate = DateTime.Today;
                        _endDate = DateTime.Today.AddDays(1).AddSeconds(-1);
                        break;
                    case "Haftalık":
                        // DayOfWeek counts Sunday as 0, so the week begins on Sunday; on a
                        // Wednesday (3) the start moves back three days and the end is the
                        // following Saturday at 23:59:59.
                        _startDate = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
                        _endDate = _startDate.AddDays(7).AddSeconds(-1);
                        break;
                    case "Aylık":
                        // The start is the first day of the current month; AddMonths(1) minus one
                        // second gives the last second of that month, whatever its length.
                        _startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                        _endDate = _startDate.AddMonths(1).AddSeconds(-1);
                        break;
                    case "Yıllık":
                        _startDate = new DateTime(DateTime.Today.Year, 1, 1);
                        _endDate = _startDate.AddYears(1).AddSeconds(-1);
                        break;
                    // The custom range leaves the fields and the grid unchanged; the user sets the
                    // pickers and uses the show button instead.
                    case "Özel Tarih Aralığı":
                        return; // Özel aralıkta kendi tarihlerini seçecek
                    // Unknown text keeps the previous range and does not reload.
                    default:
                        _logService?.LogWarning($"Bilinmeyen periyot seçimi: {selectedPeriod}");
                        return;
                }

                if (dpStartDate != null && dpEndDate != null)
                {
                    // The pickers are updated first so they show the range that LoadData is about
                    // to use.
                    dpStartDate.SelectedDate = _startDate;
                    dpEndDate.SelectedDate = _endDate;
                    // LoadData is async void, so this call returns at its first await; its errors
                    // are caught inside LoadData and never reach this handler's catch.
                    LoadData();

                }
                else
                {
                    _logService?.LogError("Tarih seçici kontrolleri null.");
                    System.Windows.MessageBox.Show("Tarih seçici kontrolleri başlatılamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Periyot seçimi sırasında hata: {ex.Message}");
                System.Windows.MessageBox.Show(
                    $"Tarih aralığı seçilirken bir hata oluştu!\n\nHata detayı: {ex.Message}",
                    "Hata", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the range fields when the query is built, so the range in effect when LoadData is
        /// called is the one used.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                LoadingIndicator.IsActive = true; // Enable loading
                // Both ends of the range are inclusive; the Include chain loads the items and
                // products that the sums and rows below read.
                var sales = await _context.Orders
                    .Include(o => o.Items)
                        .ThenInclude(i => i.Product)
                    .Where(o => o.Date >= _startDate && o.Date <= _endDate)
                    .ToListAsync();

                // When no order falls in the range, the message is shown and the code below still
                // runs, so the labels show zeros and the grid is empty.
                if (!sales.Any())
                {
                    System.Windows.MessageBox.Show("Seçilen tarih aralığında satış kaydı bulunamadı.", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // The sums run over the loaded list; on an empty list every Sum returns 0.
                int totalQuantity = sales.Sum(o => o.Items.Sum(i => i.Quantity));
                decimal totalTax = sales.Sum(o => o.TotalTax);
                decimal totalTL = sales.Sum(o => o.TotalAmount);
                // USD and profit come from the product's current SalePriceUSD and PurchasePriceTL,
                // not from values stored on the order, so changing a product's prices changes past
                // reports. Example: TotalPrice 150 with purchase price 40 and quantity 3 gives a
                // profit of 150 − 120 = 30.
                decimal totalUSD = sales.Sum(o => o.Items.Sum(i => i.Product.SalePriceUSD * i.Quantity));
                decimal totalProfit = sales.Sum(o => o.Items.Sum(i => i.TotalPrice - (i.Product.PurchasePriceTL * i.Quantity)));

                TotalQuantityText.Text = $"{totalQuantity:N0}";
                TotalTaxText.Text = $"{totalTax:N2} TL";
                TotalTLText.Text = $"{totalTL:N2} TL";
                TotalUSDText.Text = $"{totalUSD:N2} USD";
                TotalProfitText.Text = $"{totalProfit:N2} TL";

                // Grouping yields keys only for payment methods that occur in the range, which is
                // why lookups go through GetPaymentMethodTotal.
                var totalsByPaymentMethodTL = sales.GroupBy(o => o.PaymentMethod)
                    .ToDictionary(g => g.Key, g => g.Sum(o => o.TotalAmount));
                var totalsByPaymentMethodUSD = sales.GroupBy(o => o.PaymentMethod)
                    .ToDictionary(g => g.Key, g => g.Sum(o => o.Items.Sum(i => i.Product.SalePriceUSD * i.Quantity)));

                CashTotalTLText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodTL, PaymentMethod.Cash):N2} TL";
                CashTotalUSDText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodUSD, PaymentMethod.Cash):N2} USD";
                CreditCardTotalTLText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodTL, PaymentMethod.CreditCard):N2} TL";
                CreditCardTotalUSDText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodUSD, PaymentMethod.CreditCard):N2} USD";
                BankTransferTotalTLText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodTL, PaymentMethod.BankTransfer):N2} TL";
                BankTransferTotalUSDText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodUSD, PaymentMethod.BankTransfer):N2} USD";
                CreditSaleTotalTLText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodTL, PaymentMethod.Credit):N2} TL";
                CreditSaleTotalUSDText.Text = $"{GetPaymentMethodTotal(totalsByPaymentMethodUSD, PaymentMethod.Credit):N2} USD";

                // Flattens orders into one row per item, newest order first; items of the same
                // order share its Date and PaymentMethod.
                var orderedSales = sales
                    .SelectMany(o => o.Items.Select(i => new
                    {
                        o.Date,
                        ProductName = i.Product.Name,
                        ProductBrand = i.Product.Brand,
                        Quantity = i.Quantity,
                        UnitPrice = i.UnitPrice,
                        UnitPriceUSD = i.Product.SalePriceUSD,
                        Tax = i.Tax,
                        TotalPrice = i.TotalPrice,
                        Profit = i.TotalPrice - (i.Product.PurchasePriceTL * i.Quantity),
                        PaymentMethod = o.PaymentMethod
                    }))
                    .OrderByDescending(s => s.Date)
                    .ToList();

                SalesDataGrid.ItemsSource = orderedSales;
                _logService.LogInformation($"Raporlar başarıyla yüklendi. Toplam kayıt: {sales.Count}");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Raporlar yüklenirken hata: {ex.Message}");
                System.Windows.MessageBox.Show(
                    $"Raporlar yüklenirken bir hata oluştu!\n\nHata detayı: {ex.Message}",
                    "Hata",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                // The finally block also runs after an error, so the ring is always switched off.
                LoadingIndicator.IsActive = false; // Disable loading
            }
        }

        /// <summary>
        /// Returns 0 for a method with no orders in the range; for example, with only cash sales,
        /// the credit card lookup gives 0 and its label reads 0.00.
        /// </summary>
        private decimal GetPaymentMethodTotal(Dictionary<PaymentMethod, decimal> totals, PaymentMethod method)
        {
            if (!totals.ContainsKey(method)) return 0;
            return totals[method];
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            // Both pickers must hold a date; otherwise a warning is shown and the current report
            // stays as it is.
            if (!dpStartDate.SelectedDate.HasValue || !dpEndDate.SelectedDate.HasValue)
            {
                System.Windows.MessageBox.Show("Lütfen başlangıç ve bitiş tarihlerini seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _startDate = dpStartDate.SelectedDate.Value;
            // The end date is widened to the last second of its day, so choosing the same day in
            // both pickers covers that whole day; a start later than the end matches no orders.
            _endDate = dpEndDate.SelectedDate.Value.AddDays(1).AddSeconds(-1);
            LoadData();
        }
    }
}
