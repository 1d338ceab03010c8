namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// What a quick-sale tile at one grid position shows; positions count from 1.
    /// </summary>
    public class QuickSaleButtonConfig
    {
        public int Id { get; set; }
        public int Position { get; set; }
        public int? ProductId { get; set; }
        public string CustomName { get; set; }
        public bool ShowPrice { get; set; }
        public bool ShowStock { get; set; }
    }
}
