using System.IO;

namespace ProjectsLib.Common
{
    /// <summary>
    /// The program's log: CommonLibrary's logger (Log, Error, LogMessageLevel), which the window
    /// empties with Clear when it opens.
    /// </summary>
    public class Logger : CommonLibrary.Logger
    {
        public static void Clear()
        {
            try
            {
                File.WriteAllText(LogFilePath, "");
            }
            catch
            {
                // As in Log, a log that can't be written must not stop the program.
            }
        }
    }
}
