using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Updater.HostBuilderExtensions;
using Updater.Models;
using Updater.Services;

namespace Updater;

/// <summary>
/// Builds the host from the settings embedded in the exe (the exe is copied to the temp folder and
/// restarted from there), then hands the arguments to StartupInitializer.
/// </summary>
public partial class App : Application
{
    private readonly IHost _host;

    public App()
    {
        _host = Host.CreateDefaultBuilder()
            .ConfigureAppConfiguration(config =>
                config.AddJsonStream(typeof(App).Assembly.GetManifestResourceStream("Updater.appsettings.json")!))
            .ConfigureServices((context, services) =>
            {
                services.Configure<Settings>(context.Configuration.GetSection("Settings"));
                services.AddHttpClient();
            })
            .AddViewsWithViewModels()
            .AddCustomServices()
            .AddNavigationStoreViewModels()
            .Build();
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        await _host.StartAsync();
        await _host.Services.GetRequiredService<StartupInitializer>().Start(e.Args);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
        base.OnExit(e);
    }
}
