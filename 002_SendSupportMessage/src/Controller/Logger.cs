using System;
using System.IO;

namespace SendSupportMessage.Controller
{
    /// <summary>
    /// Log informations to console output and to a log file.
    /// </summary>
    public class Logger
    {
        
        
        
        
        /// <summary>
        /// Never assigned, so it holds the enum's default value; every level at or above that
        /// default passes the filter in Log.
        /// </summary>
        private static readonly LogMessageLevel CurrentLevel;
        /// <summary>
        /// Console InfoLevel
        /// </summary>
        /// <param name="Text">Output message</param>
        /// <param name="Level">Loglevel</param>
        public static void Log(string Text, LogMessageLevel Level = LogMessageLevel.Info)

        {
            if (Level >= CurrentLevel)
            {

                string strLevel;
                strLevel = Level.ToString();
                // FFF drops trailing zeros of the milliseconds, so the width varies: 14:05:09.120
                // prints as 14:05:09:12.
                Text = "[" + DateTime.Now.ToString("HH:mm:ss:FFF") + "] " + strLevel + ": " + Text;
                Console.WriteLine(Text);
                WriteToLog(Text);
            }
        }

        private static void WriteToLog(string message)
        {
            try
            {
                // Adds a second, date-based prefix, so each file line carries two timestamps while
                // the console line has one.
                message = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] " + message + Environment.NewLine;
                string LogPath = Path.GetTempPath() + "\\SendSupportMessage.txt";
                // Only a new file is written with UTF-8 explicitly; appends rely on
                // AppendAllText's default encoding.
                if (!File.Exists(LogPath))
                {
                    File.WriteAllText(LogPath, message, System.Text.Encoding.UTF8);
                }
                else
                {
                    File.AppendAllText(LogPath, message);
                }
            }
            catch
            {
                // Doesn't matter, since its only for development purposes.
            }
        }
        /// <summary>
        /// logs the error message
        /// </summary>
        /// <param name="exception"></param>
        public static void Error(Exception exception)
        {
            // Only the message is logged; the stack trace and inner exceptions are dropped.
            Log(exception.Message, LogMessageLevel.Error);
        }
    }
}
