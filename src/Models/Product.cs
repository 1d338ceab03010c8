/*
 * A product row as the database stores it; each price is kept in both TL and USD, and
 * ProductEditWindow can fill one of each pair from the other at the current rate.
 */
using System;

namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// A stock item. SalePriceTL includes KDV; KdvRate is a percentage such as 20.
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public decimal PurchasePriceTL { get; set; }
        public decimal PurchasePriceUSD { get; set; }
        public decimal SalePriceTL { get; set; }
        public decimal SalePriceUSD { get; set; }
        public decimal KdvRate { get; set; }
        public int CurrentStock { get; set; }
        public int MinimumStockLevel { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Marks a product as deleted while its row stays, so LicenseService still counts it.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
