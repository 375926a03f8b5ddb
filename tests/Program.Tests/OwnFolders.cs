using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Program.Tests
{
    /// <summary>
    /// The tests run against folders of their own: before any test runs, the user's
    /// application-data folder (the licence manager's settings) and the temp folder (ProjectsLib's
    /// cache, the logs) are pointed at a new folder, which is removed when the run ends.
    /// </summary>
    static class OwnFolders
    {
        [ModuleInitializer]
        internal static void PointAtOwnFolders()
        {
            string root = Directory.CreateTempSubdirectory("Program.Tests").FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(root, "tmp")).FullName + "/");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(root, true);
        }
    }
}
