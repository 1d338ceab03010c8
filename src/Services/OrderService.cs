/*
 * Saves and reads orders through the EF Core context and logs each outcome or failure. Creation
 * runs inside a database transaction and links each order item to the product row already in the
 * database before saving. The read methods eager-load items and their products, and the date-range
 * queries compare whole calendar days. Every method logs its exception and rethrows it, so callers
 * still see the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Models;
using Microsoft.EntityFrameworkCore;

namespace BoruSatisProgrami.Services
{
    public class OrderService : IOrderService
    {
        /// <summary>
        /// One context is shared by all methods, so entities loaded by one call stay tracked for
        /// later calls on the same instance.
        /// </summary>
        private readonly AppDbContext _context;
        private readonly ILogService _logService;
        private readonly IProductService _productService;

        public OrderService(
            AppDbContext context,
            ILogService logService,
            IProductService productService)
        {
            _context = context;
            _logService = logService;
            _productService = productService;
        }

        /// <summary>
        /// Starts a transaction, swaps each item's product for the tracked database row, adds the
        /// order and saves; the transaction is committed only after SaveChanges succeeds.
        /// </summary>
        public async Task CreateOrderAsync(Order order)
        {
            try
            {
                // Transaction başlat
                using var transaction = await _context.Database.BeginTransactionAsync();

                // Siparişteki ürünleri context'e attach et
                foreach (var item in order.Items)
                {
                    // FindAsync returns an already-tracked entity when there is one, and queries
                    // otherwise. Pointing the item at the tracked row means Add links to the
                    // existing product instead of tracking the passed object as a new product. If
                    // no row is found, the passed object is kept, and a null item.Product throws
                    // here and reaches the outer catch.
                    var product = await _context.Products.FindAsync(item.Product.Id);
                    if (product != null)
                    {
                        // item.Product referansını orijinal ürüne ayarla
                        item.Product = product;
                    }
                }

                // Siparişi ekle
                _context.Orders.Add(order);
                
                // Only DbUpdateException is rolled back explicitly; any other failure leaves the
                // transaction uncommitted, and disposing it through the using declaration rolls it
                // back.
                try
                {
                    // Değişiklikleri kaydet
                    await _context.SaveChangesAsync();

                    // Transaction'ı tamamla
                    await transaction.CommitAsync();

                    // The logged amount is the TotalAmount already set on the order; this method
                    // does not compute it.
                    _logService.LogInformation($"Sipariş oluşturuldu: {order.TotalAmount:N2} TL");
                }
                catch (DbUpdateException dbEx)
                {
                    // Veritabanı güncelleme hatası - transaction'ı geri al
                    await transaction.RollbackAsync();
                    
                    // Database errors are logged here and then logged again by the outer catch,
                    // because the rethrow passes through it.
                    _logService.LogError($"Veritabanı güncelleme hatası: {dbEx.Message}");
                    if (dbEx.InnerException != null)
                    {
                        _logService.LogError($"İç hata: {dbEx.InnerException.Message}");
                    }
                    
                    // Hatayı tekrar fırlat
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Hata detaylarını logla
                _logService.LogError($"Sipariş oluşturulurken hata: {ex.Message}");
                if (ex.InnerException != null)
                {
                    _logService.LogError($"İç hata: {ex.InnerException.Message}");
                }
                
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        public async Task<List<Order>> GetAllOrdersAsync()
        {
            try
            {
                // Loads every order with its items and each item's product, newest first, in one
                // query.
                return await _context.Orders
                    .Include(o => o.Items)
                        .ThenInclude(i => i.Product)
                    .OrderByDescending(o => o.Date)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Siparişler yüklenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<Order> GetOrderByIdAsync(int id)
        {
            try
            {
                // Returns null when no order has the id, so callers must check the result.
                return await _context.Orders
                    .Include(o => o.Items)
                        .ThenInclude(i => i.Product)
                    .FirstOrDefaultAsync(o => o.Id == id);
            }
            catch (Exception ex)
            {
                _logService.LogError($"Sipariş yüklenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<List<Order>> GetOrdersByDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            try
            {
                // Bounds are inclusive on whole days: with start and end on the same day, every
                // order from midnight to the last moment of that day is returned, whatever time
                // parts the arguments carry.
                var orders = await _context.Orders
                    .Include(o => o.Items)
                        .ThenInclude(i => i.Product)
                    .Where(o => o.Date.Date >= startDate.Date && o.Date.Date <= endDate.Date)
                    .OrderByDescending(o => o.Date)
                    .ToListAsync();

                // Null-conditional calls let the query work without a log service; the earlier
                // methods call it directly.
                _logService?.LogInformation($"Tarih aralığındaki siparişler yüklendi: {startDate:dd.MM.yyyy} - {endDate:dd.MM.yyyy}, Toplam: {orders.Count}");
                return orders;
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Tarih aralığındaki siparişler yüklenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<decimal> GetTotalSalesByDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            try
            {
                // Like the list query above, this compares calendar dates, so both ends are
                // whole days and the total matches the listed orders. The tax total below uses the
                // same rule.
                return await _context.Orders
                    .Where(o => o.Date.Date >= startDate.Date && o.Date.Date <= endDate.Date)
                    .SumAsync(o => o.TotalAmount);
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Toplam satış hesaplanırken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<decimal> GetTotalTaxByDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            try
            {
                // Sums the stored TotalTax of each order in the range, without recomputing tax
                // from the items.
                return await _context.Orders
                    .Where(o => o.Date.Date >= startDate.Date && o.Date.Date <= endDate.Date)
                    .SumAsync(o => o.TotalTax);
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Toplam vergi hesaplanırken hata: {ex.Message}");
                throw;
            }
        }
    }
} 
