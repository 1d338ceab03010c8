/*
 * Copies the database file into a configured backup folder under a timestamped name, then deletes
 * matching backups in that folder that are older than seven days. StartAutoBackupAsync can take a
 * backup at startup, then arm a timer that first fires at the next local midnight and every 24
 * hours after that. Each timer tick re-reads the settings and, if auto-backup is still on, calls
 * CreateBackupAsync. The fields _backupTimer and _isRunning are shared between
 * StartAutoBackupAsync and StopAutoBackupAsync. Stopping disposes the timer, which lets a later
 * start arm a new one.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BoruSatisProgrami.Services.Helpers;
using BoruSatisProgrami.Services.Interfaces;

namespace BoruSatisProgrami.Services
{
    public class BackupService : IBackupService
    {
        private readonly ISettingsService _settingsService;
        private readonly ILogService _logService;
        /// <summary>
        /// Null while no schedule is armed. It is created only in StartAutoBackupAsync and cleared
        /// only in StopAutoBackupAsync.
        /// </summary>
        private Timer _backupTimer;
        /// <summary>
        /// True from the moment the timer is armed until StopAutoBackupAsync runs. It is read
        /// before the lock is taken, so a repeated start returns early.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Guards the creation and disposal of _backupTimer.
        /// </summary>
        private readonly object _lockObject = new object();

        public BackupService(ISettingsService settingsService, ILogService logService)
        {
            _settingsService = settingsService;
            _logService = logService;
        }

        public async Task CreateBackupAsync()
        {
            try
            {
                // The auto-backup flag is not consulted here, so a direct call backs up even when
                // automatic backups are turned off.
                var (useAutoBackup, backupPath) = await _settingsService.GetBackupSettingsAsync();
                // A null or empty path is logged as a warning and returns without an exception, so
                // callers cannot tell it apart from success.
                if (string.IsNullOrEmpty(backupPath))
                {
                    _logService.LogWarning("Yedekleme işlemi yapılamadı. Yedekleme konumu belirtilmemiş.");
                    return;
                }

                string dbPath = AppDataHelper.GetDatabasePath();
                // The name carries local time down to the second. Two backups in the same second
                // get the same name, and the overwrite flag on the copy lets the second one
                // replace the first. The prefix must keep matching the search pattern in
                // CleanupOldBackups.
                string backupFileName = $"MelridorPerakende_Backup_{DateTime.Now:yyyyMMdd_HHmmss}.db";
                string backupFilePath = Path.Combine(backupPath, backupFileName);

                // Yedekleme klasörünün varlığını kontrol et
                if (!Directory.Exists(backupPath))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(backupPath);
                }

                // Veritabanı dosyasını yedekle
                File.Copy(dbPath, backupFilePath, true);

                // This line and the cleanup after it are reached only when the copy succeeded.
                _logService.LogInformation($"Veritabanı yedekleme işlemi başarıyla tamamlandı: {backupFilePath}");

                // Eski yedekleri temizle (7 günden eski olanları)
                CleanupOldBackups(backupPath);
            }
            catch (Exception ex)
            {
                // The exception is rethrown after logging, so callers see the failure.
                // StartAutoBackupAsync and RunDailyBackup both catch it.
                _logService.LogError("Veritabanı yedekleme işlemi sırasında hata: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed so that a failed cleanup cannot fail the backup that
        /// preceded it. However, an exception on one file ends the loop, and the remaining files
        /// stay.
        /// </summary>
        private void CleanupOldBackups(string backupPath)
        {
            try
            {
                // Example: at noon the cutoff is noon seven days earlier. A file created 7 days
                // and 1 hour ago is deleted, while one created 6 days and 23 hours ago is kept.
                var cutoffDate = DateTime.Now.AddDays(-7);
                var files = Directory.GetFiles(backupPath, "MelridorPerakende_Backup_*.db");

                foreach (var file in files)
                {
                    var fileInfo = new FileInfo(file);
                    // Age is judged by the file system creation time, not by the timestamp in the
                    // file name.
                    if (fileInfo.CreationTime < cutoffDate)
                    {
                        fileInfo.Delete();
                        _logService.LogInformation($"Eski yedek silindi: {file}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError("Eski yedekler temizlenirken hata oluştu: " + ex.Message);
            }
        }

        public async Task StartAutoBackupAsync()
        {
            try
            {
                // The settings are read once, and this one tuple drives both the startup backup
                // and the decision to arm the timer.
                var (useAutoBackup, backupPath) = await _settingsService.GetBackupSettingsAsync();
                
                // Program başladığında otomatik yedek al
                if (useAutoBackup && !string.IsNullOrEmpty(backupPath))
                {
                    try
                    {
                        // This startup backup runs on every call, even when a timer is already
                        // running and the method returns just below.
                        await CreateBackupAsync();
                        _logService.LogInformation("Program başlangıcında otomatik yedek alındı");
                    }
                    catch (Exception)
                    {
                        // CreateBackupAsync has logged the error; the daily timer below is still
                        // set up.
                    }
                }

                // Eğer zaten çalışıyorsa, işlemi sonlandır
                if (_isRunning)
                {
                    return;
                }

                // Otomatik yedekleme aktifse
                if (useAutoBackup)
                {
                    lock (_lockObject)
                    {
                        // Checked again inside the lock so that only one timer can ever be
                        // assigned.
                        if (_backupTimer == null)
                        {
                            // Her gün saat 00:00'da çalışacak şekilde ayarla
                            var now = DateTime.Now;
                            // Example: at 22:30 the first run is 00:00 the next day, giving a due
                            // time of 1 hour 30 minutes. Exactly at midnight the due time is a
                            // full 24 hours.
                            var firstRun = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(1);
                            var dueTime = firstRun - now;

                            // The async lambda runs as a fire-and-forget callback, so
                            // RunDailyBackup must catch its own exceptions. The 24-hour period
                            // counts elapsed time, so later ticks do not re-align to midnight if
                            // the clock shifts.
                            _backupTimer = new Timer(
                                async _ => await RunDailyBackup(),
                                null,
                                dueTime,
                                TimeSpan.FromHours(24)  // Her 24 saatte bir çalış
                            );

                            _isRunning = true;
                            _logService.LogInformation("Otomatik yedekleme zamanlayıcısı başlatıldı");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged but not rethrown, so the caller cannot tell whether the
                // timer was armed.
                _logService.LogError("Otomatik yedekleme başlatılırken hata oluştu: " + ex.Message);
            }
        }

        /// <summary>
        /// Re-reading the flag on each tick means that turning auto-backup off skips backups while
        /// the timer keeps running. A missing path is handled by CreateBackupAsync's early return.
        /// </summary>
        private async Task RunDailyBackup()
        {
            try
            {
                var (useAutoBackup, backupPath) = await _settingsService.GetBackupSettingsAsync();
                if (useAutoBackup)
                {
                    await CreateBackupAsync();
                }
            }
            catch (Exception ex)
            {
                _logService.LogError("Günlük otomatik yedekleme sırasında hata: " + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when no timer exists and always returns an already completed task.
        /// </summary>
        public Task StopAutoBackupAsync()
        {
            lock (_lockObject)
            {
                if (_backupTimer != null)
                {
                    _backupTimer.Dispose();
                    _backupTimer = null;
                    // Resetting the flag lets the next StartAutoBackupAsync arm a fresh timer.
                    _isRunning = false;
                    _logService.LogInformation("Otomatik yedekleme zamanlayıcısı durduruldu");
                }
            }
            return Task.CompletedTask;
        }
    }
} 
