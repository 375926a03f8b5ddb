/*
 * Logging contract: leveled messages, exceptions, and inclusion of an MSI log file by path.
 */
using static CommonLibrary.Logger;

namespace Updater.Interfaces
{
    public interface ILogger
    {
        void Log(string message, LogMessageLevel messageLevel = LogMessageLevel.Info);
        void Error(Exception e);
        void IncludeMsiLog(string msiLogFullPath);
    }
}
