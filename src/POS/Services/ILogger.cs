/*
 * Declares plain-text logging at three levels: error, info and warning.
 */
namespace POS.Services
{
    public interface ILogger
    {
        void LogError(string message);
        void LogInfo(string message);
        void LogWarning(string message);
    }
}
