/*
 * Gives each test object its own service container, set up the way the app registers its services,
 * over a database inside a new temporary folder. The constructor sets XDG_DATA_HOME to that folder
 * before building the container, so AppDataHelper resolves the database and log paths inside it.
 * Derived test classes resolve services through Get and create products with shared defaults.
 * Dispose undoes the process-wide state in a set order: it disposes the container, drops pooled
 * SQLite connections, clears the rate-server variable and then deletes the folder.
 */
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Services.Helpers;
using BoruSatisProgrami.Services.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// Every test points the app-data folder (an environment variable) at its own folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoruSatisProgrami.Tests;

/// <summary>
/// Builds the services as App.OnStartup registers them, on a database in a new temporary folder
/// that stands for the user's local application data.
/// </summary>
public abstract class AppTestBase : IDisposable
{
    protected readonly string DataFolder;
    protected readonly ServiceProvider Services;

    protected AppTestBase()
    {
        // A fresh GUID folder per test keeps databases and logs from different tests apart.
        DataFolder = Path.Combine(Path.GetTempPath(), "BoruSatisProgrami.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        // Must come before any service reads a path; the database and log paths all follow from
        // this variable.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        Services = BuildServices();
    }

    protected static ServiceProvider BuildServices()
    {
        var services = new ServiceCollection();
        services.AddDbContext<AppDbContext>();
        services.AddSingleton<ILogService, LogService>();
        services.AddSingleton<ISettingsService, SettingsService>();
        // Built by a factory because ProductService also takes the database path, which is read
        // when the service is first resolved.
        services.AddSingleton<IProductService>(provider => new ProductService(
            provider.GetRequiredService<AppDbContext>(),
            provider.GetRequiredService<ILogService>(),
            AppDataHelper.GetDatabasePath()));
        services.AddSingleton<IOrderService, OrderService>();
        services.AddSingleton<IQuickSaleButtonService, QuickSaleButtonService>();
        services.AddSingleton<IExchangeRateService, ExchangeRateService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IBackupService, BackupService>();
        return services.BuildServiceProvider();
    }

    protected T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// The helper's fixed values matter to other tests: MinimumStockLevel 5 makes a stock of 5
    /// count as low, and KdvRate 20 drives the tax figures.
    /// </summary>
    protected Task<Product> AddProductAsync(string barcode, decimal salePriceTL = 120m, int stock = 10, string name = null, string brand = "Marka") =>
        Get<IProductService>().AddProductAsync(new Product
        {
            Barcode = barcode,
            Name = name ?? "Ürün " + barcode,
            Brand = brand,
            PurchasePriceTL = 50m,
            SalePriceTL = salePriceTL,
            KdvRate = 20m,
            CurrentStock = stock,
            MinimumStockLevel = 5
        });

    public virtual void Dispose()
    {
        Services.Dispose();
        // Pooled connections can keep the database file open; releasing them lets the folder
        // delete succeed.
        SqliteConnection.ClearAllPools();
        Environment.SetEnvironmentVariable(ExchangeRateService.ServerVariable, null);
        // An IOException from a file still in use is ignored, so cleanup never fails a test.
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
