/*
 * Copies the running updater executable into the temp folder under a configured name, then closes
 * this app and relaunches that copy with administrator rights, passing "showUI" and the release
 * type. The constructor fills the bound slogan and initialization texts from settings.
 * DownloadLatestExe runs the copy, shutdown and relaunch steps in that order, and CloseApp is
 * exposed as a generated command.
 */
using System;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Updater.Services;

namespace Updater.ViewModels;

public partial class AutoUpdateViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly ProcessService _processService;
    private readonly Settings _settings;

    [ObservableProperty]
    private string _sloganText = string.Empty;

    [ObservableProperty]
    private string _initializationText = string.Empty;

    public AutoUpdateViewModel(ILogger logger,
        IOptions<Settings> settings,
        ProcessService processService)
    {
        _logger = logger;

        _processService = processService;
        _settings = settings.Value;

        // SloganText is a format string whose {0} becomes a line break, so "Update{0}ready" is
        // shown on two lines.
        _sloganText = string.Format(_settings.SloganText, Environment.NewLine);
        _initializationText = _settings.InitializationText;
    }

    public async void DownloadLatestExe(string release_type)
    {
        // The path is built before the try blocks so that the relaunch at the end can use it even
        // when the copy fails.
        var pathExe = Path.Combine(Path.GetTempPath(), _settings.TempExeName);
        try
        {
            _logger.Log("Start downloading latest exe");

            _logger.Log("End of downloading lastest exe, path - " + pathExe);

            try
            {
                _logger.Log("File " + pathExe + " not exists, copy current exe");

                // The same path is split back into folder and file name because
                // CopyCurrentProcessToFolder takes them separately.
                var pathDirectory = Path.GetDirectoryName(pathExe);
                var exeNameWithExtension = Path.GetFileName(pathExe);

                if (pathDirectory == null || exeNameWithExtension == null)
                {
                    _logger.Log("Failed to update updater: incorrect file path $" + pathExe);
                }
                else
                {
                    _processService.CopyCurrentProcessToFolder(pathDirectory, exeNameWithExtension);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // A copy failure requests shutdown here, but execution still goes on to the
                // shutdown and relaunch steps below.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }
        }
        catch (Exception ex)
        {
            _logger.Log("Failed to update updater");
            _logger.Error(ex);
        }

        // Shutdown app
        _logger.Log("Shutdown auto updater exe");
        Application.Current.Dispatcher.Invoke(() =>
        {
            Application.Current.Shutdown();
        });

        // The launch is issued after shutdown has been requested; with release_type "beta" the
        // arguments are "showUI beta".
        _processService.RunProcessAsAdmin(pathExe, "showUI " + release_type);
    }

    /// <summary>
    /// [RelayCommand] generates a bindable CloseAppCommand, and Dispatcher.Invoke runs the shutdown
    /// on the UI thread.
    /// </summary>
    [RelayCommand]
    private void CloseApp()
    {
        Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
    }
}
