/*
 * Builds, without starting it, a start description that runs the module's FullPath with the
 * /silent argument, directly rather than through the shell, and with no window.
 */
using CommonLibrary.Models;
using System.Diagnostics;

namespace CommonLibrary.Services
{
    public class ProcessService
    {
        public static ProcessStartInfo GetInstallProcessStartInfo(RemoteModule module, BaseSettings settings)
        {
            var processInfo = new ProcessStartInfo();
            processInfo.FileName = module.FullPath;
            processInfo.Arguments = "/silent";
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;

            return processInfo;
        }
    }
}
