/*
 * Reads installation details through the CommonLibrary registry helpers, using key names from
 * settings. Version, timestamp and directory come from the components key; each value is logged
 * before it is returned, and read failures are logged and rethrown. The Tuner executable path
 * comes from the main key, and any exception from that read goes straight to the caller.
 */
using System;
using CommonLibrary.Services;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using Updater.Interfaces;

namespace Updater.Services;

public class RegistryService
{
    private readonly ILogger _logger;
    private readonly Models.Settings _settings;

    public RegistryService(
        ILogger logger, 
        IOptions<Models.Settings> settings)
    {
        _logger = logger;
        _settings = settings.Value;
    }
    
    public string GetInstalledVersion()
    {
        _logger.Log("Get installed version from registry");
        string installedVersion;
        
        try
        {
             // This value is the installed side of the version comparison in
             // ModuleService.GetNeedUpdate.
             installedVersion = CommonLibrary.Services.RegistryService.GetInstalledVersion(_settings.ComponentsRegKey);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to get installed version from the registry");
            _logger.Error(e);
            throw;
        }

        _logger.Log("Existing version extracted from registry: " + installedVersion);
        return installedVersion;
    }
    
    /// <summary>
    /// Follows the same pattern as the version read: log, call the shared helper with the
    /// components key, then log the value or log and rethrow the error.
    /// </summary>
    public string GetInstalledTimestamp()
    {
        _logger.Log("Get installed timestamp from registry");
        string timestamp;
        
        try
        {
            timestamp = CommonLibrary.Services.RegistryService.GetInstalledTimestamp(_settings.ComponentsRegKey);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to get installed timestamp from the registry");
            _logger.Error(e);
            throw;
        }

        _logger.Log("Existing timestamp extracted from registry: " + timestamp);
        return timestamp;
    }
    
    public string GetInstalledDirectory()
    {
        _logger.Log("Get installation directory from registry");
        string directory;
        
        try
        {
            directory = CommonLibrary.Services.RegistryService.GetInstalledDirectory(_settings.ComponentsRegKey);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to get installation directory from the registry");
            _logger.Error(e);
            throw;
        }

        _logger.Log("installation directory extracted from registry: " + directory);
        return directory;
    }
    
    public string GetTunerExePath()
    {
        _logger.Log("Get Tuner exe path from registry");

        // This is the only read that uses MainRegKey instead of ComponentsRegKey.
        var installedPath = CommonLibrary.Services.RegistryService.GetTunerExePath(_settings.MainRegKey);
        
        _logger.Log("Tuner exe path has been extracted from registry " + _settings.MainRegKey + ", path - " + installedPath );
        return installedPath;
    }
}
