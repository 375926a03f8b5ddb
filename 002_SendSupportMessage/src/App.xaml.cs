/*
 * Runs a single-instance WPF support window. Startup first parses the command-line switches for
 * the input JSON path, locale ID, mode and theme, and applies the culture and theme. It then loads
 * the JSON into InputParameters, whose non-null values replace the static server URL, name and
 * temp directory. It decides on Russian text from the distribution ID and the locale switch, then
 * builds the MainWindow. On exit it stops the window's archiving and removes the generated temp
 * directory. Static helpers run background work behind a progress dialog, show message boxes on
 * the main window and log exceptions from delegates instead of letting them escape.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SendSupportMessage.Controller;
using SendSupportMessage.Model;
using SendSupportMessage.Utils;
using SendSupportMessageLocalization;
using MahApps.Metro.Controls.Dialogs;
using Application = System.Windows.Application;

namespace SendSupportMessage
{
    public partial class App : Application
    {
        /// <summary>
        /// Chosen by the /mode= switch. SendSupportMessage stays in force when the switch is
        /// missing or holds any other value.
        /// </summary>
        public enum AppMode
        {
            SendSupportMessage,
            RequestPostprocessor,
            CrashReport
        }

        /// <summary>
        /// Set only from the input JSON. While it is null, DeleteTempFolder does nothing. It is
        /// static because both the static ShutDown and the Exit handler delete it.
        /// </summary>
        private static string GeneratedTempDir;

        private AppMode ApplicationMode = AppMode.SendSupportMessage;

        /// <summary>
        /// Compared with the parsed /lcid= value. A match sets IsRussianLanguagePassed, which
        /// Application_Startup combines with an English distribution ID to pick Russian text.
        /// </summary>
        private const int RUSSIANLANGUAGECODE = 1049;
        /// <summary>
        /// Both defaults are replaced only by non-null values read from the input JSON at startup.
        /// </summary>
        public static string CAM_NAME { get; set; } = "CAM";
        public static string ServerURL { get; set; } = "https://webservices.example";
        private bool IsRussianLanguagePassed = false;
        public static bool IsUserLoggedInEmailFromCAMDomain = false;
        public static CultureInfo AppCultureInfo { get; set; } = null;
        private MainWindow mainWindow;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Arguments must be parsed first, because they supply the JSON path, the mode and
            // IsRussianLanguagePassed that the rest of startup reads. The culture and theme are
            // also applied before the instance check.
            string inputParametersPath = CheckArguments(e.Args);
            if (!AlreadyStarted())
            {
                Logger.Log("Start first program instance.", LogMessageLevel.Info);
                InputParameters inputParameters = GetInputParameters(inputParametersPath);
                Logger.Log("Input parameters: " + inputParameters, LogMessageLevel.Info);
                bool useRussianText = false;
                if (inputParameters != null)
                {
                    if (inputParameters.ServerURL != null)
                    {
                        ServerURL = inputParameters.ServerURL;
                    }
                    if (inputParameters.CAMName != null)
                    {
                        CAM_NAME = inputParameters.CAMName;
                    }
                    if (inputParameters.GeneratedTempDir != null)
                    {
                        GeneratedTempDir = inputParameters.GeneratedTempDir;
                    }                    
                    if (inputParameters.DistribID != null )
                    {
                        // The comparison is case-insensitive through ToLower. For example,
                        // DistribID "EN" with /lcid=1049 gives "en" and the Russian flag, so the
                        // text is Russian. "en" with /lcid=1033 gives English. Any of the three ru
                        // IDs gives Russian regardless of the locale.
                        if (inputParameters.DistribID.ToLower().Equals("ru")
                            || inputParameters.DistribID.ToLower().Equals("ru_dornezo")
                            || inputParameters.DistribID.ToLower().Equals("ru_robot")
                            || (   ( inputParameters.DistribID.ToLower().Equals("en") || inputParameters.DistribID.ToLower().Equals("en_dornezo") )
                                && IsRussianLanguagePassed)
                            )
                        {
                            useRussianText = true;
                        }
                    }
                }

                // A crash report is only useful when it can be sent, so the app closes here before
                // any window is created if the API check fails.
                if (ApplicationMode == AppMode.CrashReport && !RequestSender.IsDornezoServerAPIOnline(PublicConstants.UrlApiPublic))
                {
                    Logger.Log("We are offline, can't send crash report", LogMessageLevel.Info);
                    //delete the CAM temp folder when a tech support window application closes
                    Current.Shutdown();
                    return;
                }

                mainWindow = new MainWindow(inputParameters, ApplicationMode, useRussianText);
                mainWindow.Show();
                //focus after rendering window
                mainWindow.Topmost = true;
                // Toggling Topmost on and then off brings the new window to the front without
                // leaving it pinned above other windows.
                mainWindow.Topmost = false;
            }
            else
            {
                Logger.Log("Another program instance found. Close", LogMessageLevel.Info);
                //delete the CAM temp folder when a tech support window application closes
                Current.Shutdown();
            }

            // delete the input parameters json file
            string tempDir = Path.GetTempPath();
            // The JSON is deleted only when it lies under the user's temp path, compared
            // case-insensitively, so an input file from any other location is left in place. This
            // runs for both a first and a second instance.
            if (inputParametersPath != null && inputParametersPath.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    File.Delete(inputParametersPath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Returns null when the path is null or the file does not exist, since File.Exists is
        /// false for both. Malformed JSON makes Newtonsoft.Json throw, and that exception leaves
        /// the method.
        /// </summary>
        private InputParameters GetInputParameters(string inputParametersPathArg)
        {
            InputParameters inputParameters = null;
            if (File.Exists(inputParametersPathArg))
            {
                inputParameters = JsonConvert.DeserializeObject<InputParameters>(System.IO.File.ReadAllText(inputParametersPathArg, Encoding.UTF8));
            }
            return inputParameters;
        }

        /// <summary>
        /// Any other process with the same process name but a different ID counts as a running
        /// instance. Only the name is compared.
        /// </summary>
        private bool AlreadyStarted()
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            var processes = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (var process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each switch is found by substring, and Replace strips every occurrence of its prefix.
        /// Each argument runs inside ExceptError, so a failing switch is logged and the remaining
        /// ones are still parsed. When a switch repeats, the last /input= and the last valid /lcid=
        /// win. SetCulture runs once after the loop.
        /// </summary>
        private string CheckArguments(string[] args)
        {
            string input = null;
            if (args == null || args.Length == 0)
                return input;
            CultureInfo changedCI = null;
            foreach (var cur in args)
            {
                ExceptError(delegate ()
                {
                    if (cur.Contains("/input="))
                    {
                        input = cur.Replace("/input=", "");
                        // A missing file requests shutdown, but parsing continues and the path is
                        // still returned. GetInputParameters then yields null for it.
                        if (!File.Exists(input))
                        {
                            Logger.Log("File with uploading file list is not exists", LogMessageLevel.Info);
                            //delete the CAM temp folder when a tech support window application closes
                            Current.Shutdown();
                        }
                    }
                    else if (cur.Contains("/lcid="))
                    {
                        try
                        {
                            string descr = cur.Replace("/lcid=", "");
                            Logger.Log("selected CAM LCID = " + descr, LogMessageLevel.Info);
                            int code;
                            // Example: "/lcid=1049" sets the Russian flag and builds culture 1049.
                            // "/lcid=abc" fails TryParse and is ignored. An ID the runtime cannot
                            // map throws, and the catch below logs it. A culture whose English
                            // name contains "Unknown" is discarded, so the current culture stays.
                            if (Int32.TryParse(descr, out code))
                            {
                                if (code == RUSSIANLANGUAGECODE)
                                {
                                    IsRussianLanguagePassed = true;
                                }
                                changedCI = new CultureInfo(code);
                                if (changedCI != null && changedCI.EnglishName.Contains("Unknown"))
                                {
                                    changedCI = null;
                                }
                                else
                                {
                                    Logger.Log("Change lang culture = " + changedCI.EnglishName, LogMessageLevel.Info);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e);
                        }
                    }
                    else if (cur.Contains("/mode="))
                    {                        
                        string modeVal = cur.Replace("/mode=", "");
                        Logger.Log("mode is " + modeVal, LogMessageLevel.Info);
                        if (modeVal.ToLower().Equals("postprocessorrequest"))
                        {
                            ApplicationMode = AppMode.RequestPostprocessor;
                        }
                        else if (modeVal.ToLower().Equals("crashreport"))
                        {
                            ApplicationMode = AppMode.CrashReport;
                        }
                    }
                    else if (cur.Contains("/theme="))
                    {
                        string val = cur.Replace("/theme=", "");
                        Logger.Log("theme is " + val, LogMessageLevel.Info);
                        // Only "dark", in any letter case, switches the theme. It registers the
                        // accent dictionary from the app's Resources folder, applies it with the
                        // BaseDark theme, then overrides four brush resources.
                        if (val != null && val.ToLower().Equals("dark"))
                        {
                            string resourceName = "CAMStyleAccentDark";
                            MahApps.Metro.ThemeManager.AddAccent(resourceName, new Uri("pack://application:,,,/SendSupportMessage;component/Resources/" + resourceName + ".xaml"));
                            MahApps.Metro.ThemeManager.ChangeAppStyle(
                                Application.Current,
                                MahApps.Metro.ThemeManager.GetAccent(resourceName),
                                MahApps.Metro.ThemeManager.GetAppTheme("BaseDark"));

                            ChangeBaseColors("BaseColor.TextColor", "#f2f2f2");
                            ChangeBaseColors("BaseColor.HyperLinkRunForeground", "#00cb9a");
                            ChangeBaseColors("BaseColor.HighlightBrushKey", "#454545");
                            ChangeBaseColors("BaseColor.HighlightTextBrushKey", "#454545");


                            Logger.Log("Changed theme to " + resourceName, LogMessageLevel.Info);
                        }
                        else
                        {
                            Logger.Log("Use default Light theme", LogMessageLevel.Info);
                        }
                    }
                });
            }

            SetCulture(changedCI);
            return input;
        }

        private void ChangeBaseColors(string resourceName, string hexColor)
        {
            // A brush is replaced only when the key already resolves in the app's resources. The
            // new brush is stored in the Application's own Resources, where it takes precedence
            // over a value with the same key in a merged dictionary.
            if (TryFindResource(resourceName) != null)
            {
                Resources[resourceName] = new System.Windows.Media.BrushConverter().ConvertFrom(hexColor) as System.Windows.Media.SolidColorBrush;
            }
        }

        private static void SetCulture(CultureInfo changedCI)
        {
            // With a null argument, the thread's current culture is kept but still recorded in
            // AppCultureInfo. The culture, the UI culture and the localization library all end up
            // on the same culture.
            var currentCI = Thread.CurrentThread.CurrentCulture;
            AppCultureInfo = changedCI ?? currentCI;
            Thread.CurrentThread.CurrentCulture = AppCultureInfo;
            Thread.CurrentThread.CurrentUICulture = AppCultureInfo;
            SendSupportMessageLocalization.Localization.SetLocalizationCulture(AppCultureInfo);
        }

        public static void ShutDown(bool delTempFolder)
        {
            // delTempFolder decides whether the temp directory is removed before Environment.Exit
            // ends the process with exit code 0.
            if (delTempFolder)
            {
                DeleteTempFolder();
            }
            Logger.Log("ShutDown", LogMessageLevel.Info);
            Environment.Exit(0);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //if the app was closed prior to completion of the archiving, ensure the archiving is stopped
            mainWindow?.StopCurrentArchiving();

            DeleteTempFolder();
        }

        private static void DeleteTempFolder()
        {
            if (GeneratedTempDir != null)
            {
                try
                {
                    // The delete is recursive. Failures, for example files that are still open,
                    // are logged at Info level and not rethrown.
                    Directory.Delete(GeneratedTempDir, true);
                }
                catch (Exception e)
                {
                    Logger.Log("DeleteTempFolder exception: " + e.Message, LogMessageLevel.Info);
                }
            }
        }

        public delegate void Proc();

        /// <summary>
        /// Shows an indeterminate progress dialog over the main window, which must be a MetroWindow
        /// or the cast throws. proc runs on a thread-pool thread, so it must not touch UI elements
        /// directly. The dialog closes whether proc succeeds or throws. Any exception is rethrown
        /// only after the dialog has closed.
        /// </summary>
        public static async Task RunLongTaskShowDialog(Proc proc, string title, string message)
        {
            Logger.Log("[RunLongTaskShowDialog] Begin", LogMessageLevel.Info);
            ProgressDialogController progressBar = await DialogManager.ShowProgressAsync((MahApps.Metro.Controls.MetroWindow)Current.MainWindow, title, message);
            progressBar.SetIndeterminate();

            Exception exc = null;
            try
            {
                await Task.Run(() => proc.Invoke());
            }
            catch (Exception e)
            {
                exc = e;
            }

            await progressBar.CloseAsync();

            Logger.Log("[RunLongTaskShowDialog] End", LogMessageLevel.Info);
            if (exc != null)
            {
                throw exc;
            }
        }

        public static async Task<MessageDialogResult> ShowMetroMessageBox(string title, string message, MessageDialogStyle messageDialogStyle, string affirmativeBtnText = "", string negativeBtnText = "", string firstAuxiliaryBtnText = "")
        {
            // An empty button text leaves the library's default caption in place, and the
            // affirmative button gets focus by default.
            MetroDialogSettings settings = new MetroDialogSettings() { DefaultButtonFocus = MessageDialogResult.Affirmative };
            if (affirmativeBtnText.Length > 0)
            {
                settings.AffirmativeButtonText = affirmativeBtnText;
            }
            if (negativeBtnText.Length > 0)
            {
                settings.NegativeButtonText = negativeBtnText;
            }
            if (firstAuxiliaryBtnText.Length > 0)
            {
                settings.FirstAuxiliaryButtonText = firstAuxiliaryBtnText;
            }

            // A message longer than 251 characters is cut to its first 250.
            if (message.Length > 251)
            {
                message = message.Substring(0, 250);
            }

            MessageDialogResult result = await DialogManager.ShowMessageAsync((MahApps.Metro.Controls.MetroWindow)Current.MainWindow, title, message, messageDialogStyle, settings);

            return result;
        }

        public static void ExceptError(Proc proc)
        {
            try
            {
                proc();
            }
            catch (Exception ex)
            {
                // The exception is logged with the delegate's method name and then swallowed, so
                // the caller continues as if proc had returned.
                Logger.Log(ex.Message + " caused by" + proc.Method.Name, LogMessageLevel.Info);
            }
        }

        public bool IsRussianLangPassed()
        {
            return IsRussianLanguagePassed;
        }
    }
}
