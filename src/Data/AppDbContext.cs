using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services.Helpers;
using Microsoft.EntityFrameworkCore;

namespace BoruSatisProgrami.Data
{
    /// <summary>
    /// The program's SQLite database in the app-data folder. The schema is created on first use.
    /// </summary>
    public class AppDbContext : DbContext
    {
        public DbSet<Product> Products { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<QuickSaleButtonConfig> QuickSaleButtonConfigs { get; set; }
        public DbSet<AppSetting> Settings { get; set; }

        public AppDbContext()
        {
            // BackupService copies the database file alone, so a new database keeps no
            // write-ahead log beside it: every commit is in the file itself.
            if (Database.EnsureCreated())
            {
                Database.ExecuteSqlRaw("PRAGMA journal_mode=DELETE;");
            }
        }

        /// <summary>
        /// A stored setting's text (or the licence key), null when it was never written.
        /// </summary>
        public async Task<string> GetSettingAsync(string key)
        {
            return (await Settings.FindAsync(key))?.Value;
        }

        /// <summary>
        /// Writes the given settings, adding the ones not stored yet, in one save.
        /// </summary>
        public async Task SaveSettingsAsync(params (string Key, string Value)[] settings)
        {
            foreach (var (key, value) in settings)
            {
                var setting = await Settings.FindAsync(key);
                if (setting == null)
                {
                    Settings.Add(new AppSetting { Key = key, Value = value });
                }
                else
                {
                    setting.Value = value;
                }
            }

            await SaveChangesAsync();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={AppDataHelper.GetDatabasePath()}");
        }
    }
}
