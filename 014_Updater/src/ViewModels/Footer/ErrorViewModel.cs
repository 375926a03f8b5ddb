/*
 * Drives the error footer: it shows the configured failure and see-logs texts and offers a command
 * that opens the log file in Notepad.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Options;
using Updater.Models;
using static CommonLibrary.Logger;
using Updater.Interfaces;

namespace Updater.ViewModels.Footer;

public partial class ErrorViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly Settings _settings;
    
    [ObservableProperty] private string _failedText = "";
    [ObservableProperty] private string _seeLogsText = "";

    public ErrorViewModel(ILogger logger, IOptions<Settings> settings)
    {
        _logger = logger;
        _settings = settings.Value;
        _failedText = _settings.FailedText;
        _seeLogsText = _settings.SeeLogsText;
    }

    [RelayCommand]
    private void OpenLogFile()
    {
        // A missing log file or a failed Notepad start is only logged, so the command never lets
        // an exception reach the view.
        if (File.Exists(_settings.LogFilePath))
        {
            try
            {
                Process.Start("notepad.exe", _settings.LogFilePath);
            }
            catch (Exception ex)
            {
                _logger.Log("Failed to open log file", LogMessageLevel.Error);
                _logger.Error(ex);
            }
        }
        else
        {
            _logger.Log("Log file not found, path - " + _settings.LogFilePath, LogMessageLevel.Info);
        }
    }
}
