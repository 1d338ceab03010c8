/*
 * Declares recording a stock entry and returning the stored entry.
 */
using System.Threading.Tasks;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Services;

public interface IStockService
{
    Task<StockEntry> AddStockEntryAsync(StockEntry stockEntry);
}
