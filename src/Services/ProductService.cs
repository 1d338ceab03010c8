/*
 * Reads and changes Product rows through one Entity Framework Core context, treating rows whose
 * IsDeleted flag is set as removed. Every query filters those rows out, and DeleteProductAsync
 * only sets the flag. Writes stamp UpdatedAt, and CreatedAt on insert, with local DateTime.Now and
 * save at once with SaveChangesAsync. Updates, deletes and stock changes first load the live row
 * by id and throw if it is missing or deleted, so a deleted product cannot be edited. Most methods
 * log and rethrow errors, while the similar-product and search methods log and return an empty
 * list instead.
 */
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Models;
using Microsoft.EntityFrameworkCore;

namespace BoruSatisProgrami.Services
{
    public class ProductService : IProductService
    {
        private readonly AppDbContext _context;
        private readonly ILogService _logService;
        private readonly string _databasePath;

        public ProductService(AppDbContext context, ILogService logService, string databasePath)
        {
            _context = context;
            _logService = logService;
            _databasePath = databasePath;
        }

        /// <summary>
        /// Returns only the 20 most recently created live products, newest first.
        /// GetAllProductsWithoutLimitAsync returns the same ordering with no cap.
        /// </summary>
        public async Task<List<Product>> GetAllProductsAsync()
        {
            try
            {
                return await _context.Products
                    .Where(p => !p.IsDeleted)
                    .OrderByDescending(p => p.CreatedAt)
                    .Take(20)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürünler listelenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<List<Product>> GetAllProductsWithoutLimitAsync()
        {
            try
            {
                return await _context.Products
                    .Where(p => !p.IsDeleted)
                    .OrderByDescending(p => p.CreatedAt)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Tüm ürünler listelenirken hata: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Returns null both for an unknown id and for a soft-deleted one, so callers cannot tell
        /// the two apart.
        /// </summary>
        public async Task<Product?> GetProductByIdAsync(int id)
        {
            try
            {
                return await _context.Products
                    .FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted);
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün getirilirken hata (ID: {id}): {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Matches the barcode exactly. If several live products share a barcode,
        /// FirstOrDefaultAsync without ordering returns whichever row the database yields first.
        /// </summary>
        public async Task<Product?> GetProductByBarcodeAsync(string barcode)
        {
            try
            {
                return await _context.Products
                    .FirstOrDefaultAsync(p => p.Barcode == barcode && !p.IsDeleted);
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün getirilirken hata (Barkod: {barcode}): {ex.Message}");
                throw;
            }
        }

        public async Task<Product> AddProductAsync(Product product)
        {
            try
            {
                // Both timestamps are overwritten with the local time, so any values the caller
                // set on the object are ignored.
                product.CreatedAt = DateTime.Now;
                product.UpdatedAt = DateTime.Now;
                // The passed instance becomes tracked by the context and is saved at once; that
                // same instance is returned.
                await _context.Products.AddAsync(product);
                await _context.SaveChangesAsync();
                _logService.LogInformation($"Yeni ürün eklendi: {product.Name}");
                return product;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün eklenirken hata: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Copies a fixed set of fields from the passed object onto the tracked row, so CreatedAt,
        /// IsDeleted and any field not listed keep their stored values. The passed object is never
        /// attached; the returned object is the tracked row.
        /// </summary>
        public async Task<Product> UpdateProductAsync(Product product)
        {
            try
            {
                var existingProduct = await _context.Products
                    .FirstOrDefaultAsync(p => p.Id == product.Id && !p.IsDeleted);

                if (existingProduct == null)
                {
                    // A missing or soft-deleted id throws a plain Exception, which the catch below
                    // logs and rethrows.
                    throw new Exception($"Güncellenecek ürün bulunamadı (ID: {product.Id})");
                }

                // Ürün bilgilerini güncelle
                existingProduct.Barcode = product.Barcode;
                existingProduct.Name = product.Name;
                existingProduct.Brand = product.Brand;
                existingProduct.PurchasePriceTL = product.PurchasePriceTL;
                existingProduct.PurchasePriceUSD = product.PurchasePriceUSD;
                existingProduct.SalePriceTL = product.SalePriceTL;
                existingProduct.SalePriceUSD = product.SalePriceUSD;
                existingProduct.KdvRate = product.KdvRate;
                existingProduct.CurrentStock = product.CurrentStock;
                existingProduct.MinimumStockLevel = product.MinimumStockLevel;
                existingProduct.UpdatedAt = DateTime.Now;

                await _context.SaveChangesAsync();
                _logService.LogInformation($"Ürün güncellendi: {product.Name}");
                return existingProduct;
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün güncellenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task DeleteProductAsync(int id)
        {
            try
            {
                var product = await _context.Products
                    .FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted);

                if (product == null)
                {
                    throw new Exception($"Silinecek ürün bulunamadı (ID: {id})");
                }

                // Soft delete: the row stays in the table with IsDeleted set, so it drops out of
                // every query in this service.
                product.IsDeleted = true;
                product.UpdatedAt = DateTime.Now;
                await _context.SaveChangesAsync();
                _logService.LogInformation($"Ürün silindi: {product.Name}");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün silinirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<List<Product>> GetLowStockProductsAsync()
        {
            try
            {
                // A product counts as low when its stock is at or below its minimum, so stock 5
                // with a minimum of 5 is included. Results are sorted by name.
                return await _context.Products
                    .Where(p => !p.IsDeleted && p.CurrentStock <= p.MinimumStockLevel)
                    .OrderBy(p => p.Name)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Düşük stoklu ürünler listelenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task UpdateStockAsync(int productId, int quantity)
        {
            try
            {
                var product = await _context.Products
                    .FirstOrDefaultAsync(p => p.Id == productId && !p.IsDeleted);

                if (product == null)
                {
                    throw new Exception($"Stok güncellenecek ürün bulunamadı (ID: {productId})");
                }

                // quantity is a signed change and is added as is. A value of 10 adds stock, -3
                // removes it, and -7 on a stock of 5 stores -2.
                product.CurrentStock += quantity;
                product.UpdatedAt = DateTime.Now;
                await _context.SaveChangesAsync();
                // The format +#;-#;0 logs the change with an explicit sign, so 4 logs as +4, -3 as
                // -3 and 0 as 0.
                _logService.LogInformation($"Ürün stoğu güncellendi - {product.Name}: {product.CurrentStock} (Değişim: {quantity:+#;-#;0})");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün stoğu güncellenirken hata: {ex.Message}");
                throw;
            }
        }

        public async Task<List<Product>> GetSimilarProductsAsync(string productName, string brand)
        {
            try
            {
                // Finds live products whose name and brand both equal the given values exactly. An
                // error yields an empty list, so a failed lookup looks the same as no match.
                return await _context.Products
                    .Where(p => p.Name == productName && p.Brand == brand && !p.IsDeleted)
                    .OrderBy(p => p.Name)
                    .ThenBy(p => p.Brand)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Benzer ürünler aranırken hata: {ex.Message}");
                return new List<Product>();
            }
        }

        public async Task<List<Product>> SearchProductsAsync(string searchText)
        {
            try
            {
                // A row matches when the text occurs inside its name, brand or barcode; the result
                // is the 50 newest matches. As with the similar-product lookup, an error returns
                // an empty list instead of throwing.
                return await _context.Products
                    .Where(p => !p.IsDeleted && 
                        (p.Name.Contains(searchText) || 
                         p.Brand.Contains(searchText) || 
                         p.Barcode.Contains(searchText)))
                    .OrderByDescending(p => p.CreatedAt)
                    .Take(50)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _logService.LogError($"Ürün araması yapılırken hata: {ex.Message}");
                return new List<Product>();
            }
        }
    }
}
