using System.ComponentModel.DataAnnotations.Schema;

namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// One line of an order. UnitPrice includes KDV, so TotalPrice does too and Tax is the KDV
    /// contained in it, by the same rule as CartItem.
    /// </summary>
    public class OrderItem
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public Product Product { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }

        [NotMapped]
        public decimal TotalPrice => UnitPrice * Quantity;

        [NotMapped]
        public decimal Tax => Product == null ? 0 : CartItem.ContainedTax(TotalPrice, Product.KdvRate);
    }
}
