/*
 * Declares an on-demand backup, plus starting and stopping automatic backups.
 */
using System.Threading.Tasks;

namespace BoruSatisProgrami.Services.Interfaces;

public interface IBackupService
{
    Task CreateBackupAsync();
    Task StartAutoBackupAsync();
    Task StopAutoBackupAsync();
}
