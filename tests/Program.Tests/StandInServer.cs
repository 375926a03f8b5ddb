/*
 * Runs the stub web server as a child dotnet process on a free loopback port, serving the given
 * data folder. The constructor returns only after the server prints its first line, and a
 * background thread then collects every later output line. Log and Dispose both kill the process,
 * wait for that thread, and return what it collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Program.Tests
{
    /// <summary>stubs/WebServer, built beside the tests, on a free loopback port with its data folder.</summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// Parent of the output folder, whose name is the build configuration reused to find the
        /// stub's build.
        /// </summary>
        public static readonly DirectoryInfo Bin = new DirectoryInfo(AppContext.BaseDirectory).Parent; // tests/Program.Tests/bin/<configuration>
        /// <summary>
        /// Four levels above Bin, where the stubs folder sits.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Bin.FullName, "../../../.."));
        private readonly Process server;
        private readonly List<string> log = new List<string>();
        private readonly Thread reader;
        public string Url { get; }

        public StandInServer(string data)
        {
            int port = Loopback.FreePort();
            Url = $"http://127.0.0.1:{port}/";
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // The stub's DLL under the same configuration name as the tests.
            start.ArgumentList.Add(Path.Combine(Root, "stubs/WebServer/bin", Bin.Name, "net10.0/WebServer.dll"));
            start.ArgumentList.Add(port.ToString());
            start.ArgumentList.Add(data);
            server = Process.Start(start);
            // The first output line is consumed here, so the server is listening before the
            // constructor returns.
            server.StandardOutput.ReadLine(); // "Listening on ..."
            // Reads lines until end of output, which comes when the process exits.
            reader = new Thread(() => { string line; while ((line = server.StandardOutput.ReadLine()) != null) log.Add(line); });
            reader.Start();
        }

        /// <summary>Stops the server and gives the request lines it logged.</summary>
        public List<string> Log()
        {
            // Killing the process ends its output, so the Join that follows returns.
            if (!server.HasExited) server.Kill();
            reader.Join();
            return log;
        }

        public void Dispose() => Log();
    }
}
