/*
 * Decides whether an update is needed by comparing the version recorded in the registry with the
 * version in a remote manifest. The manifest is fetched in two steps: a temporary link is
 * requested from the API, then the text is downloaded to the temp folder. The shared INI parser
 * then reads the "main" module from it. Registry reads are delegated to RegistryService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CommonLibrary.Models;
using CommonLibrary.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;
using Settings = Updater.Models.Settings;

namespace Updater.Services;

public class ModuleService
{
    private readonly ILogger _logger;
    private readonly RegistryService _registryService;
    private readonly Settings _settings;

    public ModuleService(
        ILogger logger,
        IOptions<Settings> settings,
        RegistryService registryService)
    {
        _logger = logger;
        _settings = settings.Value;
        _registryService = registryService;
    }

    public string GetInstalledVersion()
    {
        return _registryService.GetInstalledVersion();
    }
    
    public string GetInstalledTimestamp()
    {
        return _registryService.GetInstalledTimestamp();
    }
    
    public async Task<RemoteModule> GetRemoteModule()
    {
        _logger.Log("Get remote version");

        var manifestPath = await DownloadManifest();
        var remoteModule = await CommonLibrary.Services.IniParser.LoadModuleFromManifest(_settings, "main", manifestPath);
        var remoteVersion = remoteModule.Version;
        
        _logger.Log("Remote version have been gotten: " + remoteVersion);
        return remoteModule;
    }
    
    /// <summary>
    /// Errors from link generation or download are logged and rethrown, so GetRemoteModule and
    /// GetNeedUpdate fail too instead of reporting that no update is needed.
    /// </summary>
    private async Task<string> DownloadManifest()
    {
        try
        {
            var manifestFileLocation = _settings.ManifestFileLocation;
            _logger.Log("Downloading manifest " + manifestFileLocation);
            
            var manifestLink = await CommonLibrary.Services.WebService.GenerateTempLinkAsync(_settings.LinkGeneratorKey, _settings.ApiPublicUrl, _settings.ServerContainer, _settings.ManifestFileLocation);

            // The target path comes only from settings, so each download overwrites the previous
            // manifest copy.
            var manifestPath = Path.Combine(_settings.TempFolder, _settings.ManifestFileName);
            _logger.Log("Download main manifest, manifestPath - " + manifestPath);
                
            await CommonLibrary.Services.WebService.DownloadTextFileAsync(manifestLink, manifestPath);

            return manifestPath;
        }
        catch (Exception e)
        {
            _logger.Log("Failed to download main manifest");
            _logger.Error(e);
            throw;
        }
    }

    public async Task<bool> GetNeedUpdate()
    {
        _logger.Log("Check installed and remote versions");
        var installedVersion = GetInstalledVersion();
        // The remote version goes first and the installed one second, and the comparer's result is
        // used directly as the need-update flag.
        var needUpdate = VersionsComparer.CompareVersions((await GetRemoteModule()).Version, installedVersion);
        _logger.Log($"Need update: {needUpdate}");
        return needUpdate;
    }
}
