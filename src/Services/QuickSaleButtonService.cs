/*
 * Reads, upserts and deletes quick-sale button configurations, each identified by its Position,
 * through the injected AppDbContext. Every method looks up one row by Position with
 * FirstOrDefaultAsync. On failure it logs the message through ILogService and rethrows, so callers
 * still receive the exception.
 */
using Microsoft.EntityFrameworkCore;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Data;

namespace BoruSatisProgrami.Services
{
    public class QuickSaleButtonService : IQuickSaleButtonService
    {
        private readonly AppDbContext _context;
        private readonly ILogService _logService;

        public QuickSaleButtonService(AppDbContext context, ILogService logService)
        {
            _context = context;
            _logService = logService;
        }

        /// <summary>
        /// Returns null when no configuration has this position.
        /// </summary>
        public async Task<QuickSaleButtonConfig> GetButtonConfigAsync(int position)
        {
            try
            {
                return await _context.QuickSaleButtonConfigs
                    .FirstOrDefaultAsync(c => c.Position == position);
            }
            catch (Exception ex)
            {
                _logService.LogError($"Buton konfigürasyonu alınırken hata: {ex.Message}");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public async Task SaveButtonConfigAsync(QuickSaleButtonConfig config)
        {
            try
            {
                var existingConfig = await _context.QuickSaleButtonConfigs
                    .FirstOrDefaultAsync(c => c.Position == config.Position);

                // On update, only these four fields are copied from the incoming object; any other
                // property on it is not applied to the stored row.
                if (existingConfig != null)
                {
                    existingConfig.ProductId = config.ProductId;
                    existingConfig.CustomName = config.CustomName;
                    existingConfig.ShowPrice = config.ShowPrice;
                    existingConfig.ShowStock = config.ShowStock;
                }
                else
                {
                    // The caller's own object is added, so the context now tracks it.
                    _context.QuickSaleButtonConfigs.Add(config);
                }

                // One SaveChangesAsync commits either path; the field assignments above are picked
                // up through change tracking on the loaded entity.
                await _context.SaveChangesAsync();
                _logService.LogInformation($"Buton konfigürasyonu kaydedildi. Pozisyon: {config.Position}");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Buton konfigürasyonu kaydedilirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task ClearButtonConfigAsync(int position)
        {
            try
            {
                var config = await _context.QuickSaleButtonConfigs
                    .FirstOrDefaultAsync(c => c.Position == position);

                // Clearing an empty position does nothing: no save and no log entry.
                if (config != null)
                {
                    _context.QuickSaleButtonConfigs.Remove(config);
                    await _context.SaveChangesAsync();
                    _logService.LogInformation($"Buton konfigürasyonu temizlendi. Pozisyon: {position}");
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Buton konfigürasyonu temizlenirken hata: {ex.Message}");
                throw;
            }
        }
    }
}
