/*
 * Switches the shared navigation store to a view model of one type. Each Navigate call invokes the
 * factory, so every navigation gets a fresh instance.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Updater.Stores;

namespace Updater.Services;

public class NavigationService<TViewModel> where TViewModel : ObservableObject
{
    private readonly NavigationStore _navigationStore;
    private readonly Func<TViewModel> _createViewModel;

    public NavigationService(NavigationStore navigationStore, Func<TViewModel> createViewModel)
    {
        _navigationStore = navigationStore;
        _createViewModel = createViewModel;
    }

    public void Navigate()
    {
        _navigationStore.CurrentViewModel = _createViewModel();
    }
}
