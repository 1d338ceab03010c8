/*
 * Declares the logging contract that the tile and its dialogs use, with information, warning and
 * error levels, each taking a plain string.
 */
namespace BoruSatisProgrami.Services;

public interface ILogService
{
    void LogInformation(string message);
    void LogWarning(string message);
    void LogError(string message);
}
