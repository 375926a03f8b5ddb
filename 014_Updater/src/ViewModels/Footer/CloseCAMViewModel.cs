/*
 * Shows a prompt while the product is still running and polls for its named mutex. Once that mutex
 * can no longer be opened, it switches navigation to the updating view and starts the update with
 * the given modules.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Updater.Services;
using Updater.Stores;

namespace Updater.ViewModels.Footer;

public partial class CloseCAMViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private readonly Settings _settings;
    private readonly NavigationService<UpdatingViewModel> _navigationService;
    private readonly UpdatingViewModel _updatingViewModel;

    [ObservableProperty]
    private string _closeCAMText;

    public CloseCAMViewModel(ILogger logger,
        IOptions<Settings> settings,
        NavigationService<UpdatingViewModel> navigationService,
        UpdatingViewModel updatingViewModel)
    {
        _settings = settings.Value;
        // The {0} in CloseTunerText is replaced by the product caption.
        _closeCAMText = string.Format(_settings.CloseTunerText, _settings.ProductCaption);
        _logger = logger;
        _navigationService = navigationService;
        _updatingViewModel = updatingViewModel;
    }

    public async void WaitCAMToClose(List<ModuleToUpdate> modulesToUpdate)
    {
        _logger.Log("Wait " + _settings.ProductCaption + " to close");

        // Polls every 100 ms without blocking the UI thread; a null mutex name ends the wait at
        // once.
        while (IsMutexesOwned())
        {
            await Task.Delay(100);
        }

        _logger.Log(_settings.ProductCaption + " has been closed");

        // Navigation happens first, so the updating view is current before StartUpdating runs.
        _navigationService.Navigate();
        _updatingViewModel.StartUpdating(modulesToUpdate);
    }

    private bool IsMutexesOwned()
    {
        try
        {
            var mutexName = _settings.Mutex;
            if (mutexName == null)
            {
                return false;
            }
            // Success only means that a mutex with this name exists, and the handle is closed
            // immediately. Any failure to open it counts as closed.
            Mutex.OpenExisting(mutexName).Close();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
