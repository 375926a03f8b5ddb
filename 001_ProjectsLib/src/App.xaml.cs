/*
 * Startup code for the WPF application, plus static helpers for the rest of the program. On
 * startup it registers a library theme, reads the command-line arguments (UI language, predefined
 * machine types, startup mode), pins a fixed light theme and cleans the cache. The static helpers
 * run background work while counting running tasks, show MahApps message dialogs on the main
 * window, and switch the UI language by swapping a merged resource dictionary and raising
 * LanguageChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using ControlzEx.Theming;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Theming;
using ProjectsLib.Common;
using ProjectsLib.Model;
using ProjectsLib.Model.Cache;
using ProjectsLib.Properties;
using ProjectsLib.ViewModel;
using static ProjectsLib.Model.DornezoClient;

namespace ProjectsLib;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// RunningTasks counts every task started through RunLongTask that has not finished.
    /// RunningBlockerTasks counts only the ones started with BlockUI true.
    /// </summary>
    private static int RunningTasks, RunningBlockerTasks;

    protected override void OnStartup(StartupEventArgs e)
    {
        // The library theme is registered before any theme change, so that ChangeTheme below can
        // find "Light.TelbeRa17" by name.
        var libTheme = new LibraryTheme(
            new Uri("pack://application:,,,/ProjectsLib;component/Resources/Themes/Theme.xaml"),
            MahAppsLibraryThemeProvider.DefaultInstance);
        ThemeManager.Current.AddLibraryTheme(libTheme);
        base.OnStartup(e);
        // Arguments are read after base startup, so setting Language can already edit
        // Application.Current.Resources.
        CheckArgs(e.Args);
        // With syncing off, the app stops following the OS theme, and the named light theme
        // applied next stays in force.
        ThemeManager.Current.ThemeSyncMode = ThemeSyncMode.DoNotSync;
        ThemeManager.Current.SyncTheme();
        ThemeManager.Current.ChangeTheme(this, "Light.TelbeRa17");
        CacheCleaner.CleanCache();
    }

    /// <summary>
    /// The blocking flag is counted in both the start and finish paths, so each start must be
    /// paired with exactly one finish using the same BlockUI value.
    /// </summary>
    private static void OnLongTaskStart(bool BlockUI)
    {
        RunningTasks++;
        if (BlockUI)
        {
            Logger.Log($"OnLongTaskStart: {BlockUI}", Logger.LogMessageLevel.Info);
        }
        if (BlockUI)
        {
            RunningBlockerTasks++;
        }
    }
    private static void OnLongTaskFinish(bool BlockUI)
    {
        RunningTasks--;
        if (BlockUI) Logger.Log($"OnLongTaskFinish: {BlockUI}", Logger.LogMessageLevel.Info);
        if (BlockUI)
        {
            RunningBlockerTasks--;
        }
    }
    public delegate void LongProc(CancellationToken token);
    public delegate void LongProcWithProgress();
    /// <summary>
    /// Proc runs on the thread pool. Any exception Proc throws is logged and swallowed, so the
    /// returned task still completes normally. Example: with an already-cancelled token and BlockUI
    /// true, both counters go from 0 to 1, Task.Run is cancelled, and the catch brings them back to
    /// 0 before rethrowing.
    /// </summary>
    public static async Task RunLongTask(LongProc Proc, CancellationToken cancellationToken, bool BlockUI = false)
    {
        OnLongTaskStart(BlockUI);
        try
        {
            await Task.Run(() => {
                try
                {
                    // If Proc is null, nothing runs, but the counters are still updated.
                    Proc?.Invoke(cancellationToken);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message, Logger.LogMessageLevel.Error);
                }
            }, cancellationToken);
        }
        catch(OperationCanceledException e)
        {
            Logger.Log($"RunLongTask cancelled: {Proc.Method.Name}",Logger.LogMessageLevel.Info);
            OnLongTaskFinish(BlockUI);
            // The cancellation reaches the caller only after the counters have been restored.
            throw e;
        }
        OnLongTaskFinish(BlockUI);
    }

    /// <summary>
    /// An empty button text keeps MahApps' default caption. Application.Current.MainWindow must be
    /// a MetroWindow, or the cast throws.
    /// </summary>
    public static async Task<MessageDialogResult> ShowMetroMessageBox(string title, string message, MessageDialogStyle messageDialogStyle, string affirmativeBtnText= "", string negativeBtnText = "", string firstAuxiliaryBtnText = "")
    {
        var metroDialogSettings = new MetroDialogSettings
        {
            DefaultButtonFocus = MessageDialogResult.Affirmative
        };
        if(affirmativeBtnText.Length>0)
        {
            metroDialogSettings.AffirmativeButtonText = affirmativeBtnText;
        }
        if (negativeBtnText.Length > 0)
        {
            metroDialogSettings.NegativeButtonText = negativeBtnText;
        }
        if (firstAuxiliaryBtnText.Length > 0)
        {
            metroDialogSettings.FirstAuxiliaryButtonText = firstAuxiliaryBtnText;
        }
        return await DialogManager.ShowMessageAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, title, message, messageDialogStyle, metroDialogSettings);
    }
    public static event EventHandler LanguageChanged;

    /// <summary>
    /// The getter reads the current thread's UI culture. The setter also reloads the language
    /// resources.
    /// </summary>
    public static CultureInfo Language
    {
        get
        {
            return System.Threading.Thread.CurrentThread.CurrentUICulture;
        }
        set
        {
            if (value == null) throw new ArgumentNullException("value");
            // Setting the current culture again does nothing, so no reload happens and no event is
            // raised.
            if (value == Thread.CurrentThread.CurrentUICulture) return;
            System.Threading.Thread.CurrentThread.CurrentUICulture = value;
            var dict = new ResourceDictionary();
            // Only ru-RU has its own dictionary. Any other culture, for example de-DE, loads
            // Resources/lang.xaml.
            if (value.Name == "ru-RU")
            {
                dict.Source = new Uri(String.Format("Resources/lang.{0}.xaml", value.Name), UriKind.Relative);
            }
            else
            {
                dict.Source = new Uri("Resources/lang.xaml", UriKind.Relative);
            }
            // The old language dictionary is found by its source prefix. It is replaced at the
            // same index, so its place among the merged dictionaries, which decides which one wins
            // for a duplicate key, stays the same.
            ResourceDictionary oldDict = (from d in Application.Current.Resources.MergedDictionaries
                                          where d.Source != null && d.Source.OriginalString.StartsWith("Resources/lang.")
                                          select d).FirstOrDefault();
            if (oldDict != null)
            {
                int ind = Application.Current.Resources.MergedDictionaries.IndexOf(oldDict);
                Application.Current.Resources.MergedDictionaries.Remove(oldDict);
                Application.Current.Resources.MergedDictionaries.Insert(ind, dict);
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(dict);
            }
            LanguageChanged?.Invoke(Application.Current, new EventArgs());
        }
    }
    public static StartupMode Mode { get; set; }
    /// <summary>
    /// Each argument has its quotes removed and is matched by substring, and only the first
    /// matching branch runs for it. A failure is logged per argument, so the remaining arguments
    /// are still read.
    /// </summary>
    private void CheckArgs(string[] args)
    {
        Logger.Log("Check startup args",Logger.LogMessageLevel.Info);
        foreach (string arg in args)
        {
            try
            {
                var str = arg.Replace("\"", "");
                if (str.Contains("/slng="))
                {
                    try
                    {
                        var lcid = str.Replace("/slng=", "");
                        Logger.Log("selected TelbeRa LCID = " + lcid, Logger.LogMessageLevel.Info);
                        
                        // A non-numeric value is ignored without a message. Example: "/slng=1049"
                        // gives LCID 1049, which is the ru-RU culture, so the Russian dictionary
                        // is loaded.
                        if (int.TryParse(lcid, out int iCI))
                        {
                            var selectedculture = new CultureInfo(iCI);
                            Logger.Log("Changed culture to " + selectedculture.Name, Logger.LogMessageLevel.Info);
                            // Cultures whose English name contains "Unknown" are rejected, and the
                            // language stays unchanged.
                            if (selectedculture != null && !selectedculture.EnglishName.Contains("Unknown"))
                            {
                                Language = selectedculture;
                            }
                        }
                    } catch(Exception e) { Logger.Error(e);  }
                }
                else if (str.Contains("/lng="))
                {
                    var selectedlng = str.Replace("/lng=", "");
                    Logger.Log("selected lng is " + selectedlng, Logger.LogMessageLevel.Info);
                    // An unknown culture name throws, and the outer catch logs it.
                    var selectedculture = new CultureInfo(selectedlng);
                    if (selectedculture != null && !selectedculture.EnglishName.Contains("Unknown"))
                    {
                        Language = selectedculture;
                    }
                }
                else if (str.Contains("/machinetypes="))
                {
                    var machinetypes = str.Replace("/machinetypes=", "");
                    Logger.Log("selected machinetypes is " + machinetypes, Logger.LogMessageLevel.Info);
                    // Empty entries are dropped, and "robot" in any letter case becomes "Robot
                    // 6-Axes". Example: "robot,,Mill" becomes ["Robot 6-Axes", "Mill"].
                    PublicConstants.PREDEFINED_MACHINETYPES = machinetypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < PublicConstants.PREDEFINED_MACHINETYPES.Length; i++)
                    {
                        if (PublicConstants.PREDEFINED_MACHINETYPES[i].ToLower().Equals("robot"))
                        {
                            PublicConstants.PREDEFINED_MACHINETYPES[i] = "Robot 6-Axes";
                            Logger.Log("changed robot to Robot 6-Axes", Logger.LogMessageLevel.Info);
                        }
                    }
                }
                else if (str.Contains("/tuner"))
                {
                    // Mode is overwritten by each matching argument, so the last of /tuner or /cam
                    // wins.
                    Mode = StartupMode.Tuner;
                    Logger.Log($"Startup mode changed to {Mode}", Logger.LogMessageLevel.Info);
                }
                else if (str.Contains("/cam"))
                {
                    Mode = StartupMode.CAM;
                    Logger.Log($"Startup mode changed to {Mode}", Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e) { Logger.Error(e); }
        }
    }
}
