/*
 * Writes timestamped log lines to daily text files in a Logs folder under the application data
 * path, and echoes them to the console. LogInformation, LogWarning and LogError all pass through
 * WriteLog, which appends to the daily file and copies lines with certain keywords into separate
 * printer and settings files. LogError also writes a detailed entry with filtered stack frames to
 * a daily error file. The constructor must run first, because it sets the log folder, writes a
 * start-up header and deletes old files. Each write path catches its own failures and falls back
 * to a simpler file or the console, so logging does not throw to its callers.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using BoruSatisProgrami.Services.Helpers;

namespace BoruSatisProgrami.Services
{
    public class LogService : ILogService
    {
        /// <summary>
        /// Folder that holds every log and fallback file; assigned only in the constructor, so it
        /// stays null if building the path throws.
        /// </summary>
        private readonly string _logPath;
        /// <summary>
        /// One lock shared by every append in this instance, so concurrent callers never interleave
        /// partial lines; it does not coordinate other instances or processes writing the same
        /// files.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Only gates the console echo of information messages; warnings and errors are echoed
        /// regardless.
        /// </summary>
        private readonly bool _debugMode = true; // Geliştirme sırasında detaylı loglar için true, yayındayken false yapın

        /// <summary>
        /// The order matters: the folder must exist before the header is written, and cleanup runs
        /// last so its deletion notices land after the header in today's file.
        /// </summary>
        public LogService()
        {
            try
            {
                // AppDataPath kullanarak log dizinini AppData klasörünün altına yapılandır
                _logPath = Path.Combine(AppDataHelper.GetAppDataPath(), "Logs");
                
                // Directory.CreateDirectory already succeeds when the folder exists; the check is
                // there so the console message appears only on first creation.
                if (!Directory.Exists(_logPath))
                {
                    System.Console.WriteLine($"Log klasörü oluşturuluyor: {_logPath}");
                    Directory.CreateDirectory(_logPath);
                }
                
                // Log servis başlangıcını kaydet
                LogInformation("====================== UYGULAMA BAŞLATILDI ======================");
                LogInformation($"Versiyon: 1.0.0");
                LogInformation($"Tarih/Saat: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                LogInformation($"OS: {Environment.OSVersion}");
                LogInformation($"Kullanıcı: {Environment.UserName}");
                LogInformation($"Log dosya yolu: {_logPath}");
                LogInformation($"Çalışma dizini: {AppDomain.CurrentDomain.BaseDirectory}");
                LogInformation("======================================================");
                
                // 7 günden eski logları temizle
                CleanOldLogs();
            }
            catch (Exception initEx)
            {
                // Log başlatma hatasını Console'a yaz
                System.Console.WriteLine($"Log servisi başlatılırken hata: {initEx.Message}");
                
                // Temp klasöründe emergency log oluştur
                try
                {
                    // The fallback is placed in the temp folder because the log folder itself may
                    // be what failed; the timestamped name keeps one file per failed start.
                    string tempPath = Path.Combine(Path.GetTempPath(), "MelridorLogs");
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    
                    string emergencyPath = Path.Combine(tempPath, $"init_error_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                    File.WriteAllText(emergencyPath, 
                        $"Log servisi başlatılırken hata: {initEx.Message}\n" +
                        $"Stack Trace: {initEx.StackTrace}");
                }
                catch
                {
                    // Son şans loglaması da başarısız olduysa bu noktada yapılacak bir şey yok
                }
            }
        }

        /// <summary>
        /// Matches every .txt file in the folder, including error, printer, settings and fallback
        /// files, and judges age by file creation time, not by the date in the name; a file created
        /// eight days ago is removed, one created six days ago is kept.
        /// </summary>
        private void CleanOldLogs()
        {
            try
            {
                var cutoffTime = DateTime.Now.AddDays(-7);
                var logFiles = Directory.GetFiles(_logPath, "*.txt")
                    .Select(f => new FileInfo(f))
                    .Where(f => f.CreationTime < cutoffTime);

                // The query is evaluated lazily here, and each deletion has its own try, so one
                // locked file does not stop the rest; the notices go to today's file, which is
                // newer than the cutoff.
                foreach (var file in logFiles)
                {
                    try
                    {
                        file.Delete();
                        LogInformation($"Eski log dosyası silindi: {file.Name}");
                    }
                    catch (Exception ex)
                    {
                        LogError($"Eski log dosyası silinirken hata: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"Log temizleme işlemi sırasında hata: {ex.Message}");
            }
        }

        public void LogInformation(string message)
        {
            WriteLog("INFO", message);
            if (_debugMode)
            {
                System.Console.WriteLine($"[INFO] {message}");
            }
        }

        /// <summary>
        /// Warnings are always echoed to the console, whatever the debug setting.
        /// </summary>
        public void LogWarning(string message)
        {
            WriteLog("WARNING", message);
            System.Console.WriteLine($"[WARNING] {message}");
        }

        /// <summary>
        /// Writes a multi-line entry to the daily error file, then a one-line "HATA:" entry through
        /// WriteLog, so the error also appears in the daily file and, if it has keywords, the
        /// printer or settings file; any failure drops to critical_error.txt and then to the
        /// console.
        /// </summary>
        public void LogError(string message)
        {
            try
            {
                var errorBuilder = new StringBuilder();
                errorBuilder.AppendLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [ERROR]");
                errorBuilder.AppendLine($"Message: {message}");
                
                // Passing true asks for file and line details, which are only present when symbols
                // are available; otherwise the file shows as "Unknown" and the line as 0.
                var stackTrace = new StackTrace(true);
                errorBuilder.AppendLine("Stack Trace:");
                foreach (var frame in stackTrace.GetFrames())
                {
                    // Keeps only frames whose type namespace starts with the application's root
                    // namespace, so framework frames are dropped while this LogError frame and its
                    // callers remain.
                    if (frame.GetMethod()?.DeclaringType?.Namespace?.StartsWith("BoruSatisProgrami") == true)
                    {
                        var method = frame.GetMethod();
                        var fileName = frame.GetFileName() ?? "Unknown";
                        var lineNumber = frame.GetFileLineNumber();
                        errorBuilder.AppendLine($"  at {method.DeclaringType!.FullName}.{method.Name} in {fileName}:line {lineNumber}");
                    }
                }
                errorBuilder.AppendLine(new string('-', 100));

                var errorLogPath = GetErrorLogFilePath();
                lock (_lockObject)
                {
                    File.AppendAllText(errorLogPath, errorBuilder.ToString());
                }
                
                // Aynı zamanda normal logda da kaydet
                WriteLog("ERROR", $"HATA: {message}");
                System.Console.WriteLine($"[ERROR] {message}");
            }
            catch (Exception ex)
            {
                // Loglama işlemi de başarısız olursa, en azından konsola yaz
                System.Console.WriteLine($"Hata log dosyasına yazılırken ikinci bir hata oluştu: {ex.Message}");
                
                // Son çare: log klasörüne çok basit bir log at
                string criticalLogPath = Path.Combine(_logPath, "critical_error.txt");
                try 
                {
                    File.AppendAllText(criticalLogPath, 
                        $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] KRİTİK HATA!\n" +
                        $"Orijinal Hata: {message}\n" +
                        $"Log Yazma Hatası: {ex.Message}\n" +
                        $"Stack Trace: {ex.StackTrace}\n" +
                        new string('-', 100) + "\n");
                }
                catch (Exception fallbackEx)
                {
                    // Bu noktada yapabileceğimiz bir şey yok, programın çökmemesi için
                    System.Console.WriteLine($"Kritik log hatası! Orijinal: {message}, Log hatası: {ex.Message}, Fallback hatası: {fallbackEx.Message}");
                }
            }
        }

        /// <summary>
        /// Builds a line such as "[yyyy-MM-dd HH:mm:ss.fff] [INFO] text", appends it to the daily
        /// file, then routes copies by keyword; on failure it writes a multi-line record to
        /// log_error.txt in the same folder.
        /// </summary>
        private void WriteLog(string level, string message)
        {
            try
            {
                var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] {message}";
                var logFilePath = GetDailyLogFilePath();

                lock (_lockObject)
                {
                    File.AppendAllText(logFilePath, logEntry + Environment.NewLine);
                }

                // Yazıcı ile ilgili özel logları da yazdır
                if (message.Contains("yazıcı") || message.Contains("Yazıcı") || 
                    message.Contains("print") || message.Contains("Print") ||
                    message.Contains("kağıt") || message.Contains("Kağıt") ||
                    message.Contains("ayar") || message.Contains("Ayar"))
                {
                    // Contains here is case-sensitive, which is why both capitalisations are
                    // listed. "ayar" is in both lists, so a message such as "Yazıcı ayarı
                    // kaydedildi" is written to the daily, printer and settings files.
                    var printerLogPath = GetPrinterLogFilePath();
                    lock (_lockObject)
                    {
                        File.AppendAllText(printerLogPath, logEntry + Environment.NewLine);
                    }
                }

                // Ayarlar ile ilgili özel logları da yazdır
                if (message.Contains("ayar") || message.Contains("Ayar") || 
                    message.Contains("setting") || message.Contains("Setting") ||
                    message.Contains("kayd") || message.Contains("Kayd"))
                {
                    var settingsLogPath = GetSettingsLogFilePath();
                    lock (_lockObject)
                    {
                        File.AppendAllText(settingsLogPath, logEntry + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Konsola yazdır, programı durdurmayalım
                System.Console.WriteLine($"Log yazma hatası: {ex.Message}");
                
                // Acil log dosyası
                string emergencyLog = Path.Combine(_logPath, "log_error.txt");
                // This fallback uses the same log folder, so it succeeds only when the folder
                // itself is writable and the earlier failure had another cause.
                try
                {
                    File.AppendAllText(emergencyLog, 
                        $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] LOG YAZMA HATASI\n" +
                        $"Seviye: {level}\n" +
                        $"Mesaj: {message}\n" +
                        $"Hata: {ex.Message}\n" +
                        $"Stack Trace: {ex.StackTrace}\n" +
                        new string('-', 80) + "\n");
                }
                catch (Exception ex2)
                {
                    // Bu noktada yapacak bir şey yok, sadece konsola yaz
                    System.Console.WriteLine($"Fallback log hatası: {ex2.Message}");
                }
            }
        }

        /// <summary>
        /// The date is taken on each call, so a run that crosses midnight starts a new
        /// app_log_yyyyMMdd.txt file without a restart; the three helpers below follow the same
        /// pattern with other prefixes.
        /// </summary>
        private string GetDailyLogFilePath()
        {
            var date = DateTime.Now.ToString("yyyyMMdd");
            return Path.Combine(_logPath, $"app_log_{date}.txt");
        }

        private string GetErrorLogFilePath()
        {
            var date = DateTime.Now.ToString("yyyyMMdd");
            return Path.Combine(_logPath, $"error_log_{date}.txt");
        }
        
        private string GetPrinterLogFilePath()
        {
            var date = DateTime.Now.ToString("yyyyMMdd");
            return Path.Combine(_logPath, $"printer_log_{date}.txt");
        }
        
        private string GetSettingsLogFilePath()
        {
            var date = DateTime.Now.ToString("yyyyMMdd");
            return Path.Combine(_logPath, $"settings_log_{date}.txt");
        }
    }
} 
