namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// Named by IStockService, which nothing implements or calls.
    /// </summary>
    public class StockEntry
    {
    }
}
