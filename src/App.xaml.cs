/*
 * Builds the dependency-injection container at startup, checks the licence, then opens the main
 * window and starts automatic backups. Services are registered as singletons and windows as
 * transients, with factories used where a constructor needs values the container cannot supply. If
 * the licence is invalid, a mandatory licence dialog must end with a valid licence, or the program
 * shuts down before any other window opens. OnExit disposes the provider built in OnStartup.
 */
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using BoruSatisProgrami.Services;
using BoruSatisProgrami.Services.Helpers;
using BoruSatisProgrami.Services.Interfaces;
using BoruSatisProgrami.Data;
using BoruSatisProgrami.Windows;

namespace BoruSatisProgrami
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until OnStartup builds it, which is why OnExit disposes it with a
        /// null-conditional call.
        /// </summary>
        private ServiceProvider _serviceProvider;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Dependency Injection servislerini kaydet
            var services = new ServiceCollection();

            // AppDbContext kaydı
            services.AddDbContext<AppDbContext>();
            // As singletons, one instance of each service is created per provider and shared by
            // every window that resolves it.
            services.AddSingleton<ILogService, LogService>();
            services.AddSingleton<ISettingsService, SettingsService>();
            // Built by a factory because ProductService also takes the database file path, which
            // the container cannot supply; its context and log service still come from the
            // container.
            services.AddSingleton<IProductService>(provider =>
            {
                var context = provider.GetRequiredService<AppDbContext>();
                var logService = provider.GetRequiredService<ILogService>();
                var databasePath = AppDataHelper.GetDatabasePath();
                return new ProductService(context, logService, databasePath);
            });
            services.AddSingleton<IOrderService, OrderService>();
            services.AddSingleton<IQuickSaleButtonService, QuickSaleButtonService>();
            services.AddSingleton<IExchangeRateService, ExchangeRateService>();
            services.AddSingleton<IPrintService, PrintService>();
            services.AddSingleton<ILicenseService, LicenseService>();
            services.AddSingleton<IBackupService, BackupService>();

            // Pencereler
            services.AddTransient<MainWindow>();
            // As transients, each resolve creates a new window, so a closed window is never
            // reused.
            services.AddTransient<SettingsWindow>();
            services.AddTransient<StockWindow>();
            services.AddTransient<ProductEditWindow>();
            services.AddTransient<ReportsWindow>();
            // Built by a factory because its constructor takes the orders to analyse: all of them.
            services.AddTransient<ProductAnalysisWindow>(provider =>
                new ProductAnalysisWindow(Task.Run(() => provider.GetRequiredService<IOrderService>().GetAllOrdersAsync()).Result));
            services.AddTransient<AboutWindow>();
            services.AddTransient<OrderListWindow>();
            // This factory fixes the mandatory flag to false, for opening the licence window from
            // inside the program; the startup check builds its own mandatory window instead.
            services.AddTransient<LicenseWindow>(provider =>
            {
                var licenseService = provider.GetRequiredService<ILicenseService>();
                var logService = provider.GetRequiredService<ILogService>();
                return new LicenseWindow(licenseService, logService, false); // isMandatory = false
            });

            _serviceProvider = services.BuildServiceProvider();

            // Lisans doğrulaması
            var licenseService = _serviceProvider.GetRequiredService<ILicenseService>();
            var logService = _serviceProvider.GetRequiredService<ILogService>();
            // The licence is checked before any window is resolved, so an invalid licence stops
            // the program before the main window is created.
            if (!await licenseService.IsLicenseValidAsync())
            {
                logService.LogWarning("Lisans geçersiz veya demo sürüm sona ermiş.");
                // The licence window is the only window yet: closing it must not end the program.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // Created directly rather than from the container, because this startup dialog
                // must be mandatory (true).
                var licenseWindow = new LicenseWindow(licenseService, logService, true);
                var result = licenseWindow.ShowDialog();

                // ShowDialog returns a nullable bool, so both false and null count as declining
                // activation.
                if (result != true)
                {
                    logService.LogInformation("Lisans aktivasyonu yapılmadı, program kapatılıyor.");
                    Shutdown();
                    return;
                }

                // A true dialog result alone does not prove a valid licence, so validity is
                // checked again before continuing.
                if (!await licenseService.IsLicenseValidAsync())
                {
                    logService.LogWarning("Geçersiz lisans girişi, program kapatılıyor.");
                    MessageBox.Show("Geçerli bir lisans girmediniz. Program kapatılacak.", "Lisans Hatası", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                    return;
                }

                logService.LogInformation("Lisans başarıyla etkinleştirildi.");
            }

            // Ana pencereyi başlat
            var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
            // The main window is shown first, then the mode returns to OnLastWindowClose, so
            // closing the last open window ends the program.
            mainWindow.Show();
            ShutdownMode = ShutdownMode.OnLastWindowClose;

            // Otomatik yedeklemeyi başlat
            var backupService = _serviceProvider.GetRequiredService<IBackupService>();
            // The task is discarded rather than awaited, so startup finishes while backups keep
            // running; any exception it raises is not observed here.
            _ = backupService.StartAutoBackupAsync(); // Fire-and-forget
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Disposing the provider also disposes the disposable services it created.
            _serviceProvider?.Dispose();
        }
    }
}
