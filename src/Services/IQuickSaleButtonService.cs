/*
 * Declares the per-position store of tile configs; the tile reads it on load, saves when a product
 * is chosen and clears it on removal.
 */
using System.Threading.Tasks;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Services
{
    public interface IQuickSaleButtonService
    {
        Task<QuickSaleButtonConfig> GetButtonConfigAsync(int position);
        Task SaveButtonConfigAsync(QuickSaleButtonConfig config);
        Task ClearButtonConfigAsync(int position);
    }
}
