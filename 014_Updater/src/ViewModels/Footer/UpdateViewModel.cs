/*
 * Drives the update footer. CheckUpdates asks ModuleService whether an update exists and builds a
 * single module entry from the remote metadata and the installed version. It then publishes
 * version info and writes a release-notes file, and each step announces itself through
 * WeakReferenceMessenger. The Start command checks free disk space, hands the module list to
 * DownloadViewModel, and switches to the download view. When no update is needed or any step
 * fails, the error view is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using static CommonLibrary.Logger;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Updater.Services;

namespace Updater.ViewModels.Footer;

public partial class UpdateViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly Settings _settings;
    private readonly DownloadViewModel _downloadViewModel;
    private readonly NavigationService<DownloadViewModel> _downloadingView;
    private readonly NavigationService<ErrorViewModel> _errorView;
    private readonly ModuleService _moduleService;
    private readonly RegistryService _registryService;
    /// <summary>
    /// CheckUpdates fills this list, and StartDownloading passes the same list to
    /// DownloadViewModel, so its entries later receive their FullPath during the download.
    /// </summary>
    private List<ModuleToUpdate> _modulesToUpdate = new List<ModuleToUpdate>();
    [ObservableProperty] private string _updateButtonText = "";
    [ObservableProperty] private string _cancelButtonText = "";
    /// <summary>
    /// This stays false until SetVersionInfo runs after a successful update check.
    /// </summary>
    [ObservableProperty] private bool _isUpdateButtonEnabled;

    public UpdateViewModel(ILogger logger, IOptions<Settings> settings,
        DownloadViewModel downloadViewModel, NavigationService<DownloadViewModel> downloadingView,
        NavigationService<ErrorViewModel> errorView, ModuleService moduleService,
        RegistryService registryService)
    {
        _logger = logger;
        _settings = settings.Value;
        _downloadViewModel = downloadViewModel;
        _downloadingView = downloadingView;
        _errorView = errorView;
        _moduleService = moduleService;
        _registryService = registryService;
        _updateButtonText = _settings.UpdateButtonText;
        _cancelButtonText = _settings.CancelButtonText;
    }

    public async Task CheckUpdates()
    {
        try
        {
            var isNeedUpdate = await _moduleService.GetNeedUpdate();

            // When no update is needed, the same error view used for failures is shown.
            if (isNeedUpdate == false)
            {
                _logger.Log("No need to update the application", LogMessageLevel.Info);
                _errorView.Navigate();
                return;
            }

            var remoteModule = await _moduleService.GetRemoteModule();

            // Clearing first keeps a repeated check from adding a second entry.
            _modulesToUpdate.Clear();

            // This joins the remote metadata with the installed version and timestamp to make the
            // one module to update.
            _modulesToUpdate.Add(new ModuleToUpdate
            {
                Name = remoteModule.Name,
                Version = remoteModule.Version,
                OldVersion = _moduleService.GetInstalledVersion(),
                Url = remoteModule.Url,
                Size = remoteModule.Size,
                ExtractedSize = remoteModule.ExtractedSize,
                Hash = remoteModule.Hash,
                TimestampStr = remoteModule.TimestampStr,
                OldTimestamp = _moduleService.GetInstalledTimestamp()
            });

            SetVersionInfo();
            ExportReleaseNotesFile();
        }
        catch (Exception ex)
        {
            _logger.Log("Failed to get need update application", LogMessageLevel.Info);
            _logger.Error(ex);
            _errorView.Navigate();
        }
    }

    /// <summary>
    /// Prefers a module named main, compared ignoring case, and otherwise falls back to the first
    /// entry. First throws on an empty list, but CheckUpdates adds an entry before calling this
    /// method.
    /// </summary>
    private void SetVersionInfo()
    {
        var versionInfo = new VersionInfo();

        var mainModule = _modulesToUpdate.FirstOrDefault(x =>
            string.Equals(x.Name, "main", StringComparison.OrdinalIgnoreCase));

        if (mainModule != null)
        {
            versionInfo.CurrentVersion = mainModule.OldVersion;
            versionInfo.UpdateVersion = mainModule.Version;
            versionInfo.LastUpdate = mainModule.OldTimestamp;
        }
        else
        {
            var firstModule = _modulesToUpdate.First();
            versionInfo.CurrentVersion = firstModule.OldVersion;
            versionInfo.UpdateVersion = firstModule.Version;
            versionInfo.LastUpdate = firstModule.OldTimestamp;
        }

        // The update button is enabled only after the version info has been sent to subscribers.
        WeakReferenceMessenger.Default.Send(new VersionInfoChangedMessage(versionInfo));
        IsUpdateButtonEnabled = true;
    }

    /// <summary>
    /// Writes one block per module with its name, its version change and both timestamps. A write
    /// failure is only logged, and the release-notes button message is then not sent.
    /// </summary>
    private void ExportReleaseNotesFile()
    {
        try
        {
            var releaseNoteText = string.Empty;

            foreach (var moduleToUpdate in _modulesToUpdate)
            {
                releaseNoteText += $"{moduleToUpdate.Name}\n{moduleToUpdate.OldVersion} -> {moduleToUpdate.Version}\n" +
                                   $"Old timestamp: {moduleToUpdate.OldTimestamp}\n" +
                                   $"New timestamp^ {moduleToUpdate.TimestampStr}\n\n";
            }

            File.WriteAllText(_settings.ReleaseNotesFilePath, releaseNoteText);
            WeakReferenceMessenger.Default.Send(new ReleaseNotesButtonIsEnabledChangedMessage(true));
        }
        catch (Exception ex)
        {
            _logger.Log("Failed to write text to release notes file, path - " + _settings.ReleaseNotesFilePath,
                LogMessageLevel.Info);
            _logger.Error(ex);
        }
    }

    [RelayCommand]
    private void StartDownloading()
    {
        var checkFreeSpaceResult = CheckFreeSpace();

        if (checkFreeSpaceResult == false)
            return;
        
        // DownloadModules is async void, so this call returns at its first await. Navigation to
        // the download view then happens while the download goes on.
        _downloadViewModel.DownloadModules(_modulesToUpdate);
        _downloadingView.Navigate();
    }

    private bool CheckFreeSpace()
    {
        _logger.Log("Check free space", LogMessageLevel.Info);
        
        // Sizes are in bytes. The download size is checked against the temp folder's drive, and
        // the extracted size against the installed directory's drive.
        var requiredDownloadSize = _modulesToUpdate.Sum(x => x.Size);
        var requiredExtractSize = _modulesToUpdate.Sum(x => x.ExtractedSize);

        var installPath = _registryService.GetInstalledDirectory();
        var downloadDrive = Path.GetPathRoot(Path.GetTempPath());
        var installDrive = Path.GetPathRoot(installPath);

        // On one shared drive, both amounts must fit together. Example: a Size of 300 MB and an
        // ExtractedSize of 700 MB need 1000 MB free on that drive. On separate drives, they need
        // 300 MB on the download drive and 700 MB on the install drive.
        if (string.Equals(downloadDrive, installDrive, StringComparison.OrdinalIgnoreCase))
        {
            var requiredSpace = requiredDownloadSize + requiredExtractSize;
            // Path.GetPathRoot returns a root such as C:\, which has the same form as
            // DriveInfo.Name. First throws if no drive has that exact name.
            var currentFreeSpace = DriveInfo.GetDrives().First(x => x.Name == downloadDrive).TotalFreeSpace;

            if (currentFreeSpace < requiredSpace)
            {
                _logger.Log(
                    $"Not enough space on drive {downloadDrive}, " +
                    $"required - {requiredSpace} bytes, current - {currentFreeSpace} bytes", LogMessageLevel.Info);
                // Sizes are sent in gigabytes with two decimals and an invariant dot. For example,
                // 1610612736 bytes divided by 1024³ gives 1.5, sent as "1.5".
                WeakReferenceMessenger.Default.Send(new DriveSpaceChangedMessage(new DriveSpaceInfo
                {
                    DriveName = downloadDrive,
                    RequiredSpace =
                        Math.Round(requiredSpace / 1024.0 / 1024.0 / 1024.0, 2)
                            .ToString(System.Globalization
                                .CultureInfo.InvariantCulture),
                    TotalFreeSpace =
                        Math.Round(currentFreeSpace / 1024.0 / 1024.0 / 1024.0, 2)
                            .ToString(System.Globalization
                                .CultureInfo.InvariantCulture)
                }));

                return false;
            }
        }
        else
        {
            // The download drive is checked first, and if it is short on space the install drive
            // is not examined.
            var currentFreeSpaceOnDownloadDrive = DriveInfo.GetDrives().First(x => x.Name == downloadDrive).TotalFreeSpace;

            if (currentFreeSpaceOnDownloadDrive < requiredDownloadSize)
            {
                _logger.Log(
                    $"Not enough space on drive {downloadDrive}, " +
                    $"required - {requiredDownloadSize} bytes, current - {currentFreeSpaceOnDownloadDrive} bytes",
                    LogMessageLevel.Info);
                WeakReferenceMessenger.Default.Send(new DriveSpaceChangedMessage(new DriveSpaceInfo
                {
                    DriveName = downloadDrive,
                    RequiredSpace =
                        Math.Round(requiredDownloadSize / 1024.0 / 1024.0 / 1024.0, 2)
                            .ToString(System.Globalization.CultureInfo.InvariantCulture),
                    TotalFreeSpace =
                        Math.Round(currentFreeSpaceOnDownloadDrive / 1024.0 / 1024.0 / 1024.0, 2)
                            .ToString(System.Globalization.CultureInfo.InvariantCulture)
                }));

                return false;
            }

            var currentFreeSpaceOnInstallDrive = DriveInfo.GetDrives().First(x => x.Name == installDrive).TotalFreeSpace;

            if (currentFreeSpaceOnInstallDrive < requiredExtractSize)
            {
                _logger.Log(
                    $"Not enough space on drive {installDrive}, " +
                    $"required - {requiredExtractSize} bytes, current - {currentFreeSpaceOnInstallDrive} bytes",
                    LogMessageLevel.Info);
                WeakReferenceMessenger.Default.Send(new DriveSpaceChangedMessage(new DriveSpaceInfo
                {
                    DriveName = installDrive,
                    RequiredSpace =
                        Math.Round(requiredExtractSize / 1024.0 / 1024.0 / 1024.0, 2)
                            .ToString(System.Globalization.CultureInfo.InvariantCulture),
                    TotalFreeSpace =
                        Math.Round(currentFreeSpaceOnInstallDrive / 1024.0 / 1024.0 / 1024.0, 2)
                            .ToString(System.Globalization
                                .CultureInfo.InvariantCulture)
                }));
                
                return false;
            }
        }

        _logger.Log("Free space has been checked", LogMessageLevel.Info);
        return true;
    }

    [RelayCommand]
    private void CloseApp()
    {
        // Shutdown is run on the UI thread through the dispatcher.
        Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
    }
}
