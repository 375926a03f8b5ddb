/*
 * Tests the shared library's static services: the downloader's retry and progress reporting
 * against a local loopback server, module lists read from an INI file, and the logger's text
 * output. The class is in a named xUnit collection, so its tests never run in parallel with other
 * classes of that collection. Each test that changes static state, such as the progress event or
 * the log path, puts it back in a finally block.
 */
using CommonLibrary;
using CommonLibrary.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests
{
    [Collection("CommonLibrary")]
    public class CommonLibraryTests
    {
        [Fact]
        public async Task DownloadRetriesAndReportsProgress()
        {
            // 200,000 bytes; the byte cast wraps, so the content repeats 0..255 over and over.
            var payload = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();
            int calls = 0;
            // The first request gets status 500 with no body and every later one gets the payload,
            // so calls == 2 proves exactly one retry after the failure.
            using var server = new Loopback(r => ++calls == 1 ? (500, null, null) : (200, "application/octet-stream", payload));
            var file = Path.GetTempFileName();
            var progress = new List<long>();
            WebService.ProgressChangedHandler onProgress = n => progress.Add(n);
            // ProgressChanged is a static event, so the handler is removed in finally; otherwise
            // it would keep firing in later tests.
            WebService.ProgressChanged += onProgress;
            try
            {
                await WebService.DownloadFileWithProgressAsync(server.Url + "setup.exe", file);
            }
            finally { WebService.ProgressChanged -= onProgress; }

            Assert.Equal(2, calls);
            Assert.Equal(payload, File.ReadAllBytes(file));
            // The last progress value reported is the full byte count, 200000.
            Assert.Equal(payload.Length, progress.Last());
        }

        [Fact]
        public async Task DownloadGivesUpAfterThreeAttempts()
        {
            // Every request gets 404, so every attempt fails; ThrowsAsync demands the exact type,
            // so the downloader throws a plain Exception after its third request.
            using var server = new Loopback(r => (404, null, null));
            var ex = await Assert.ThrowsAsync<Exception>(() => WebService.DownloadFileWithProgressAsync(server.Url + "x", Path.GetTempFileName()));
            Assert.Contains("3 attempts", ex.Message);
            Assert.Equal(3, server.Requests.Count);
        }

        [Fact]
        public void ModulesComeFromTheBuildSectionOrTheFirstOne()
        {
            var ini = Path.GetTempFileName();
            File.WriteAllText(ini, "[common]\nversion=1\n[Modules_Pro]\nCore=core/manifest.ini\nPosts=posts/manifest.ini\n[Modules_Lite]\nCore=lite/manifest.ini\n");

            // Build "Pro" reads [Modules_Pro] with its keys in file order. Build "Other" has no
            // section of its own and falls back to the first modules section, so Core maps to
            // core/manifest.ini and not to lite/manifest.ini.
            var pro = CommonLibrary.Services.IniParser.GetModulesNamesAndPaths("Pro", ini);
            Assert.Equal(new[] { "Core", "Posts" }, pro.Keys);
            Assert.Equal("posts/manifest.ini", pro["Posts"]);
            Assert.Equal("core/manifest.ini", CommonLibrary.Services.IniParser.GetModulesNamesAndPaths("Other", ini)["Core"]);
            Assert.Throws<FileNotFoundException>(() => CommonLibrary.Services.IniParser.GetModulesNamesAndPaths("Pro", ini + ".none"));
        }

        [Fact]
        public void LoggerWritesAndIncludesFiles()
        {
            // A new GUID name, so the log starts empty and the Contains checks see only this
            // test's lines.
            var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            var old = Logger.LogFilePath;
            Logger.LogFilePath = log;
            try
            {
                Logger.Log("first");
                Logger.Error(new Exception("outer", new Exception("inner")));
                var big = Path.GetTempFileName();
                // "S" plus 150,000 x's. Including it trims the text, so fewer than 100,100 x's
                // reach the log, while the leading S still follows the "Start including" line
                // directly.
                File.WriteAllText(big, "S" + new string('x', 150_000));
                Logger.IncludeLogFile(big, false);
                // A missing file does not throw; the logger writes a FAILED TO READ line instead.
                Logger.IncludeLogFile(big + ".none", true);

                var text = File.ReadAllText(log);
                Assert.Contains("[Info] first", text);
                Assert.Contains("[Error] outer", text);
                Assert.Contains("InnerException: inner", text);
                Assert.Contains("Start including " + big + Environment.NewLine + "S", text);
                Assert.Contains("log file is too long, trimmed", text);
                Assert.True(text.Count(c => c == 'x') < 100_100);
                Assert.Contains("FAILED TO READ " + big + ".none", text);
            }
            finally { Logger.LogFilePath = old; }
        }
    }
}
