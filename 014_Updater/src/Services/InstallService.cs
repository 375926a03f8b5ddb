/*
 * Runs the installer for one module. The process service builds the start info; an empty file name
 * raises an error, and a missing installer file is logged and skipped. Otherwise the installer
 * runs and is waited on. Any failure is logged with the module name and rethrown, so the caller
 * decides whether the whole update stops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using CommonLibrary.Models;
using CommonLibrary.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;

namespace Updater.Services;

public class InstallService
{
    private readonly ILogger _logger;
    private readonly ProcessService _processService;
    private readonly RegistryService _registryService;

    public InstallService(
        ILogger logger,
        ProcessService processService,
        RegistryService registryService)
    {
        _logger = logger;
        _processService = processService;
        _registryService = registryService;
    }

    public void InstallModule(ModuleToUpdate module)
    {
        _logger.Log("Install module " + module.Name);
        
        try
        {
            var processStartInfo = _processService.GetInstallProcessStartInfo(module);

            // An empty file name means no installer was resolved for the module; the throw lands
            // in the catch below, which logs and rethrows it.
            if (string.IsNullOrEmpty(processStartInfo.FileName))
            {
                throw new Exception("Process name is empty, args:\nFilename - " + processStartInfo.FileName + "\nArguments - " + processStartInfo.Arguments + "\n" +
                                    $"UseShellExecute - {processStartInfo.UseShellExecute}");
            }

            // A missing installer returns without throwing and without the success message, so the
            // caller moves on to the next module.
            if (!File.Exists(processStartInfo.FileName))
            {
                _logger.Log("File not exists, path - " + processStartInfo.FileName);
                return;    
            }

            _processService.StartProcessWithInfo(processStartInfo);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to install module " + module.Name);
            _logger.Error(e);
            throw;
        }
        
        _logger.Log("Module " + module.Name + " has been istalled");
    }
}
