/*
 * Receives postprocessor log messages and message-box requests. The constructor opens the message
 * list file, records its name in the shared singleton and registers the instance as Log.Receiver.
 * From then on, each message is prefixed by its type, written under the shared lock and counted.
 * Message boxes are shown through the Win32 API or, in one startup mode, answered with the default
 * button without any window.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using SyleVia.SDK;

namespace SyleVia.App;

internal class PostLogger : IPostprocessingLogReceiver, IDisposable
{
	private StreamWriter? fWriter;

	/// <summary>
	/// The file is overwritten rather than appended to, and AutoFlush writes each line to disk as
	/// soon as it is written.
	/// </summary>
	public PostLogger(string MessageListFileName)
	{
		InpLog.Info("MessageListFileName: " + MessageListFileName);
		this.MessageListFileName = MessageListFileName;
		InpCoreSharedData.Singletone.MessageListFileName = MessageListFileName;
		fWriter = new StreamWriter(MessageListFileName, false, Encoding.UTF8);
		fWriter.AutoFlush = true;
		Log.Receiver = this;
	}

	/// <summary>
	/// The finalizer reuses Dispose, so a logger that was never disposed still detaches itself from
	/// Log.Receiver when it is finalized.
	/// </summary>
	~PostLogger()
	{
		Dispose();
	}

	public void Dispose()
	{
		// The receiver, if it is still this logger, is cleared before the writer is closed so no
		// message arrives for a closed writer. Dispose can run again safely because the writer is
		// set to null.
		if (ReferenceEquals(Log.Receiver, this))
			Log.Receiver = null;
		fWriter?.Dispose();
		fWriter = null;
	}

	public string MessageListFileName { get; private set; }

	public void AddMessage(LogMessageType messageType, string msg)
	{
		// Holding the lock keeps the file write and the MessageCount increment together for any
		// other code that takes the same shared data lock.
		InpCoreSharedData.Singletone.Lock();
		try
		{
			string logStr;
			switch (messageType)
			{
				case LogMessageType.Info:
					logStr = "Info: " + msg;
					break;
				case LogMessageType.Warning:
					logStr = "Warning: " + msg;
					break;
				case LogMessageType.Error:
					logStr = "Error: " + msg;
					break;
				// Message types other than the three above are written without a prefix.
				default:
					logStr = msg;
					break;
			}

			fWriter!.WriteLine(logStr);
			InpLog.Info("Post log msg: " + logStr);
			InpCoreSharedData.Singletone.MessageCount++;
		}
		finally
		{
			InpCoreSharedData.Singletone.Unlock();
		}
	}

	/// <summary>
	/// Returns the button that the default button stands for in the given set; for example,
	/// YesNoCancel with Button3 gives Cancel. A default outside the set, or an unknown set, gives
	/// OK.
	/// </summary>
	private MsgClickedBtn EmulateMessageBox(string message, string caption, MsgType messageType,
		MsgBtnSet buttons, MsgDefBtn defaultButton)
	{
		MsgClickedBtn result;
		switch (buttons)
		{
			case MsgBtnSet.OkCancel:
			{
				result = defaultButton switch
				{
					MsgDefBtn.Button1 => MsgClickedBtn.OK,
					MsgDefBtn.Button2 => MsgClickedBtn.Cancel,
					_ => MsgClickedBtn.OK
				};
				break;
			}
			case MsgBtnSet.Ok:
			{
				result = MsgClickedBtn.OK;
				break;
			}
			case MsgBtnSet.YesNoCancel:
			{
				result = defaultButton switch
				{
					MsgDefBtn.Button1 => MsgClickedBtn.Yes,
					MsgDefBtn.Button2 => MsgClickedBtn.No,
					MsgDefBtn.Button3 => MsgClickedBtn.Cancel,
					_ => MsgClickedBtn.OK
				};
				break;
			}
			case MsgBtnSet.YesNo:
			{
				result = defaultButton switch
				{
					MsgDefBtn.Button1 => MsgClickedBtn.Yes,
					MsgDefBtn.Button2 => MsgClickedBtn.No,
					_ => MsgClickedBtn.OK
				};
				break;
			}
			case MsgBtnSet.AbortRetryIgnore:
			{
				result = defaultButton switch
				{
					MsgDefBtn.Button1 => MsgClickedBtn.Abort,
					MsgDefBtn.Button2 => MsgClickedBtn.Retry,
					MsgDefBtn.Button3 => MsgClickedBtn.Ignore,
					_ => MsgClickedBtn.OK
				};
				break;
			}
			case MsgBtnSet.RetryCancel:
			{
				result = defaultButton switch
				{
					MsgDefBtn.Button1 => MsgClickedBtn.Retry,
					MsgDefBtn.Button2 => MsgClickedBtn.Cancel,
					_ => MsgClickedBtn.OK
				};
				break;
			}
			default:
				result = MsgClickedBtn.OK;
				break;
		}

		return result;
	}

	public MsgClickedBtn MessageBox(string message, string caption, MsgType messageType, MsgBtnSet buttons,
		MsgDefBtn defaultButton)
	{
		MsgClickedBtn result;
		if (CommonFuncs.IsReverseInterpretation && CommonFuncs.DoNotShowWindowsInNonUserStartupMode)
		{
			result = EmulateMessageBox(message, caption, messageType, buttons, defaultButton);
		}
		else
		{
			var handle = Process.GetCurrentProcess().MainWindowHandle;
			// The three enum values are ORed into the Win32 uType argument, and the returned code
			// is cast straight back to MsgClickedBtn.
			var flags = (uint)messageType | (uint)buttons | (uint)defaultButton;
			result = (MsgClickedBtn)MessageBox(handle, message, caption, (int)flags);
		}

		return result;
	}

	[DllImport("User32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Unicode)]
	public static extern int MessageBox(IntPtr h, string m, string c, int type);
}
