/*
 * Static logger: every event goes to the console with a readable timestamp and, once Initialize
 * has opened a file, to that file as a JSON-style record. Initialize first deletes .log files
 * older than 360 hours from the target directory, then opens a synchronized, auto-flushing writer
 * so that events from several threads can share it. Any failure in Initialize leaves file logging
 * off. UnInifialize closes the writer, after which only console output remains.
 */
using System.Diagnostics;
using System.Text.Json;
namespace SyleVia.App
{
    public static class InpLog
    {
        /// <summary>
        /// Null until Initialize succeeds and again after UnInifialize; WriteToFile skips writing
        /// while it is null.
        /// </summary>
        static TextWriter? file;
        public static void Exception(Exception e)
        {
            AddEvent(InpLogEventType.Exception, $"{e.Message}. {e.StackTrace}");
        }
        public static void Error(String Msg)
        {
            AddEvent(InpLogEventType.Error, Msg);
        }
        public static void Warning(String Msg)
        {
            AddEvent(InpLogEventType.Warning, Msg);
        }
        public static void Info(String Msg)
        {
            AddEvent(InpLogEventType.Info, Msg);
        }
        public static void AddEvent(InpLogEventType eventType, String Msg)
        {
            // The short form fills in the current managed thread id, cut to 16 bits, and a fixed
            // module name.
            AddEvent(eventType, Msg, 
                (UInt16)Thread.CurrentThread.ManagedThreadId,
                "InpCore.dll",
                "");
        }
        public static void AddEvent(InpLogEventType eventType, String Msg,
            UInt16 ThreadID, 
            String SrcModule,
            String SubModule)
        {
            InpLogEvent ev;
            ev.Time = DateTime.Now;
            ev.EventType = eventType;
            ev.Msg = Msg;
            ev.ThreadID = ThreadID;
            ev.SrcModule = SrcModule;
            ev.SubModule = SubModule;

            WriteToConsole(ev);
            WriteToFile(ev);
        }
        static String EventTypeToString(InpLogEventType evt)
        {
            // Values without a case yield an empty type name, which can happen for numeric types
            // passed through from STLogger.
            String ret = "";
            switch (evt)
            {
                case InpLogEventType.Header:
                    ret = "HEADER";
                    break;
                case InpLogEventType.Info:
                    ret = "INFO";
                    break;
                case InpLogEventType.Success:
                    ret = "SUCC";
                    break;
                case InpLogEventType.Warning:
                    ret = "WARN";
                    break;
                case InpLogEventType.Error:
                    ret = "ERROR";
                    break;
                case InpLogEventType.Critical:
                    ret = "CRITICAL";
                    break;
                case InpLogEventType.Exception:
                    ret = "EXCEPT";
                    break;
                case InpLogEventType.Debug:
                    ret = "DEBUG";
                    break;
                case InpLogEventType.Trace:
                    ret = "TRACE";
                    break;
                case InpLogEventType.Done:
                    ret = "DONE";
                    break;
                case InpLogEventType.Custom1:
                    ret = "CUST1";
                    break;
                case InpLogEventType.Custom2:
                    ret = "CUST2";
                    break;
                default:
                    break;
            }
            return ret;
        }
        static void WriteToConsole(InpLogEvent ev)
        {
            String date = ev.Time.ToString("dd-MM-yyyy H:mm:ss.fff ");
            String evtype = EventTypeToString(ev.EventType);
            Console.WriteLine("LOG: " + date + evtype + " " + ev.Msg);
        }
        static void WriteToFile(InpLogEvent ev)
        {
            if (file == null)
                return;
            String date = ev.Time.ToString("dd-MM-yyyy H:mm:ss.fff");
            int ThreadID = ev.ThreadID;
            String SrcModule = ev.SrcModule;
            String SubModule = ev.SubModule;
            String evtype = EventTypeToString(ev.EventType);
            String msg = "";
            // Messages that contain '{' or start with a quote are inserted unchanged as already
            // formatted JSON. Others are serialized as a JSON string, so say "hi" is written as
            // "say \"hi\"".
            if (!String.IsNullOrEmpty(ev.Msg) && (ev.Msg.Contains("{") || ev.Msg.StartsWith('\"')))
            {
                msg = ev.Msg;
            }
            else msg = JsonSerializer.Serialize<String>(ev.Msg);
            // Record keys are DT for time, TID for thread, MID for source module, SMID for
            // sub-module and Event for the type name. The message goes on its own line after a
            // tab.
            var fullStr = $"{{\"DT\": \"{date}\", \"TID\": {ThreadID}, \"MID\": \"{SrcModule}\", \"SMID\": \"{SubModule}\", \"Event\": \"{evtype}\", \"Msg\": {Environment.NewLine}\t{msg}}}";
            // The returned task is not awaited; the writer from Initialize is synchronized and
            // flushes after each write.
            _ = file.WriteLineAsync(fullStr);
        }

        internal static String LogFileName { get; set; }

        internal static void Initialize(String logFileName)
        {
            try
            {
                LogFileName = logFileName;

                // Old files are pruned before the new log is created, so the current run's file is
                // not among them.
                ClearOldFiles();

                var dir = Path.GetDirectoryName(LogFileName);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Any exception while preparing the directory or opening the file leaves file as
                // null.
                file = TextWriter.Synchronized(new StreamWriter(LogFileName) { AutoFlush = true });
            }
            catch
            {
                file = null;
            }
        }

        internal static void UnInifialize()
        {
            if (file != null)
            {
                file.Dispose();
                file = null;
            }
        }

        static void ClearOldFiles()
        {
            try
            {
                var dir = Path.GetDirectoryName(LogFileName);
                if (!Directory.Exists(dir))
                    return;
                // Only *.log files directly in the log directory are checked, by creation time. An
                // error such as a locked file silently ends the sweep.
                var files = Directory.GetFiles(dir, "*.log");
                var dtNow = DateTime.Now;
                var diff = new TimeSpan(360, 0, 0); // 15 days
                for (int i = 0; i < files.Length; i++)
                {
                    var fileName = files[i];
                    var dtBirth = File.GetCreationTime(fileName);
                    //check creation time
                    if (TimeSpan.Compare(dtNow - dtBirth, diff) > 0)
                    {
                        File.Delete(fileName);
                    }
                }
            } 
            catch { }
        }
    }
}
