/*
 * Restarts the Tuner application after an update. It may first send statistics, then waits two
 * seconds. It then either shuts this app down and starts the Tuner executable directly, or
 * launches it through a hidden, delayed cmd.exe call and exits. The executable path comes from
 * RegistryService, and the isMutexReleased flag picks the route.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;
using Microsoft.Extensions.Options;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using static CommonLibrary.Logger;
using Updater.Interfaces;
using Updater.Models;
using Updater.Services;

namespace Updater.ViewModels.Footer;

public partial class RestartViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly RegistryService _registryService;
    private readonly WebService _webService;

    [ObservableProperty] private string _restartText;

    public RestartViewModel(ILogger logger, IOptions<Settings> settings,
        RegistryService registryService, WebService webService)
    {
        _logger = logger;
        _registryService = registryService;
        _webService = webService;
        _restartText = string.Format(settings.Value.RestartText, settings.Value.ProductCaption);
    }

    public async void RestartTuner(ModuleToUpdate mainModule, bool isMutexReleased)
    {
        // Statistics are sent only when the office check returns false and a main module is given.
        if (await _webService.InsideOfficeCheck() == false)
        {
            if (mainModule != null)
            {
                await _webService.SendInfoForStatistics(mainModule);
            }
        }

        await Task.Delay(2000);
        var tunerExePath = _registryService.GetTunerExePath();
        try
        {
            if (isMutexReleased)
            {
                // Shutdown is run on the UI thread through the dispatcher, and the Tuner is then
                // started directly from the registry path.
                Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
                
                Process.Start(tunerExePath);
            }
            else
            {
                // The path goes inside double quotes on a cmd.exe command line. There a quote
                // would end the quoting and a percent sign would be read as variable expansion, so
                // such paths are refused and nothing is started.
                if (tunerExePath != null && tunerExePath.IndexOfAny(new[] { '"', '%' }) >= 0)
                {
                    _logger.Log("Invalid Tuner exe path - " + tunerExePath, LogMessageLevel.Info);
                    return;
                }

                // cmd waits three seconds and then runs the Tuner, which leaves time for
                // Environment.Exit below to end this process.
                var processStartInfo = new ProcessStartInfo
                {
                    Arguments = $"/C timeout /t 3 & \"{tunerExePath}\"",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = "cmd.exe"
                };
                
                Process.Start(processStartInfo);

                Environment.Exit(0);
            }
        }
        catch (Exception ex)
        {
            _logger.Log("Failed to start Tuner exe, path - " + tunerExePath, LogMessageLevel.Info);
            _logger.Error(ex);
        }
    }
}
