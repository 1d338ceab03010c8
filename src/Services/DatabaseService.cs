/*
 * Opens the database at the application data path when the service is constructed and creates the
 * Products, Sales, SaleItems and StockMovements tables if they are absent. Construction therefore
 * touches the disk. A failure is logged and rethrown, so the service cannot exist without a
 * database that opened. The connection is closed once the tables are ensured.
 */
using System;
using System.Data.SQLite;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services.Helpers;
using BoruSatisProgrami.Services.Interfaces;

namespace BoruSatisProgrami.Services
{
    public class DatabaseService : IDatabaseService
    {
        private readonly string _dbPath;
        private readonly ILogService _logService;

        public DatabaseService(ILogService logService)
        {
            _logService = logService;
            // The path is read once and fixed for the lifetime of the instance.
            _dbPath = AppDataHelper.GetDatabasePath();
            // Runs synchronously inside the constructor, so the caller blocks until the tables
            // exist.
            InitializeDatabase();
        }

        private void InitializeDatabase()
        {
            try
            {
                // By default the System.Data.SQLite provider creates the file if it does not exist
                // when the connection opens.
                using (var connection = new SQLiteConnection($"Data Source={_dbPath};Version=3;"))
                {
                    connection.Open();
                    CreateTables(connection);
                    _logService.LogInformation($"Veritabanı başlatıldı: {_dbPath}");
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Veritabanı başlatılırken hata: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Because every statement uses IF NOT EXISTS, this is safe to repeat on each start. An
        /// existing table keeps its old columns, so columns added to these statements later do not
        /// appear in existing databases.
        /// </summary>
        private void CreateTables(SQLiteConnection connection)
        {
            // A single command is reused: its text is replaced and executed in turn, with the
            // referenced tables Products and Sales created before the tables that point at them.
            using (var command = new SQLiteCommand(connection))
            {
                // Products tablosu
                command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS Products (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Barcode TEXT UNIQUE,
                        Brand TEXT,
                        Name TEXT,
                        PurchasePriceUSD DECIMAL(18,2),
                        SalePriceUSD DECIMAL(18,2),
                        PurchasePriceTL DECIMAL(18,2),
                        SalePriceTL DECIMAL(18,2),
                        CurrentStock INTEGER,
                        MinimumStock INTEGER,
                        KdvRate INTEGER,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        UpdatedAt DATETIME DEFAULT CURRENT_TIMESTAMP
                    )";
                // SQLite gives DECIMAL columns numeric affinity rather than a fixed-point type.
                // The UNIQUE barcode still allows several rows with a NULL barcode. UpdatedAt gets
                // its default only on insert.
                command.ExecuteNonQuery();

                // Sales tablosu
                command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS Sales (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        TotalAmount DECIMAL(18,2),
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP
                    )";
                // Sales stores only the total, and its individual lines are kept in SaleItems
                // through SaleId.
                command.ExecuteNonQuery();

                // SaleItems tablosu
                command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS SaleItems (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        SaleId INTEGER,
                        ProductId INTEGER,
                        Quantity INTEGER,
                        UnitPrice DECIMAL(18,2),
                        TotalPrice DECIMAL(18,2),
                        FOREIGN KEY (SaleId) REFERENCES Sales(Id),
                        FOREIGN KEY (ProductId) REFERENCES Products(Id)
                    )";
                command.ExecuteNonQuery();

                // StockMovements tablosu
                command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS StockMovements (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        ProductId INTEGER,
                        MovementType TEXT,
                        Quantity INTEGER,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (ProductId) REFERENCES Products(Id)
                    )";
                // MovementType is free text with no constraint on its values.
                command.ExecuteNonQuery();
            }
        }
    }
} 
