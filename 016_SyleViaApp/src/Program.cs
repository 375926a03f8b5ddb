/*
 * Holds the application's startup options and fills them from command-line arguments. ParseArgs
 * matches each argument either by prefix or by whole text. A later occurrence of an option
 * overwrites an earlier one, and unrecognized arguments are ignored. When a mode or its required
 * files are missing, it prints the usage text but does not stop or reset anything.
 */
using GeneralUtils.STDefLib;

namespace SyleVia.App;

public class InAppParams
{
	public bool BatchMode;
	public bool CLDViewerMode;
	public string LogsDir;
	public string PostFileName;
	public string PostSettingsFile;
	public bool ServiceMode;
	public string SharedFileName;
	/// <summary>
	/// The constructor gives Token no value, so it stays null unless "-token:" is passed.
	/// </summary>
	public string Token;
	public string CLDataFileName;
	public string StcxFileName;

	public InAppParams()
	{
		BatchMode = false;
		CLDViewerMode = false;
		ServiceMode = false;
		LogsDir = "";
		// Because this default is non-empty, the non-batch usage check fires only when
		// "-sharedfile:" is passed with an empty value.
		SharedFileName = "STInpCore";

		PostFileName = "";
		PostSettingsFile = "";
		StcxFileName = "";
		CLDataFileName = "";
	}

	private void PrintWelcome()
	{
		System.Console.WriteLine("InpCore - CAM postprocessing application");
		System.Console.WriteLine("Input arguments:");
		System.Console.WriteLine("    -batchmode - run for postprocessing in console mode");
		System.Console.WriteLine("    -cldviewermode - run for postprocessing through CLDViewer");
		System.Console.WriteLine("    -servicemode - run for service commands execution");
		System.Console.WriteLine("    -logsdir:directory to save log files");
		System.Console.WriteLine("    -postfile:<Postprocessor file name>");
		System.Console.WriteLine("    -settingsfile:<Postprocessor's Settings.xml file name>");
		System.Console.WriteLine("    -cldfile:<CAM project or CLData file name>");
		System.Console.WriteLine("    -stcxfile:<CAM project .stcx file name>");
		System.Console.WriteLine("    -sharedfile:<Name of a shared memory mapped file to control the application>");
	}

	public void LogArgs(string[] args)
	{
		InpLog.Info("Start arguments");
		for (var i = 0; i < args.Length; i++)
		{
			var arg = args[i];
			InpLog.Info("    arg" + i + "=" + arg);
		}
	}

	public void ParseArgs(string[] args)
	{
		for (var i = 0; i < args.Length; i++)
		{
			var arg = args[i];
			if (arg.StartsWith("-postfile:"))
			{
				// The offset 10 is the length of "-postfile:"; each branch below uses its own
				// prefix length the same way.
				var FileName = STDef.Copy(arg, 10, arg.Length - 10);
				// Quotes are trimmed only when the value starts with one, and Trim then strips
				// them from both ends, so "C:\p.dll" in quotes becomes C:\p.dll.
				if (FileName.StartsWith('"')) FileName = FileName.Trim('"');
				PostFileName = FileName;
			}
			else if (arg.StartsWith("-logsdir:"))
			{
				var FileName = STDef.Copy(arg, 9, arg.Length - 9);
				if (FileName.StartsWith('"')) FileName = FileName.Trim('"');
				LogsDir = FileName;
			}
			else if (arg.StartsWith("-settingsfile:"))
			{
				var FileName = STDef.Copy(arg, 14, arg.Length - 14);
				if (FileName.StartsWith('"')) FileName = FileName.Trim('"');
				PostSettingsFile = FileName;
			}
			else if (arg.StartsWith("-cldfile:"))
			{
				var FileName = STDef.Copy(arg, 9, arg.Length - 9);
				if (FileName.StartsWith('"')) FileName = FileName.Trim('"');
				CLDataFileName = FileName;
			}
			else if (arg.StartsWith("-stcxfile:"))
			{
				var FileName = STDef.Copy(arg, 10, arg.Length - 10);
				if (FileName.StartsWith('"')) FileName = FileName.Trim('"');
				StcxFileName = FileName;
			}
			else if (arg.StartsWith("-sharedfile:"))
			{
				var FileName = STDef.Copy(arg, 12, arg.Length - 12);
				if (FileName.StartsWith('"')) FileName = FileName.Trim('"');
				SharedFileName = FileName;
			}
			else if (STDef.SameText(arg, "-batchmode"))
			{
				BatchMode = true;
			}
			else if (STDef.SameText(arg, "-cldviewermode"))
			{
				CLDViewerMode = true;
			}
			else if (STDef.SameText(arg, "-servicemode"))
			{
				ServiceMode = true;
			}
			else if (arg.StartsWith("-token:"))
			{
				// Unlike the file options, the token keeps any surrounding quotes.
				Token = STDef.Copy(arg, 7, arg.Length - 7);
			}
		}

		// Usage is printed when no mode flag is set, when batch mode lacks the postprocessor or
		// the CLData file, or when a non-batch run has an empty shared file name.
		if (((!BatchMode && !CLDViewerMode && !ServiceMode) ||
		     (BatchMode && (string.IsNullOrEmpty(PostFileName) || string.IsNullOrEmpty(CLDataFileName))) ||
		     (!BatchMode && string.IsNullOrEmpty(SharedFileName))))
		{
			PrintWelcome();
		}
	}
}
