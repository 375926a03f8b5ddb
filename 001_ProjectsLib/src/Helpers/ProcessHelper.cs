using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace ProjectsLib.Helpers
{
    public static class ProcessHelper
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// True when another process runs under this program's process name.
        /// </summary>
        public static bool IsAnotherInstanceRunning()
        {
            using Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id);
        }

        /// <summary>
        /// Brings the windows of the other processes of that name (of this program's name when
        /// null) to the front, restoring them first when they are minimized and restore is set.
        /// </summary>
        public static void FocusProcess(string? processName, bool restore)
        {
            using Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(processName ?? current.ProcessName))
            {
                if (process.Id == current.Id || process.MainWindowHandle == IntPtr.Zero)
                {
                    continue;
                }
                if (restore)
                {
                    ShowWindow(process.MainWindowHandle, SW_RESTORE);
                }
                SetForegroundWindow(process.MainWindowHandle);
            }
        }
    }
}
