/*
 * Holds the view model currently shown and raises CurrentViewModelChanged on every assignment,
 * even when the same instance is set again, so listeners can swap the displayed view.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Updater.ViewModels;
using Updater.ViewModels.Footer;

namespace Updater.Stores;

public class NavigationStore
{
    private ObservableObject _currentViewModel;

    public ObservableObject CurrentViewModel
    {
        get { return _currentViewModel; }
        set
        {
            _currentViewModel = value;
            OnCurrentViewModelChanged();
        }
    }

    public event Action CurrentViewModelChanged;
    
    private void OnCurrentViewModelChanged()
    {
        CurrentViewModelChanged?.Invoke();
    }
}
