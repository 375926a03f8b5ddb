// Stand-in for the STLoggingInterface namespace of the CAM system's COM interop type library: the
// logger that SyleVia.App implements (STLogger) and hands to the CLData reader. The CAM system
// itself is a host program and is not rebuilt here.
namespace STLoggingInterface
{
	/// <summary>Flag values, the same as SyleVia.App's InpLogEventType.</summary>
	public enum TST_LogEventType
	{
		Header = 1 << 0,
		Info = 1 << 1,
		Success = 1 << 2,
		Warning = 1 << 3,
		Error = 1 << 4,
		Critical = 1 << 5,
		Exception = 1 << 6,
		Debug = 1 << 7,
		Trace = 1 << 8,
		Done = 1 << 9,
		Custom1 = 1 << 10,
		Custom2 = 1 << 11
	}

	public struct TST_LogItem
	{
		public TST_LogEventType EventType;
		public string Msg;
		public ushort ThreadID;
		public string SrcModule;
		public string SubModule;
	}

	public interface IST_LogsListener
	{
	}

	public interface IST_Logger
	{
		void Add(TST_LogItem Event);
		bool IsIgnoreExceptionClass(string ExceptionClass);
		bool LogEventIsEnabled(TST_LogEventType EventType);
		void Start();
		void Stop();
		ushort LogLevel { get; set; }
		string LogLevelStr { get; set; }
		string IgnoreExceptionStr { get; set; }
		void RegListener(IST_LogsListener Listener);
		void UnRegListener(IST_LogsListener Listener);
	}
}
