using System;
using System.IO;

namespace LicenseManagerLib.Controller.Log
{
    public enum LogMessageLevel
    {
        Debug,
        Info,
        Error
    }

    /// <summary>
    /// Writes the licence manager's log lines to the console and to LicenseManager.log in the temp folder.
    /// </summary>
    public class Logger
    {
        private static readonly object FileLock = new object();

        public static void Log(string text, LogMessageLevel level = LogMessageLevel.Info)
        {
            text = "[" + DateTime.Now.ToString("dd.MM.yy HH:mm:ss.fff") + "] " + level + ": " + text;
            Console.WriteLine(text);
            try
            {
                lock (FileLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "LicenseManager.log"), text + Environment.NewLine);
                }
            }
            catch
            {
                // A log that can't be written must not stop the program.
            }
        }

        /// <summary>
        /// Details of layout and sign-in steps, logged at Debug level.
        /// </summary>
        public static void ExtendedLog(string text)
        {
            Log(text, LogMessageLevel.Debug);
        }

        public static void Error(Exception exception)
        {
            Log(exception.ToString(), LogMessageLevel.Error);
        }
    }
}
