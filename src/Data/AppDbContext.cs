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

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={AppDataHelper.GetDatabasePath()}");
        }
    }
}
