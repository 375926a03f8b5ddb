/*
 * Adapts the CommonLibrary logger to the Updater ILogger interface: the constructor sets the log
 * file path from settings, and each call forwards to the static CommonLibrary logger.
 */
using System;
using System.IO;
using Microsoft.Extensions.Options;
using static CommonLibrary.Logger;
using static System.IO.Path;
using ILogger = Updater.Interfaces.ILogger;

namespace Updater.Services;

public class Logger : ILogger
{
    public Logger(IOptions<Models.Settings> settings)
    {
        LogFilePath = settings.Value.LogFilePath;
    }
    
    public void Log(string message, LogMessageLevel messageLevel = LogMessageLevel.Info)
    {
        CommonLibrary.Logger.Log(message, messageLevel);
    }

    public void Error(Exception e)
    {
        CommonLibrary.Logger.Error(e);
    }

    /// <summary>
    /// Copies an installer log into this log and then deletes the file. A missing file is only
    /// noted, and any error is logged instead of thrown, so log handling never interrupts the
    /// caller.
    /// </summary>
    public void IncludeMsiLog(string msiLogFullPath)
    {
        try
        {
            if (!File.Exists(msiLogFullPath))
            {
                Log("Msi log file not found, path - " + msiLogFullPath);
                return;    
            }
            
            IncludeLogFile(msiLogFullPath, false);
            File.Delete(msiLogFullPath);
        }
        catch (Exception e)
        {
            Log("Failed to include msi log");
            Error(e);
        }
    }
}
