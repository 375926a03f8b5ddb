/*
 * Backs the main window by exposing the navigation store's current view model as the window
 * content and keeping header texts and state in step with messages sent elsewhere. Static labels
 * come from settings in the constructor. Version values, button enablement and the drive space
 * warning arrive through WeakReferenceMessenger handlers, which set generated observable
 * properties so that bindings are notified. The store's change event is relayed as a
 * PropertyChanged for CurrentViewModel.
 */
using System;
using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Updater.Stores;

namespace Updater.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly Settings _settings;
    private readonly NavigationStore _navigationStore;

    /// <summary>
    /// This is a read-only pass-through, so bindings learn of changes only through
    /// OnCurrentViewModelChanged.
    /// </summary>
    public ObservableObject? CurrentViewModel => _navigationStore.CurrentViewModel;

    [ObservableProperty]
    private string _readyToUpdateText = string.Empty;

    [ObservableProperty]
    private string _titleText;

    [ObservableProperty]
    private string _currentVersionText = string.Empty;

    [ObservableProperty]
    private string _currentVersionValue = string.Empty;

    [ObservableProperty]
    private string _updateVersionText = string.Empty;

    [ObservableProperty]
    private string _updateVersionValue = string.Empty;

    [ObservableProperty]
    private string _lastUpdateText = string.Empty;

    [ObservableProperty]
    private string _lastUpdateValue = string.Empty;

    [ObservableProperty]
    private string _releaseNotesText = string.Empty;

    [ObservableProperty]
    private string _freeSpaceWarningText = string.Empty;

    [ObservableProperty]
    private bool _isFreeSpaceWarningTextVisible;

    [ObservableProperty]
    private bool _isCloseButtonEnable = true;

    [ObservableProperty]
    private bool _isReleaseNotesButtonEnable;

    public MainWindowViewModel(
        ILogger logger,
        IOptions<Settings> settings,
        NavigationStore navigationStore)
    {
        _logger = logger;
        _settings = settings.Value;
        _navigationStore = navigationStore;
        _navigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;
        
        // The backing fields are assigned directly, so no PropertyChanged is raised for these
        // initial values. For example, a caption "X" and an ExeType "Updater" give the title "X
        // Updater".
        _titleText = _settings.ProductCaption + " " + _settings.ExeType;

        _readyToUpdateText = _settings.ReadyToUpdateText;
        _currentVersionText = _settings.CurrentVersionText;
        _updateVersionText = _settings.UpdateVersionText;
        _lastUpdateText = _settings.LastUpdateText;
        _releaseNotesText = _settings.ReleaseNotesText;

        // Subscribe on messages
        WeakReferenceMessenger.Default.Register<CloseButtonIsEnabledChangedMessage>(this, (_, m) =>
        {
            IsCloseButtonEnable = m.Value;
        });

        WeakReferenceMessenger.Default.Register<ReleaseNotesButtonIsEnabledChangedMessage>(this, (_, m) =>
        {
            IsReleaseNotesButtonEnable = m.Value;
        });

        WeakReferenceMessenger.Default.Register<VersionInfoChangedMessage>(this, (_, m) =>
        {
            // Missing version parts are shown as empty text instead of null.
            CurrentVersionValue = m.Value.CurrentVersion ?? "";
            UpdateVersionValue = m.Value.UpdateVersion ?? "";
            LastUpdateValue = m.Value.LastUpdate ?? "";
        });

        WeakReferenceMessenger.Default.Register<DriveSpaceChangedMessage>(this, (_, m) =>
        {
            // The warning is only ever turned on here, and nothing in this class hides it again.
            // The format slots are {0} for the drive name, {1} for the required space and {2} for
            // the free space.
            IsFreeSpaceWarningTextVisible = true;
            FreeSpaceWarningText = string.Format(_settings.FreeSpaceWarningText, m.Value.DriveName, m.Value.RequiredSpace, m.Value.TotalFreeSpace);
        });
    }

    private void OnCurrentViewModelChanged()
    {
        OnPropertyChanged(nameof(CurrentViewModel));
    }

    [RelayCommand]
    private void CloseApp()
    {
        Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
    }

    [RelayCommand]
    private void OpenReleaseNotes()
    {
        try
        {
            // Opens the release notes path in Notepad; a failure to start is logged and not
            // rethrown.
            Process.Start("notepad.exe", _settings.ReleaseNotesFilePath);
        }
        catch (Exception ex)
        {
            _logger.Log("Failed to open release notes file, path - " + _settings.ReleaseNotesFilePath);
            _logger.Error(ex);
        }
    }
}
