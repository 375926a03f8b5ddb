using System.Diagnostics;

namespace ProjectsLib.Common
{
    public static class CommandLineUtils
    {
        /// <summary>
        /// Starts the command in a hidden command prompt and does not wait for it; asAdmin asks
        /// Windows to run it elevated.
        /// </summary>
        public static void RunCMD(string command, bool asAdmin)
        {
            Logger.Log("RunCMD: " + command + (asAdmin ? " (as admin)" : ""));
            Process.Start(new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                UseShellExecute = asAdmin,
                Verb = asAdmin ? "runas" : "",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
        }
    }
}
