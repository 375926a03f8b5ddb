/*
 * Writes timestamped, level-tagged lines to a log file in the temp folder, with writes from Log
 * serialised through a shared write lock. Error records an exception's message and stack trace
 * plus its first inner exception's message. IncludeLogFile copies another file's text between
 * start and end marker lines. Write failures are swallowed inside both writing methods.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Threading;

namespace CommonLibrary
{
    public class Logger
    {
        private static string _logFilePath;
        /// <summary>
        /// The stored name is always combined with the temp folder. An empty or null value falls
        /// back to the default name, and a rooted value wins because Path.Combine returns it
        /// unchanged.
        /// </summary>
        public static string LogFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_logFilePath))
                {
                    _logFilePath = $"CAMUtilLog.log";
                }

                return Path.Combine(Path.GetTempPath(), _logFilePath);
            }
            set
            {
                _logFilePath = value;
            }
        }
        public enum LogMessageLevel
        {
            Info,
            Error
        }

        private static readonly ReaderWriterLockSlim ReadWriteLock = new ReaderWriterLockSlim();

        public static void Error(Exception e)
        {
            // Message and stack trace are joined without a separator. Only one level of inner
            // exception is logged, and only its message.
            Log(e.Message + e.StackTrace, LogMessageLevel.Error);

            var innerException = e.InnerException;

            if (innerException != null)
            {
                Log("InnerException: " + innerException.Message, LogMessageLevel.Error);
            }

        }

        public static void Log(string message, LogMessageLevel messageLevel = LogMessageLevel.Info)
        {
            try
            {
                ReadWriteLock.EnterWriteLock();

                // A line looks like "[short date short time] [Error] text" followed by a newline,
                // using the current culture's short formats.
                message = $"[{DateTime.Now.ToShortDateString()}" +
                    $" {DateTime.Now.ToShortTimeString()}]" +
                    $" [{messageLevel}] {message}" +
                    $"{Environment.NewLine}";

                if (!File.Exists(LogFilePath))
                {
                    File.WriteAllText(LogFilePath, message);
                }
                else
                {
                    File.AppendAllText(LogFilePath, message);
                }
            }
            catch
            {

            }
            finally
            {
                ReadWriteLock.ExitWriteLock();
            }
        }

        public static void IncludeLogFile(string fileName, bool isLogsExtended, LogMessageLevel messageLevel = LogMessageLevel.Info)
        {
            try
            {
                string text;

                try
                {
                    text = File.ReadAllText(fileName);
                }
                catch (Exception e)
                {
                    // A read failure does not abort: the error text itself is included in place of
                    // the file's contents.
                    text = $"FAILED TO READ {fileName}: {e.Message}";
                }

                var startLogInclude = $"[{DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}] [{messageLevel}] Start including {fileName}{Environment.NewLine}";

                var endLogInclude = $"[{DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}] [{messageLevel}] End including {fileName}{Environment.NewLine}";

                // Unless extended logs are requested, text over 100000 characters keeps its first
                // 100000 and gains a trimmed notice.
                if (!isLogsExtended && text.Length > 100000)
                {
                    text = text.Substring(0, 100000);
                    text += Environment.NewLine + "log file is too long, trimmed" + Environment.NewLine;
                }

                // Start marker, body and end marker are written as three separate file operations.
                if (!File.Exists(LogFilePath))
                {
                    File.WriteAllText(LogFilePath, startLogInclude);
                }
                else
                {
                    File.AppendAllText(LogFilePath, startLogInclude);
                }

                if (!File.Exists(LogFilePath))
                {
                    File.WriteAllText(LogFilePath, text);
                }
                else
                {
                    File.AppendAllText(LogFilePath, text);
                }

                if (!File.Exists(LogFilePath))
                {
                    File.WriteAllText(LogFilePath, endLogInclude);
                }
                else
                {
                    File.AppendAllText(LogFilePath, endLogInclude);
                }

            }
            catch { }
        }

    }
}
