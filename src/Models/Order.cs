using System;
using System.Collections.Generic;

namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// A completed sale. TotalAmount is what the customer paid (KDV included) and TotalTax the KDV
    /// contained in it.
    /// </summary>
    public class Order
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();
        public PaymentMethod PaymentMethod { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalTax { get; set; }
    }
}
