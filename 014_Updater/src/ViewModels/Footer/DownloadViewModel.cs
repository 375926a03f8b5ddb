/*
 * Downloads each module in the given list into its own folder under the configured modules folder,
 * checks each file's hash, and retries a bad download up to five times. Progress across the whole
 * list is published through CurrentProgress as a percentage of the summed module sizes. The
 * percentage is fed by WebService progress events. When every module passes, the view moves to the
 * close-CAM screen and the list goes to CloseCAMViewModel. The first module that fails ends the
 * run and shows the error view.
 */
using CommonLibrary.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Options;
using System.IO;
using System.Windows.Threading;
using static CommonLibrary.Logger;
using Updater.Interfaces;
using Updater.Models;
using Updater.Services;

namespace Updater.ViewModels.Footer;

public partial class DownloadViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly NavigationService<CloseCAMViewModel> _closeCamView;
    private readonly NavigationService<ErrorViewModel> _errorView;
    private readonly CloseCAMViewModel _closeCamViewModel;
    private readonly ModuleService _moduleService;
    private readonly Settings _settings;
    [ObservableProperty] private string _downloadingText = "";
    /// <summary>
    /// This is a percentage from 0 to 100 of the summed sizes of all modules, rounded to two
    /// decimals.
    /// </summary>
    [ObservableProperty] private double _currentProgress;

    public DownloadViewModel(ILogger logger, IOptions<Settings> settings,
        NavigationService<CloseCAMViewModel> closeCamView, NavigationService<ErrorViewModel> errorView,
        CloseCAMViewModel closeCamViewModel, ModuleService moduleService)
    {
        _settings = settings.Value;
        _logger = logger;
        _closeCamView = closeCamView;
        _errorView = errorView;
        _closeCamViewModel = closeCamViewModel;
        _moduleService = moduleService;
        _downloadingText = _settings.DownloadingText;
    }

    public async void DownloadModules(List<ModuleToUpdate> modulesToUpdate)
    {
        // This sum is the denominator for CurrentProgress. totalDownloaded is the running byte
        // count that the progress handlers below share and update.
        var totalDownloadSize = modulesToUpdate.Sum(x => x.Size);
        var totalDownloaded = 0L;

        try
        {
            foreach (var moduleToUpdate in modulesToUpdate)
            {
                // This holds the bytes of earlier modules, fixed for this iteration so the handler
                // adds this module's reported bytes on top. Example: with two modules of 100 bytes
                // each, a report of 50 during the second gives 100 + 50 = 150 of 200, so 75.
                var delta = totalDownloaded;
                CommonLibrary.Services.WebService.ProgressChanged += totalBytesDownloaded =>
                {
                    totalDownloaded = delta + totalBytesDownloaded;
                    CurrentProgress =
                        Math.Round((double)totalDownloaded / totalDownloadSize * 100, 2);
                };

                try
                {
                    var moduleFolder = Path.Combine(_settings.ModulesFolder, moduleToUpdate.Name);
                    // CreateDirectory does nothing if the folder already exists. FullPath is
                    // stored on the module object so that later steps can find the downloaded
                    // installer.
                    Directory.CreateDirectory(moduleFolder);
                    moduleToUpdate.FullPath = Path.Combine(moduleFolder, _settings.InstallFileName);

                    var currentAttempt = 1;
                    _logger.Log(
                        $"Start downloading module {moduleToUpdate.Name}, url - {moduleToUpdate.Url}, file path - {moduleToUpdate.FullPath}",
                        LogMessageLevel.Info);

                    while (currentAttempt <= 5)
                    {
                        _logger.Log($"Current attempt - {currentAttempt}", LogMessageLevel.Info);
                        // Each attempt sets progress back to where this module began, so bytes
                        // from a rejected download are not counted twice.
                        totalDownloaded = delta;
                        CurrentProgress =
                            Math.Round((double)totalDownloaded / totalDownloadSize * 100, 2);

                        await CommonLibrary.Services.WebService.DownloadFileWithProgressAsync(moduleToUpdate.Url, moduleToUpdate.FullPath);
                        // A matching hash ends the retries and moves on to the next module.
                        if (CompareHashes(moduleToUpdate)) break;
                        
                        // After the fifth mismatch, the bad file is removed and the exception ends
                        // the whole run through the catch blocks below.
                        if (currentAttempt == 5)
                        {
                            File.Delete(moduleToUpdate.FullPath);
                            throw new InvalidOperationException(string.Format(_settings.HashesDontMatchText,
                                moduleToUpdate.Name, 5));
                        }

                        currentAttempt++;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log("Failed to download module " + moduleToUpdate.Name, LogMessageLevel.Error);
                    _logger.Error(ex);
                    // Rethrowing after the module-level log passes control to the outer catch, so
                    // later modules are not attempted.
                    throw;
                }
            }

            // This step is reached only when every module downloaded with a matching hash.
            _closeCamView.Navigate();
            _closeCamViewModel.WaitCAMToClose(modulesToUpdate);
        }
        catch (Exception)
        {
            _logger.Log("Failed to download modules", LogMessageLevel.Info);
            _errorView.Navigate();
        }
    }

    /// <summary>
    /// Hashes the downloaded file with MD5Checker and compares it to the expected hash, ignoring
    /// case. Both values are logged, and the result tells the retry loop whether to stop.
    /// </summary>
    private bool CompareHashes(ModuleToUpdate moduleToUpdate)
    {
        var installedHash = MD5Checker.GetHash(moduleToUpdate.FullPath);
        _logger.Log(
            $"Hashes for module {moduleToUpdate.Name}, " +
            $"computed - {installedHash}, expected - {moduleToUpdate.Hash}", LogMessageLevel.Info);

        if (installedHash.Equals(moduleToUpdate.Hash, StringComparison.InvariantCultureIgnoreCase))
        {
            _logger.Log(
                $"Computed and expected hashes for module {moduleToUpdate.Name} are equals, download next module",
                LogMessageLevel.Info);
            return true;
        }

        _logger.Log("Hashes not equal", LogMessageLevel.Info);
        return false;
    }
}
