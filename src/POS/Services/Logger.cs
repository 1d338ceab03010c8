using System;
using System.IO;

namespace POS.Services
{
    /// <summary>
    /// Writes timestamped lines to a per-day text file; errors and warnings are also shown in a
    /// message box, so calling them from a background thread or in a loop blocks on user dismissal.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly string _logFilePath;

        public Logger()
        {
            try
            {
                // Log klasörünü oluştur
                string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                Directory.CreateDirectory(logDirectory);

                // The date is fixed at construction, so a long-running instance keeps writing to
                // the file of its start day; 20250101 style names sort by day.
                _logFilePath = Path.Combine(logDirectory, $"log_{DateTime.Now:yyyyMMdd}.txt");
            }
            catch (Exception ex)
            {
                // If the Logs folder cannot be created, logging falls back to the application
                // folder itself rather than failing construction.
                System.Windows.MessageBox.Show(
                    $"Log dizini oluşturulurken hata oluştu: {ex.Message}",
                    "Log Hatası",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);

                // Varsayılan log yolu
                _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"log_{DateTime.Now:yyyyMMdd}.txt");
            }
        }

        /// <summary>
        /// Hata mesajlarını loglar ve ekranda gösterir.
        /// </summary>
        /// <param name="message">Hata mesajı.</param>
        public void LogError(string message)
        {
            LogMessage("ERROR", message);
            System.Windows.MessageBox.Show(message, "Hata", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        /// <summary>
        /// Bilgilendirme mesajlarını loglar.
        /// </summary>
        /// <param name="message">Bilgilendirme mesajı.</param>
        public void LogInfo(string message)
        {
            LogMessage("INFO", message);
        }

        /// <summary>
        /// Uyarı mesajlarını loglar ve ekranda gösterir.
        /// </summary>
        /// <param name="message">Uyarı mesajı.</param>
        public void LogWarning(string message)
        {
            LogMessage("WARNING", message);
            System.Windows.MessageBox.Show(message, "Uyarı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }

        /// <summary>
        /// Mesajları dosyaya kaydeder.
        /// </summary>
        /// <param name="level">Log seviyesi (ERROR, INFO, WARNING).</param>
        /// <param name="message">Log mesajı.</param>
        private void LogMessage(string level, string message)
        {
            // A failed write never throws to the caller; the original message is shown on screen
            // instead so it is not lost silently.
            try
            {
                // Log formatı: [Tarih Saat] [Seviye] Mesaj
                string logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}";
                // Each call opens, appends and closes the file, so no handle is held between
                // entries; concurrent calls are not synchronised here.
                File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // Log yazma hatasını kullanıcıya bildir
                System.Windows.MessageBox.Show(
                    $"Log yazılırken hata oluştu: {ex.Message}\nOrijinal mesaj: {message}",
                    "Log Hatası",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
        }
    }
}
