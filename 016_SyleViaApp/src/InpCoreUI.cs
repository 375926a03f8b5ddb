/*
 * Declares the native calls that create and release the UI application object in InpCoreUI.dll,
 * plus the Windows call and constant that make the process per-monitor DPI aware.
 */
using System.Runtime.InteropServices;

namespace SyleVia.App {
  internal static class InpCoreUI {
    [DllImport("..\\Bin64\\InpCoreUI.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern nint InitInpCoreUIApplication();

    [DllImport("..\\Bin64\\InpCoreUI.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void FinalizeInpCoreUIApplication(nint AppPtr);

    [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
    public static extern bool SetProcessDpiAwarenessContext(nint value);

    public static int DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4;
  }
}
