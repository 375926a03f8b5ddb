/*
 * Checks for updates and reports the result through the process exit code: 1 when an update is
 * needed, 0 when none is needed or the check fails.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Updater.Interfaces;

namespace Updater.Services;

public class UpdatesChecker
{
    private readonly ILogger _logger;
    private readonly ModuleService _moduleService;

    public UpdatesChecker(ILogger logger, ModuleService moduleService)
    {
        _logger = logger;
        _moduleService = moduleService;
    }
    
    public async Task CheckUpdates()
    {
        _logger.Log("Start update checking");
        try
        {
            int code = 0;
            var needUpdate = await _moduleService.GetNeedUpdate();
            if (needUpdate)
            {
                code = 1;
            }
            
            // Shutdown only requests exit, so the final log line below still runs.
            Application.Current.Shutdown(code);
        }
        catch (Exception e)
        {
            _logger.Log("Error update checking");
            _logger.Error(e);
            
            Application.Current.Shutdown(0);
        }
        
        _logger.Log("End update checking");
    }
}
