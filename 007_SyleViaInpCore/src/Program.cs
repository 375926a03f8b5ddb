/*
 * Runs the application in a separate method that logs any exception, then forces garbage
 * collection and finalizers in Main before exiting with the current exit code.
 */
using SyleVia.App;
using System.Runtime.CompilerServices;

namespace SyleVia.InpCore
{
    internal class Program
    {
        /// <summary>
        /// Not inlined, so this method's locals no longer hold the application once Main starts
        /// collecting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ExecuteAndUnload(string[] args)
        {
            var appContext = new InpCoreApplication();
            try
            {
                appContext.Run(args);
                appContext = null!;
            }
            catch (Exception ex)
            {
                InpLog.Exception(ex);
            }
        }

        static void Main(string[] args)
        {
            ExecuteAndUnload(args);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The exit code that Run set (0 unless it set one, also when it threw).
            Environment.Exit(Environment.ExitCode);
        }
    }
}
