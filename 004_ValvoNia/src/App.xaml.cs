/*
 * Starts the uploader from a JSON parameters file and keeps one running instance, with a shared
 * task list in the temp folder. Application_Startup reads the arguments and the optional culture
 * switch, then loads InputParameters. The first instance creates an empty list file, writes its
 * validated tasks to it and opens MainWindow. A later instance reads that file, adds only the
 * tasks not already in it, rewrites it and shuts down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.IO.Pipes;

using ValvoNia.Controller;
using ValvoNia.Controller.Log;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValvoNia
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Parameterless callback run by ExceptError.
		/// </summary>
		public delegate void Proc();
		/// <summary>
		/// Default server address; Application_Startup replaces it only in the first instance, and
		/// only when the parameters give a non-empty ServerURL.
		/// </summary>
		public static string ServerURL { get; set; } = "https://webservices.uploader.example";
		/// <summary>
		/// Returns args[0] as the parameters file path, or null with a shutdown request when there
		/// are no arguments. args[1] may select the thread and localization culture as "/lcid=1033"
		/// or "/lng=de-DE".
		/// </summary>
		private string CheckArguments(string[] args)
		{
			if (args.Length == 0)
			{
				Logger.Log("Argument length is not one. Close", LogMessageLevel.Info);
				Current.Shutdown();
				return null;
			}
			// A missing file only requests shutdown and still returns the path; GetInputParameters
			// then yields null and Application_Startup stops.
			string uploadingFileListPath = args[0];
			if (!File.Exists(uploadingFileListPath))
			{
				Logger.Log("File with uploading file list is not exists", LogMessageLevel.Info);
				Current.Shutdown();
			}
			if (args.Length > 1)
			{
				if (args[1].Contains("/lcid="))
				{
					CultureInfo defaultCulture = Thread.CurrentThread.CurrentCulture;
					CultureInfo CurrentCulture = null;
					try
					{
						string lcid = args[1].Replace("/lcid=", "");
						Logger.Log($"selected TelbeRa LCID = {lcid}", LogMessageLevel.Info);
						if (int.TryParse(lcid, out int lcidInt))
						{
							// For "/lcid=1033", "1033" parses to 1033 and gives the English
							// (United States) culture.
							CurrentCulture = new CultureInfo(lcidInt);
							// A culture whose English name contains "Unknown" is dropped, so the
							// lines below fall back to the thread's culture.
							if (CurrentCulture != null && CurrentCulture.EnglishName.Contains("Unknown"))
								CurrentCulture = null;
							else
								Logger.Log($"Change lang culture = {CurrentCulture.EnglishName}", LogMessageLevel.Info);
						}
					}
					catch (Exception ex)
					{
						Logger.Error(ex);
					}
					// A parse failure, a rejected LCID or a caught exception leaves CurrentCulture
					// null, so the previous culture is set back.
					Thread.CurrentThread.CurrentCulture = CurrentCulture ?? defaultCulture;
					Thread.CurrentThread.CurrentUICulture = CurrentCulture ?? defaultCulture;
					ValvoNiaLocalization.Localization.SetLocalizationCulture(CurrentCulture ?? defaultCulture);
				}
				else if (args[1].Contains("/lng="))
				{
					string lng = args[1].Replace("/lng=", "");
					Logger.Log($"selected lng is {lng}", LogMessageLevel.Info);
					// This branch has no try/catch, so a name that CultureInfo rejects is thrown
					// out of CheckArguments.
					CultureInfo CurrentCulture = new CultureInfo(lng);
					if (CurrentCulture != null && !CurrentCulture.EnglishName.Contains("Unknown"))
					{
						Thread.CurrentThread.CurrentCulture = CurrentCulture;
						Thread.CurrentThread.CurrentUICulture = CurrentCulture;
						ValvoNiaLocalization.Localization.SetLocalizationCulture(CurrentCulture);
					}
				}
			}
			return uploadingFileListPath;
		}

		/// <summary>
		/// Returns null when the path is null or the file does not exist.
		/// </summary>
		private static Model.InputParameters GetInputParameters(string inputParametersPathArg)
		{
			Model.InputParameters inputParameters = null;
			if (File.Exists(inputParametersPathArg))
			{
				string jsonString = File.ReadAllText(inputParametersPathArg,UnicodeEncoding.UTF8);
				inputParameters = JsonConvert.DeserializeObject<Model.InputParameters>(jsonString);
			}
			return inputParameters;
		}
		public static void ShutDown()
		{
			// Ends the process at once with exit code 0, unlike Current.Shutdown, which returns to
			// the caller.
			Environment.Exit(0);
		}
		/// <summary>
		/// Runs proc and logs, then swallows, any exception with the failing method's name.
		/// </summary>
		public static void ExceptError(Proc proc)
		{
			try
			{
				proc();
			}catch(Exception e)
			{
				Logger.Log(e.Message + " caused by" + proc.Method.Name, LogMessageLevel.Info);
			}
		}
		/// <summary>
		/// True when any other process has the same name as this one; the caller uses this to tell
		/// the first instance from a later one.
		/// </summary>
		private bool AlreadyStarted()
		{
			var current = Process.GetCurrentProcess();
			foreach (var process in Process.GetProcessesByName(current.ProcessName))
			{
				if (process.Id != current.Id)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The first instance creates the temp folder and empties the list file; later instances
		/// only check that both exist. Each failure requests shutdown, and the path is still
		/// returned.
		/// </summary>
		private string CheckUploadingFileListPath(bool firstInstance)
		{
			string tempFolder = Path.GetTempPath() + Model.PublicConstants.UPLOADING_FILE_LIST_TEMP_FOLDER;
			if (firstInstance)
			{
				try
				{
					Directory.CreateDirectory(tempFolder);
				}
				catch (Exception ex)
				{
					Logger.Log("Create temp folder error", LogMessageLevel.Info);
					Logger.Error(ex);
					Current.Shutdown();
				}
			}
			if (!Directory.Exists(tempFolder))
			{
				Logger.Log("Temp folder is not exists", LogMessageLevel.Info);
				Current.Shutdown();
			}
			string tempFilePath = tempFolder + Model.PublicConstants.UPLOADING_FILE_LIST_NAME;
			if (firstInstance)
			{
				try
				{
					File.WriteAllText(tempFilePath, string.Empty, UnicodeEncoding.UTF8);
				}
				catch (Exception ex)
				{
					Logger.Log("Copy file with uploading file list to temp folder error", LogMessageLevel.Info);
					Logger.Error(ex);
					Current.Shutdown();
				}
			}

			if (!File.Exists(tempFilePath))
			{
				Logger.Log("File with uploading file list is not found. Close", LogMessageLevel.Info);
				Current.Shutdown();
			}
			return tempFilePath;
		}
		/// <summary>
		/// Builds the same path that CheckUploadingFileListPath returns.
		/// </summary>
		public static string GetTempFilePath()
		{
			return Path.GetTempPath() + Model.PublicConstants.UPLOADING_FILE_LIST_TEMP_FOLDER + Model.PublicConstants.UPLOADING_FILE_LIST_NAME;
		}
		public static List<Model.UploadingTask> GetUploadTaskList(Model.InputParameters inputParameters)
		{
			return ValidateUploadingFileList(inputParameters.UploadTaskList);
		}
		/// <summary>
		/// A missing list file gives an empty list instead of an error.
		/// </summary>
		public static List<Model.UploadingTask> GetUploadTaskList(string uploadingFileListPath)
		{
			List<Model.UploadingTask> UploadingTaskList = new List<Model.UploadingTask>();
			if (File.Exists(uploadingFileListPath))
			{
				string jsonString = File.ReadAllText(uploadingFileListPath, UnicodeEncoding.UTF8);
				List<Model.UploadingTask> inputUploadTaskList = JsonConvert.DeserializeObject<List<Model.UploadingTask>>(jsonString);
				UploadingTaskList = ValidateUploadingFileList(inputUploadTaskList);
			}
			return UploadingTaskList;
		}
		/// <summary>
		/// Keeps only tasks with a supported application and an existing file, in input order. A
		/// task whose check throws is logged and left out.
		/// </summary>
		private static List<Model.UploadingTask> ValidateUploadingFileList(List<Model.UploadingTask> inputUploadingFileList)
		{
			List<Model.UploadingTask> uploadingFileList = new List<Model.UploadingTask>();
			foreach (Model.UploadingTask uploadingTask in inputUploadingFileList)
			{
				try
				{
					if (Model.SupportedApplications.ConstainsSupportedApp(uploadingTask))
					{
						if (File.Exists(uploadingTask.FilePath))
						{
							if (uploadingTask.Hash == null || uploadingTask.Hash.Length == 0)
							{
								// A null or empty hash is filled with the file's MD5.
								uploadingTask.Hash = Utils.Common.CalculateMD5(uploadingTask.FilePath);
							}
							uploadingFileList.Add(uploadingTask);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			}
			return uploadingFileList;
		}
		/// <summary>
		/// Keeps each new task that has no EqualsUploading match in the current list. New tasks are
		/// not compared with each other, so repeats inside newUploadTaskList all remain.
		/// </summary>
		private List<Model.UploadingTask> CheckUploadTaskListForDuplicate(List<Model.UploadingTask> newUploadTaskList, List<Model.UploadingTask> currentUploadTaskList)
		{
			Logger.Log("CheckUploadTaskListForDuplicate", LogMessageLevel.Info);
			Logger.Log($"newUploadTaskList count={ newUploadTaskList.Count}", LogMessageLevel.Info);
			Logger.Log($"currentUploadTaskList count={ currentUploadTaskList.Count}", LogMessageLevel.Info);
			List<Model.UploadingTask> uniqueNewTasks = new List<Model.UploadingTask>();
			foreach (Model.UploadingTask newUploadingTask in newUploadTaskList)
			{
				bool foundDuplicate = false;
				foreach(Model.UploadingTask curUploadingTask in currentUploadTaskList)
				{
					if (curUploadingTask.EqualsUploading(newUploadingTask))
					{
						foundDuplicate = true;
						Logger.Log($"foundDuplicate {newUploadingTask.ToString()} for {curUploadingTask.ToString()}", LogMessageLevel.Info);
						break;
					}
				}
				if(!foundDuplicate)
				{
					Logger.Log($"new unique task: {newUploadingTask.ToString()}", LogMessageLevel.Info);
					uniqueNewTasks.Add(newUploadingTask);
				}
			}
			Logger.Log($"return new unique tasks count: {uniqueNewTasks.Count}", LogMessageLevel.Info);
			return uniqueNewTasks;
		}
		/// <summary>
		/// With a null new list this only serializes the current list, which is how the first
		/// instance writes its starting tasks. Otherwise the unique new tasks are appended to
		/// currentUploadTaskList itself before it is written.
		/// </summary>
		private void AddNewTaskListToCurrentTaskList(List<Model.UploadingTask> newUploadTaskList, List<Model.UploadingTask> currentUploadTaskList, string currentFilePath)
		{
			if (newUploadTaskList != null)
			{
				newUploadTaskList = CheckUploadTaskListForDuplicate(newUploadTaskList, currentUploadTaskList);
				currentUploadTaskList.AddRange(newUploadTaskList);
			}
			try
			{
				var s = JsonConvert.SerializeObject(currentUploadTaskList);
				Logger.Log("write new tasks to file: " + s, LogMessageLevel.Info);
				// A failed write is logged and the file keeps its previous content.
				File.WriteAllText(currentFilePath, s, UnicodeEncoding.UTF8);
			}
			catch(Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// A null path from CheckArguments also gives null parameters here.
			Model.InputParameters inputParameters = GetInputParameters(CheckArguments(e.Args));
			if (inputParameters == null)
			{
				Current.Shutdown();
				return;
			}
			if (!AlreadyStarted())
			{
				Logger.Log("Start first program instance.", LogMessageLevel.Info);
				if (inputParameters.ServerURL != null && inputParameters.ServerURL.Length > 0)
				{
					ServerURL = inputParameters.ServerURL;
				}
				// Must come before the write below, because it creates the folder and truncates
				// any list left in the file.
				string currentUploadingFileListPath = CheckUploadingFileListPath(true);
				List<Model.UploadingTask> inputUploadTaskList = GetUploadTaskList(inputParameters);
				AddNewTaskListToCurrentTaskList(null, inputUploadTaskList, currentUploadingFileListPath);
				// The window is built with the same list that was just written to the temp file.
				MainWindow MainWindow = new MainWindow(inputUploadTaskList);
				return;
			}
			else
			{
				Logger.Log("Another program instance found.", LogMessageLevel.Info);
				string currentUploadingFileListPath = CheckUploadingFileListPath(false);
				// Reads what the running instance, or earlier secondary launches, wrote to the
				// shared file.
				List<Model.UploadingTask> currentUploadTaskList = GetUploadTaskList(currentUploadingFileListPath);
				List<Model.UploadingTask> newUploadTaskList = GetUploadTaskList(inputParameters);
				AddNewTaskListToCurrentTaskList(newUploadTaskList, currentUploadTaskList, currentUploadingFileListPath);
				Logger.Log("Found another started copy. Close", LogMessageLevel.Info);
				Current.Shutdown();
			}
		}
	}
}
