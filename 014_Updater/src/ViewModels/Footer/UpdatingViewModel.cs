/*
 * Drives the install phase of the update screen. StartUpdating disables the close button, then on
 * a worker thread takes the configured named mutex and kills processes with two fixed names. It
 * then checks that every update file exists, installs the modules in order while advancing the
 * progress bar, releases the mutex and hands off to the restart view with the "main" module. Any
 * exception sends the user to the error view instead, and the close button is re-enabled in both
 * cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonLibrary;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Updater.Services;

namespace Updater.ViewModels.Footer
{
    public partial class UpdatingViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        private readonly RegistryService _registryService;
        private readonly Settings _settings;
        private readonly NavigationService<RestartViewModel> _navigationService;
        private readonly NavigationService<ErrorViewModel> _errorView;
        private readonly InstallService _installService;
        private readonly RestartViewModel _restartViewModel;
        private readonly ModuleService _moduleService;
        private readonly ProcessService _processService;

        public UpdatingViewModel(
            ILogger logger,
            IOptions<Settings> settings,
            RegistryService registryService,
            NavigationService<RestartViewModel> navigationService,
            NavigationService<ErrorViewModel> errorView,
            InstallService installService,
            RestartViewModel restartViewModel,
            ModuleService moduleService,
            ProcessService processService)
        {
            _logger = logger;
            _registryService = registryService;
            _settings = settings.Value;
            _navigationService = navigationService;
            _errorView = errorView;
            _installService = installService;
            _restartViewModel = restartViewModel;
            _moduleService = moduleService;
            _processService = processService;
            // Replaces the field's empty default with the configured updating text.
            _updatingText = _settings.UpdatingText;
        }

        [ObservableProperty]
        private double _currentProgress;

        [ObservableProperty]
        private bool _isProgressVisible;

        [ObservableProperty]
        private string _updatingText = "";
        
        /// <summary>
        /// True at start, so an indeterminate indicator shows while the environment is prepared; it
        /// is switched off just before modules are installed.
        /// </summary>
        [ObservableProperty]
        private bool _isIndeterminateProgressVisible = true;
        
        /// <summary>
        /// As async void, this cannot be awaited by the caller; the catch below turns any failure
        /// inside Task.Run into navigation to the error view.
        /// </summary>
        public async void StartUpdating(List<ModuleToUpdate> modulesToUpdate)
        {
            WeakReferenceMessenger.Default.Send(new CloseButtonIsEnabledChangedMessage(false));
            
            try
            {
                await Task.Run(() =>
                {
                    var mutexes = new List<CustomMutex>();
                    
                    _logger.Log("Grabbing Tuner mutexes to prevent Tuner launching");
                    var name = _settings.Mutex;
                    _logger.Log($"Grab muitex - {name}");
                    _logger.Log($"Mutex create, current thread - {Environment.CurrentManagedThreadId}");
                    // Ownership is granted only if this call creates the mutex. If the mutex
                    // already existed, ReleaseMutex below throws, and canStartUpdater becomes
                    // false.
                    var mutex = new Mutex(true, name, out var result);
                    _logger.Log($"Add mutex to list, current thread - {Environment.CurrentManagedThreadId}, createdNew - {result}");
                    mutexes.Add(new CustomMutex
                    {
                        Name = name,
                        Mutex = mutex
                    });
                    
                    UpdatingText = _settings.PreparingEnvironmentText;
                    KillCamRelatedProcesses();
                    // Files are checked after the kills but before any install, so a missing file
                    // stops the update with nothing installed.
                    CheckUpdateFilesExist(modulesToUpdate);
                    IsIndeterminateProgressVisible = false;
                    IsProgressVisible = true;
                    InstallModules(modulesToUpdate);
                    
                    // Stays true only if every mutex release succeeds; the value is passed on to
                    // the restart view.
                    bool canStartUpdater = true;
                    _logger.Log("Release grabbed Tuner mutexes");
                    foreach (var customMutex in mutexes)
                    {
                        try
                        {
                            _logger.Log($"Release mutex, current thread - {Environment.CurrentManagedThreadId}");
                            customMutex.Mutex?.ReleaseMutex();
                            customMutex.Mutex?.Close();
                        }
                        catch (Exception e)
                        {
                            _logger.Log($"Failed to release mutex, name - {customMutex.Name}");
                            _logger.Log($"Current thread - {Environment.CurrentManagedThreadId}");
                            _logger.Error(e);
                            canStartUpdater = false;
                        }
                    }
                    _logger.Log("Mutexes have been released");
                    
                    _navigationService.Navigate();
                    // The lookup is case-insensitive. It yields null when no module is named
                    // "main", and RestartTuner receives that null.
                    var mainModule = modulesToUpdate.FirstOrDefault(x =>
                        string.Equals(x.Name, "main", StringComparison.OrdinalIgnoreCase));
                    _restartViewModel.RestartTuner(mainModule, canStartUpdater);
                });
            }
            catch (Exception e)
            {
                _logger.Log("Failed to update");
                _logger.Error(e);
                _errorView.Navigate();
            }

            WeakReferenceMessenger.Default.Send(new CloseButtonIsEnabledChangedMessage(true));
        }

        private void InstallModules(List<ModuleToUpdate> modulesToUpdate)
        {
            _logger.Log("Install modules - " + string.Join(", ", modulesToUpdate.Select(x => x.Name)));

            // Each module is worth an equal share of 100: with 4 modules the bar lands at 25, 50,
            // 75 and 100. An empty list gives an infinite step, but the loop never runs.
            var progressStep = 100d / modulesToUpdate.Count;
            var count = 1;
            double progress = 0;

            try
            {
                foreach (var module in modulesToUpdate)
                {
                    UpdatingText = string.Format(_settings.UpdatingModuleText, count, modulesToUpdate.Count);
                    progress += progressStep;

                    // While the blocking install runs, a background ticker raises the bar by 1
                    // every 1200 to 1499 ms, capped at 99. It is then cancelled, and the bar jumps
                    // to the cumulative share.
                    using var cancelProgressTaskSource = new CancellationTokenSource();
                    
                    Task.Run(async () =>
                    {
                        while (!cancelProgressTaskSource.IsCancellationRequested)
                        {
                            CurrentProgress += 1;
                            if (CurrentProgress >= 99)
                            {
                                CurrentProgress = 99;
                                break;
                            }

                            await Task.Delay(new Random().Next(1200, 1500), cancelProgressTaskSource.Token);
                        }
                    }, cancelProgressTaskSource.Token);
                    
                    // An exception here skips the cancel and the progress update, is logged below
                    // and is rethrown to StartUpdating.
                    _installService.InstallModule(module);
                    
                    cancelProgressTaskSource.Cancel();
                    
                    // Overrides whatever the ticker reached; with 3 modules, the second install
                    // ends at about 66.7.
                    CurrentProgress = progress;   

                    count++;
                }
            }
            catch (Exception e)
            {
                _logger.Log("Failed to install modules");
                _logger.Error(e);
                throw;
            }

            _logger.Log("Modules have been installed");
        }

        private void KillCamRelatedProcesses()
        {
            _processService.KillProcesses("ContainerManager");
            _processService.KillProcesses("SCContainerManager");
        }

        private void CheckUpdateFilesExist(List<ModuleToUpdate> modulesToUpdate)
        {
            _logger.Log("Check update files existence");
            
            // The query is lazy, and the loop throws on the first missing file, so the message
            // names only that module.
            var notExistingFiles = modulesToUpdate.Where(moduleToUpdate =>
                !System.IO.File.Exists(moduleToUpdate.FullPath));
            foreach (var notExistingFile in notExistingFiles)
            {
                throw new InvalidOperationException(string.Format(_settings.UpdateNotExistsText, notExistingFile.Name, notExistingFile.FullPath));
            }
            
            _logger.Log("End of checking update files existence");
        }
    }
}
