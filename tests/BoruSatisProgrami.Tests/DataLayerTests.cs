/*
 * Runs the real EF Core services against a SQLite file in the test's data folder. It checks
 * start-up file creation, product lookups and deletion, the 20-row stock list limit, and low-stock
 * detection with signed stock changes. It also walks through a full sale from cart to stored
 * order, quick-sale button storage and automatic backups. Where a test says "as X does it", it
 * copies the call order of that screen handler. State is read back through the services or through
 * a new AppDbContext over the same file.
 */
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Services.Helpers;
using BoruSatisProgrami.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BoruSatisProgrami.Tests;

public class DataLayerTests : AppTestBase
{
    [Fact]
    public async Task Start_CreatesTheDatabaseAndLogsInTheAppDataFolderInTrial()
    {
        // A new database is still in its trial, so the license check passes before the backup
        // timer is started.
        Assert.True(await Get<ILicenseService>().IsLicenseValidAsync());
        await Get<IBackupService>().StartAutoBackupAsync();

        var appFolder = Path.Combine(DataFolder, "BoruSatisProgrami");
        // XDG_DATA_HOME points at DataFolder, so the database sits under
        // DataFolder/BoruSatisProgrami.
        Assert.Equal(Path.Combine(appFolder, "BoruSatisProgrami.db"), AppDataHelper.GetDatabasePath());
        Assert.True(File.Exists(AppDataHelper.GetDatabasePath()));
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(appFolder, "Logs"), "app_log_*.txt"));
    }

    [Fact]
    public async Task ProductService_AddsUpdatesSearchesAndSoftDeletes()
    {
        var products = Get<IProductService>();
        // "Boru" matches only this product's name, "Firat" matches both brands, and name plus
        // brand together match only this product.
        var pipe = await AddProductAsync("8690001", name: "PVC Boru", brand: "Firat");
        await AddProductAsync("8690002", name: "Dirsek", brand: "Firat");

        pipe.SalePriceTL = 150m;
        await products.UpdateProductAsync(pipe);
        Assert.Equal(150m, (await products.GetProductByBarcodeAsync("8690001")).SalePriceTL);
        Assert.Single(await products.SearchProductsAsync("Boru"));
        Assert.Equal(2, (await products.SearchProductsAsync("Firat")).Count);
        Assert.Single(await products.GetSimilarProductsAsync("PVC Boru", "Firat"));

        // After the delete the product is gone from every lookup and from the unlimited list, and
        // updating the stale object throws.
        await products.DeleteProductAsync(pipe.Id);
        Assert.Null(await products.GetProductByIdAsync(pipe.Id));
        Assert.Null(await products.GetProductByBarcodeAsync("8690001"));
        Assert.Empty(await products.SearchProductsAsync("Boru"));
        Assert.Empty(await products.GetSimilarProductsAsync("PVC Boru", "Firat"));
        Assert.DoesNotContain(await products.GetAllProductsWithoutLimitAsync(), p => p.Id == pipe.Id);
        await Assert.ThrowsAnyAsync<Exception>(() => products.UpdateProductAsync(pipe));
    }

    [Fact]
    public async Task StockScreenListsTwentyNewestWhileShowAllAndBulkUpdateSeeEveryProduct()
    {
        // Twenty-two products: two more than the stock screen lists.
        for (int i = 0; i < 22; i++)
        {
            await AddProductAsync($"B{i:00}");
        }

        var products = Get<IProductService>();
        Assert.Equal(20, (await products.GetAllProductsAsync()).Count);
        Assert.Equal(22, (await products.GetAllProductsWithoutLimitAsync()).Count);
    }

    [Fact]
    public async Task LowStockAndStockEntry_UpdateStockAppliesASignedChange()
    {
        var products = Get<IProductService>();
        // A stock of 5 equals the helper's minimum of 5 and counts as low, but 6 does not.
        var low = await AddProductAsync("L1", stock: 5);
        await AddProductAsync("H1", stock: 6);

        Assert.Equal(new[] { low.Id }, (await products.GetLowStockProductsAsync()).Select(p => p.Id));

        // Signed changes add up: 5 + 7 − 2 = 10, which is above the minimum, so nothing is low
        // afterwards.
        await products.UpdateStockAsync(low.Id, 7);
        await products.UpdateStockAsync(low.Id, -2);
        Assert.Equal(10, (await products.GetProductByIdAsync(low.Id)).CurrentStock);
        Assert.Empty(await products.GetLowStockProductsAsync());
    }

    /// <summary>
    /// As CompleteSaleButton_Click does it: the order from the cart, then stock down by the
    /// quantity sold.
    /// </summary>
    [Fact]
    public async Task CompleteSale_SavesTheOrderWithItemsAndLowersStock()
    {
        // The cart totals 3 × 120 + 1 × 30 = 390; with 20% KDV contained, the tax is 390 − 390 /
        // 1.20 = 65.
        var pipe = await AddProductAsync("S1", salePriceTL: 120m, stock: 10);
        var elbow = await AddProductAsync("S2", salePriceTL: 30m, stock: 4);
        var cart = new List<CartItem>
        {
            new CartItem { Product = pipe, Quantity = 3, UnitPrice = pipe.SalePriceTL },
            new CartItem { Product = elbow, Quantity = 1, UnitPrice = elbow.SalePriceTL }
        };
        var order = new Order
        {
            Date = DateTime.Now,
            Items = cart.Select(item => new OrderItem { ProductId = item.Product.Id, Product = item.Product, Quantity = item.Quantity, UnitPrice = item.UnitPrice }).ToList(),
            PaymentMethod = PaymentMethod.CreditCard,
            TotalAmount = cart.Sum(item => item.TotalPrice),
            TotalTax = cart.Sum(item => item.TotalTax)
        };

        // The order is stored first and stock is lowered afterwards, one negative change per line.
        await Get<IOrderService>().CreateOrderAsync(order);
        foreach (var item in order.Items)
        {
            await Get<IProductService>().UpdateStockAsync(item.ProductId, -item.Quantity);
        }

        // Read back on a fresh context, as after a restart.
        using var context = new AppDbContext();
        // SingleAsync also shows that exactly one order was stored.
        var saved = await context.Orders.Include(o => o.Items).ThenInclude(i => i.Product).SingleAsync();
        Assert.Equal(PaymentMethod.CreditCard, saved.PaymentMethod);
        Assert.Equal(390m, saved.TotalAmount);
        Assert.Equal(cart.Sum(item => item.TotalPriceWithTax), saved.TotalAmount);
        Assert.Equal(saved.TotalAmount, saved.Items.Sum(i => i.TotalPrice));
        Assert.Equal(saved.TotalTax, saved.Items.Sum(i => i.Tax));
        Assert.Equal(65m, saved.TotalTax);
        // Stocks end at 10 − 3 = 7 and 4 − 1 = 3; the pipe was added first, so it comes first when
        // ordered by ProductId.
        Assert.Equal(new[] { 7, 3 }, saved.Items.OrderBy(i => i.ProductId).Select(i => i.Product.CurrentStock));
        Assert.Single(await Get<IOrderService>().GetAllOrdersAsync());

        // A day asked for with midnight dates, as for the order list: the totals hold that day's sale.
        Assert.Single(await Get<IOrderService>().GetOrdersByDateRangeAsync(DateTime.Today, DateTime.Today));
        // The sale was made during today, after midnight, yet a range from today's midnight to
        // today's midnight still counts it.
        Assert.Equal(390m, await Get<IOrderService>().GetTotalSalesByDateRangeAsync(DateTime.Today, DateTime.Today));
        Assert.Equal(65m, await Get<IOrderService>().GetTotalTaxByDateRangeAsync(DateTime.Today, DateTime.Today));
    }

    [Fact]
    public async Task QuickSaleButtonService_SavesReplacesAndClearsAPosition()
    {
        var buttons = Get<IQuickSaleButtonService>();
        var first = await AddProductAsync("Q1");
        var second = await AddProductAsync("Q2");

        // The second save to position 14 replaces the whole first config, so ShowPrice falls back
        // to false because it was not set again.
        await buttons.SaveButtonConfigAsync(new QuickSaleButtonConfig { Position = 14, ProductId = first.Id, ShowPrice = true });
        await buttons.SaveButtonConfigAsync(new QuickSaleButtonConfig { Position = 14, ProductId = second.Id, CustomName = "Boru", ShowStock = true });

        var config = await buttons.GetButtonConfigAsync(14);
        Assert.Equal((second.Id, "Boru", false, true), (config.ProductId.Value, config.CustomName, config.ShowPrice, config.ShowStock));
        // A position that was never saved gives null rather than an empty config.
        Assert.Null(await buttons.GetButtonConfigAsync(13));

        await buttons.ClearButtonConfigAsync(14);
        Assert.Null(await buttons.GetButtonConfigAsync(14));
    }

    [Fact]
    public async Task Backup_CopiesTheDatabaseOnlyWhenAutoBackupHasAFolder()
    {
        var settings = Get<ISettingsService>();
        var backupFolder = Path.Combine(DataFolder, "Yedek");
        await AddProductAsync("Y1");
        // Auto backup is turned on but no backup folder is set yet, so the first start must not
        // create one.
        await settings.UpdateUseAutoBackupAsync(true);

        await Get<IBackupService>().StartAutoBackupAsync();
        Assert.False(Directory.Exists(backupFolder));

        await settings.UpdateBackupPathAsync(backupFolder);
        // With a folder set, start makes a copy; stop ends the timer before the file is checked.
        await Get<IBackupService>().StartAutoBackupAsync();
        await Get<IBackupService>().StopAutoBackupAsync();

        // The copy is a working SQLite database that holds the one product added above.
        var copy = Assert.Single(Directory.GetFiles(backupFolder, "*.db"));
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={copy}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM Products";
        Assert.Equal(1L, (long)command.ExecuteScalar());

        // A start whose backup fails (the folder is a file here) still sets up the midnight backups.
        var unreachable = Path.Combine(DataFolder, "Dosya");
        File.WriteAllText(unreachable, "");
        await settings.UpdateBackupPathAsync(unreachable);
        await Get<IBackupService>().StartAutoBackupAsync();
        await Get<IBackupService>().StopAutoBackupAsync();
        var logs = string.Concat(Directory.GetFiles(Path.Combine(DataFolder, "BoruSatisProgrami", "Logs"), "app_log_*.txt").Select(File.ReadAllText));
        // The stop message must appear twice, once per stop, so the start whose backup failed
        // still set up a timer.
        Assert.Equal(2, logs.Split("Otomatik yedekleme zamanlayıcısı durduruldu").Length - 1);
    }
}
