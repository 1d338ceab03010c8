/*
 * Declares catalogue access for products: listing, lookup by id or barcode, adding, updating,
 * deleting, stock queries and changes, and text search. The id and barcode lookups return a
 * nullable product, and the quick-sale tile treats null as a product to skip or to show as empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Services;

public interface IProductService
{
    Task<List<Product>> GetAllProductsAsync();
    Task<List<Product>> GetAllProductsWithoutLimitAsync();
    Task<Product?> GetProductByIdAsync(int id);
    Task<Product?> GetProductByBarcodeAsync(string barcode);
    Task<Product> AddProductAsync(Product product);
    Task<Product> UpdateProductAsync(Product product);
    Task DeleteProductAsync(int id);
    Task<List<Product>> GetLowStockProductsAsync();
    Task UpdateStockAsync(int productId, int quantity);
    Task<List<Product>> GetSimilarProductsAsync(string productName, string brand);
    Task<List<Product>> SearchProductsAsync(string searchText);
}
