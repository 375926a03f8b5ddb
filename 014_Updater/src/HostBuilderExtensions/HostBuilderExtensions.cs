/*
 * Extension methods that let host startup register the updater's windows, views, view models,
 * services and navigation helpers in the dependency-injection container, each as a singleton. Each
 * method only adds a ConfigureServices callback and returns the same builder so calls can be
 * chained; nothing is constructed until the host runs those callbacks and something is resolved.
 * Views are created by factories that set DataContext from the container, and the navigation
 * registrations hand out Func delegates that resolve those same view-model singletons.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Updater.Views.Footer;
using Updater.ViewModels;
using Updater.ViewModels.Footer;
using Updater.Services;
using Updater.Stores;
using Updater.Views;
using Updater.Interfaces;

namespace Updater.HostBuilderExtensions
{
    public static class HostBuilderExtensions
    {
        /// <summary>
        /// Pairs each view or window with its view model: because both are singletons, each view is
        /// constructed once, on first resolution, and shares the one view-model instance that other
        /// consumers, such as the navigation services, receive.
        /// </summary>
        public static IHostBuilder AddViewsWithViewModels(this IHostBuilder hostBuilder)
        {
            hostBuilder.ConfigureServices(services =>
            {
                services.AddSingleton<AutoUpdateViewModel>();
                // The factory runs lazily on first request, so the view model is resolved at that
                // point; a missing registration for it surfaces then as an exception from
                // GetRequiredService.
                services.AddSingleton(s => new AutoUpdateWindow()
                {
                    DataContext = s.GetRequiredService<AutoUpdateViewModel>()
                });

                services.AddSingleton<MainWindowViewModel>();
                services.AddSingleton(s => new MainWindow()
                {
                    DataContext = s.GetRequiredService<MainWindowViewModel>()
                });

                services.AddSingleton<UpdateViewModel>();
                services.AddSingleton(s => new UpdateView()
                {
                    DataContext = s.GetRequiredService<UpdateViewModel>()
                });

                services.AddSingleton<DownloadViewModel>();
                services.AddSingleton(s => new DownloadView()
                {
                    DataContext = s.GetRequiredService<DownloadViewModel>()
                });

                services.AddSingleton<CloseCAMViewModel>();
                services.AddSingleton(s => new CloseCAMView()
                {
                    DataContext = s.GetRequiredService<CloseCAMViewModel>()
                });

                services.AddSingleton<UpdatingViewModel>();
                services.AddSingleton(s => new UpdatingView()
                {
                    DataContext = s.GetRequiredService<UpdatingViewModel>()
                });

                services.AddSingleton<RestartViewModel>();
                services.AddSingleton(s => new RestartView()
                {
                    DataContext = s.GetRequiredService<RestartViewModel>()
                });

                services.AddSingleton<ErrorViewModel>();
                services.AddSingleton(s => new ErrorView()
                {
                    DataContext = s.GetRequiredService<ErrorViewModel>()
                });                
            });

            return hostBuilder;
        }

        /// <summary>
        /// Registers the application services as singletons; ILogger here is the updater's own
        /// interface from Updater.Interfaces, mapped to Logger, so every constructor asking for it
        /// shares one logger.
        /// </summary>
        public static IHostBuilder AddCustomServices(this IHostBuilder hostBuilder)
        {
            hostBuilder.ConfigureServices(services =>
            {
                services.AddSingleton<ILogger, Logger>();
                services.AddSingleton<StartupInitializer>();
                services.AddSingleton<RegistryService>();
                services.AddSingleton<WebService>();
                services.AddSingleton<ProcessService>();
                services.AddSingleton<InstallService>();
                services.AddSingleton<ModuleService>();
                services.AddSingleton<UpdatesChecker>();
                services.AddSingleton<NavigationStore>();          
            });

            return hostBuilder;
        }      

        /// <summary>
        /// Gives each NavigationService&lt;T&gt; a Func&lt;T&gt; to call when navigating; the
        /// delegate defers resolution until invoked and returns the singleton registered in
        /// AddViewsWithViewModels, so navigating twice to the same page reuses the same view-model
        /// state.
        /// </summary>
        public static IHostBuilder AddNavigationStoreViewModels(this IHostBuilder hostBuilder)
        {
            hostBuilder.ConfigureServices(services =>
            {
                // The outer lambda receives the provider and the inner delegate captures it, so
                // each call resolves against the provider that built this Func.
                services.AddSingleton<Func<UpdateViewModel>>((services) => () => services.GetRequiredService<UpdateViewModel>());
                services.AddSingleton<NavigationService<UpdateViewModel>>();

                services.AddSingleton<Func<DownloadViewModel>>((services) => () => services.GetRequiredService<DownloadViewModel>());
                services.AddSingleton<NavigationService<DownloadViewModel>>();

                services.AddSingleton<Func<CloseCAMViewModel>>((services) => () => services.GetRequiredService<CloseCAMViewModel>());
                services.AddSingleton<NavigationService<CloseCAMViewModel>>();

                services.AddSingleton<Func<UpdatingViewModel>>((services) => () => services.GetRequiredService<UpdatingViewModel>());
                services.AddSingleton<NavigationService<UpdatingViewModel>>();

                services.AddSingleton<Func<RestartViewModel>>((services) => () => services.GetRequiredService<RestartViewModel>());
                services.AddSingleton<NavigationService<RestartViewModel>>();

                services.AddSingleton<Func<ErrorViewModel>>((services) => () => services.GetRequiredService<ErrorViewModel>());
                services.AddSingleton<NavigationService<ErrorViewModel>>();
            });

            return hostBuilder;
        }
    }
}
