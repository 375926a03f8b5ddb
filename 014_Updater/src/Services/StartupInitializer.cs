/*
 * Runs the updater's startup. It first shuts down if another process with the same name is
 * running, then dispatches on the first command-line argument. "updatesavailable" only checks for
 * updates and exits with the result as its exit code. "updateupdaterfirstshowui" shows a
 * self-update window and downloads the latest executable. "showUI" opens the main update window,
 * first relaunching an elevated copy when the process lacks administrator rights. With no
 * arguments the app shuts down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Updater.ViewModels;
using Updater.ViewModels.Footer;
using Updater.Views;

namespace Updater.Services;

public class StartupInitializer
{
    private readonly ILogger _logger;
    private readonly UpdatesChecker _updatesChecker;
    private readonly AutoUpdateWindow _autoUpdateWindow;
    private readonly AutoUpdateViewModel _autoUpdateViewModel;
    private readonly ProcessService _processService;
    private readonly Settings _settings;
    private readonly MainWindow _mainWindow;
    private readonly NavigationService<UpdateViewModel> _navigationService;
    private readonly UpdateViewModel _updateViewModel;
    private bool _shutdownRequested;

    public StartupInitializer(
        ILogger logger,
        IOptions<Settings> settings,
        UpdatesChecker updatesChecker,
        AutoUpdateWindow autoUpdateWindow,
        AutoUpdateViewModel autoUpdateViewModel,
        MainWindow mainWindow,
        NavigationService<UpdateViewModel> navigationService,
        UpdateViewModel updateViewModel, ProcessService processService)
    {
        _logger = logger;
        _settings = settings.Value;
        _updatesChecker = updatesChecker;
        _autoUpdateWindow = autoUpdateWindow;
        _autoUpdateViewModel = autoUpdateViewModel;
        _processService = processService;
        _mainWindow = mainWindow;
        _navigationService = navigationService;
        _updateViewModel = updateViewModel;
    }

    public async Task Start(string[] args)
    {
        _logger.Log("Start app, folder - " + AppContext.BaseDirectory);
        _logger.Log("Args: " + string.Join(", ", args));
        // A duplicate instance requests shutdown and skips the argument handling below.
        CheckExistingInstances();
        // Application.Shutdown does not end this method, so the flag is what stops execution here.
        if (_shutdownRequested)
        {
            return;
        }

        if (args.Any())
        {
            var email = "rl";
            if (args.Length > 1)
            {
                email = args[1];
            }

            // Mode names are matched case-sensitively, so "showui" falls through to the default
            // branch and is only logged.
            switch (args[0])
            {
                case "updatesavailable":
                    await _updatesChecker.CheckUpdates();
                    break;
                case "updateupdaterfirstshowui":
                    _autoUpdateWindow.Show();
                    _autoUpdateViewModel.DownloadLatestExe(email);
                    break;
                case "showUI":
                    if (!IsAdministrator())
                    {
                        _logger.Log("App is running without admin permissions");
                        
                        var tempExePath = Path.Combine(Path.GetTempPath(), _settings.TempExeName);
                        
                        // The running executable is copied to the temp folder under the configured
                        // name, and that copy is started elevated with the same mode. The elevated
                        // instance therefore runs from outside the installed files.
                        _processService.CopyCurrentProcessToFolder(Path.GetTempPath(), _settings.TempExeName);
                        // Quotes are stripped from the email before it is wrapped in quotes, so it
                        // stays a single argument; a"b becomes "ab".
                        _processService.RunProcessAsAdmin(tempExePath, "showUI \"" + email.Replace("\"", "") + "\"");

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Application.Current.Shutdown();
                        });

                        break;
                    }
                    
                    // The update view is selected and its check completes before the window
                    // appears.
                    _navigationService.Navigate();
                    await _updateViewModel.CheckUpdates();
                    _mainWindow.Show();
                    
                    break;
                default:
                    _logger.Log("Arg not recognized");
                    break;
            }
        }
        else
        {
            _logger.Log("Args are empty");
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Counts running processes with this process's name; exactly one means this is the only
    /// instance. More than one, or any error during the check, sets the flag and shuts the app
    /// down.
    /// </summary>
    private void CheckExistingInstances()
    {
        _logger.Log("Check updater existing instances");
        
        try
        {
            var instances = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (instances.Length == 1)
            {
                _logger.Log("App instance is single");
                return;
            }
            
            _logger.Log("Found existing instances, closing this instance");
        }
        catch (Exception e)
        {
            _logger.Log("Error during updater existing instances check");
            _logger.Error(e);
        }

        _shutdownRequested = true;
        Application.Current.Shutdown();
    }

    private static bool IsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }
}
