/*
 * Wraps the process operations the updater uses: building installer start info through the shared
 * library, starting a process and blocking until it exits, killing processes by name, copying the
 * running executable, and launching an executable elevated. Failures are logged and rethrown,
 * except in KillProcesses, where each failure is logged and the loop carries on.
 */
using System;
using System.Diagnostics;
using System.IO;
using CommonLibrary.Services;
using Microsoft.Extensions.Options;
using Updater.Interfaces;
using Updater.Models;

namespace Updater.Services;

public class ProcessService
{
    private readonly ILogger _logger;
    private readonly Settings _settings;

    public ProcessService(ILogger logger, IOptions<Settings> settings)
    {
        _logger = logger;
        _settings = settings.Value;
    }
    
    public ProcessStartInfo GetInstallProcessStartInfo(ModuleToUpdate module)
    {
        try
        {
            return CommonLibrary.Services.ProcessService.GetInstallProcessStartInfo(module, _settings);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to get process start info for module " + module.Name);
            _logger.Error(e);
            throw;
        }
    }
    
    public void StartProcessWithInfo(ProcessStartInfo info)
    {
        _logger.Log("Start process with info, args:\nFilename - " + info.FileName + "\nArguments - " + info.Arguments + "\n" +
                    $"UseShellExecute - {info.UseShellExecute}");
        
        // Stays -1 when Process.Start returns null because no new process was started, so the
        // final log line then reports -1.
        int exitCode = -1;
        try
        {
            using var updateProcess = Process.Start(info);
            if (updateProcess != null)
            {
                // Blocks the calling thread until the installer ends, so modules install strictly
                // one after another.
                updateProcess.WaitForExit();
                exitCode = updateProcess.ExitCode;
            }
            else
            {
                _logger.Log("Failed to start process (process == null)");
            }
        }
        catch (Exception)
        {
            _logger.Log("Failed to start process");
            throw;
        }
        
        _logger.Log($"Process is finished, exit code - {exitCode}");
    }
    
    /// <summary>
    /// The name is passed without the ".exe" extension, as GetProcessesByName expects. A failure on
    /// one process is logged and the loop continues with the rest.
    /// </summary>
    public void KillProcesses(string processName)
    {
        _logger.Log("Find and kill " + processName + ".exe");
        var processes = Process.GetProcessesByName(processName);
        foreach (var process in processes)
        {
            try
            {
                process.Kill();
                _logger.Log(processName + " has been killed");
            }
            catch (Exception e)
            {
                _logger.Log("Failed to kill " + processName + ": ");
                _logger.Error(e);
            }
        }
        _logger.Log("End of killing processes with name " + processName);
    }
    
    public void CopyCurrentProcessToFolder(string copyFolderPath, string fileName)
    {
        _logger.Log("Start copy current exe as " + fileName + " to " + copyFolderPath);

        try
        {
            // If MainModule is null, the method returns without copying and without an error,
            // leaving any earlier copy in place.
            var currentExePath = Process.GetCurrentProcess().MainModule?.FileName;
            var newExePath = Path.Combine(copyFolderPath, fileName);

            if (currentExePath == null)
                return;
            
            // Overwrite is allowed, so a copy left by an earlier run is replaced.
            File.Copy(currentExePath, newExePath, true);
            _logger.Log("Current exe is successfully copied, path - " + newExePath);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to copy current exe as " + fileName);
            _logger.Error(e);
            throw;
        }
    }
    
    public void RunProcessAsAdmin(string exePath, string args)
    {
        try
        {
            _logger.Log("Run process as admin, exePath - " + exePath + ", args - " + args);
            
            // The "runas" verb together with shell execute asks Windows to start the program
            // elevated; this method does not wait for it.
            var processInfo = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = args,
                Verb = "runas", 
                UseShellExecute = true,
            };
        
            Process.Start(processInfo);
        }
        catch (Exception e)
        {
            _logger.Log("Failed to run process as admin, exePath - " + exePath);
            _logger.Error(e);
            throw;
        }
    }
}
