using System;
using System.ComponentModel;

namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// A line of MainWindow's cart. UnitPrice includes KDV, so TotalPrice is what the customer
    /// pays for the line and TotalTax the KDV contained in it; TotalPriceWithTax is the same amount
    /// as TotalPrice, so the screen total, the saved order and the reports agree.
    /// </summary>
    public class CartItem : INotifyPropertyChanged
    {
        private int _quantity;
        private decimal _unitPrice;

        public event PropertyChangedEventHandler PropertyChanged;

        public Product Product { get; set; }

        public int Quantity
        {
            get => _quantity;
            set { _quantity = value; OnAmountsChanged(nameof(Quantity)); }
        }

        public decimal UnitPrice
        {
            get => _unitPrice;
            set { _unitPrice = value; OnAmountsChanged(nameof(UnitPrice)); }
        }

        public decimal TotalPrice => UnitPrice * Quantity;

        public decimal TotalTax => ContainedTax(TotalPrice, Product?.KdvRate ?? 0);

        public decimal TotalPriceWithTax => TotalPrice;

        /// <summary>
        /// With rounding on, the unit price is put on the nearest multiple of roundingType (halves
        /// up), so every line total stays on that step.
        /// </summary>
        public void SetRoundingSettings(bool useRounding, int roundingType)
        {
            if (useRounding)
            {
                UnitPrice = RoundToStep(UnitPrice, roundingType);
            }
        }

        /// <summary>
        /// The nearest multiple of step, halves up: 47.30 to 5 gives 45, 47.50 gives 50.
        /// </summary>
        public static decimal RoundToStep(decimal price, int step)
        {
            if (step <= 0)
                return price;

            decimal remainder = price % step;
            if (remainder == 0)
                return price;

            return remainder >= step / 2m ? price + (step - remainder) : price - remainder;
        }

        /// <summary>
        /// The KDV contained in a KDV-inclusive amount, to the kuruş: 120 at 20% holds 20.
        /// </summary>
        public static decimal ContainedTax(decimal amountWithTax, decimal kdvRate)
        {
            return Math.Round(amountWithTax - amountWithTax / (1 + kdvRate / 100m), 2);
        }

        private void OnAmountsChanged(string propertyName)
        {
            foreach (var name in new[] { propertyName, nameof(TotalPrice), nameof(TotalTax), nameof(TotalPriceWithTax) })
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
