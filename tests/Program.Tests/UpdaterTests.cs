/*
 * Tests the Updater's version comparison, manifest reading, download-and-verify step and
 * statistics posting against Loopback servers. Services builds the updater's own service container
 * from its embedded settings, pointed at a test server and given a unique mutex. Each test pulls
 * the service it needs from that container and watches the server's recorded requests or the
 * navigation store. In the download test, the navigation store's first change reports whether the
 * step moved on to CloseCAM or to the error view. Mutexes created for each container live in
 * OpenCam and are disposed with the test class.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Updater.HostBuilderExtensions;
using Updater.Models;
using Updater.Services;
using Updater.Stores;
using Updater.ViewModels.Footer;
using Xunit;

namespace Program.Tests
{
    // Updater's Logger sets CommonLibrary.Logger.LogFilePath and the download step listens to
    // CommonLibrary's WebService.ProgressChanged: the same statics as CommonLibraryTests.
    [Collection("CommonLibrary")]
    public class UpdaterTests : IDisposable
    {
        // Named mutexes that stand for the CAM program staying open, so a finished download stops
        // at the CloseCAM step and nothing is installed; released when the test ends.
        private readonly List<Mutex> OpenCam = new List<Mutex>();

        /// <summary>
        /// Releases every mutex Services created during the test.
        /// </summary>
        public void Dispose() => OpenCam.ForEach(m => m.Dispose());

        // The shipped settings file, with the web service pointed at the test's server.
        private IServiceProvider Services(string url)
        {
            // Reads the Settings section of the appsettings.json embedded in the Updater assembly,
            // so the tests start from its shipped values.
            var settings = new ConfigurationBuilder()
                .AddJsonStream(typeof(Settings).Assembly.GetManifestResourceStream("Updater.appsettings.json"))
                .Build().GetSection("Settings").Get<Settings>();
            // All API calls then go to the server's "/api" path, which is the path the handlers
            // switch on.
            settings.ApiPublicUrl = url + "api";
            settings.ProductName = "UpdaterTests";
            // A new name per container, so tests do not see one another's mutex.
            settings.Mutex = "UpdaterTests" + Guid.NewGuid().ToString("N");
            OpenCam.Add(new Mutex(false, settings.Mutex));

            // The updater's own registrations, less its WPF views, which cannot load here.
            return new HostBuilder()
                .ConfigureServices(s =>
                {
                    // Settings are supplied through IOptions, followed by the footer view models
                    // the custom registrations depend on.
                    s.AddSingleton(Options.Create(settings));
                    s.AddHttpClient();
                    s.AddSingleton<DownloadViewModel>();
                    s.AddSingleton<CloseCAMViewModel>();
                    s.AddSingleton<UpdatingViewModel>();
                    s.AddSingleton<RestartViewModel>();
                    s.AddSingleton<ErrorViewModel>();
                })
                .AddCustomServices()
                .AddNavigationStoreViewModels()
                .Build().Services;
        }

        [Fact]
        public void VersionsCompareByTheirFourNumbers()
        {
            // Versions compare as numbers, so 10 beats 9; the label between the third and fourth
            // numbers is ignored, and true means the first is newer.
            Assert.True(VersionsComparer.CompareVersions("1.10.0.beta.1", "1.9.9.beta.9"));
            // "-" and "." both separate the parts: 2.0.1 with 8 is newer than 2.0.1 with 7.
            Assert.True(VersionsComparer.CompareVersions("2.0.1-rc.8", "2.0.1.beta.7"));
            // Equal numbers are not newer, whatever the labels say.
            Assert.False(VersionsComparer.CompareVersions("1.2.3.a.4", "1.2.3-b.4"));
            Assert.False(VersionsComparer.CompareVersions("1.2.3.a.4", "1.2.4.a.0"));
            // Fewer than four numbers, or a fifth one, throws ArgumentException.
            Assert.Throws<ArgumentException>(() => VersionsComparer.CompareVersions("1.2.3", "1.2.3.a.4"));
            Assert.Throws<ArgumentException>(() => VersionsComparer.CompareVersions("1.2.3.a.4", "1.2.3.4.5"));
        }

        [Fact]
        public async Task RemoteModuleComesFromTheManifest()
        {
            // The /api handler needs the server's own address to build blob links, so url is
            // filled in once the server exists.
            string url = null;
            using var server = new Loopback(r => r.Path switch
            {
                "/api" => Loopback.Json("{\"value\":\"" + url + "blob/" + JObject.Parse(r.Text)["parameters"]["path"] + "\"}"),
                "/blob/tuner/manifest.ini" => (200, "text/plain", Encoding.UTF8.GetBytes(
                    "[common]\nversion=2.1.0.b.7\n[build]\nTimestamp=2024-05-01 10:00\n[bin64]\nMD5=abc123\nsize=98765\n")),
                "/blob/tuner/setup.exe" => (200, "application/octet-stream", new byte[4321]),
                _ => (404, null, null)
            });
            url = server.Url;

            var module = await Services(url).GetRequiredService<ModuleService>().GetRemoteModule();

            // Version comes from [common]; the timestamp from [build]; hash and extracted size
            // from [bin64].
            Assert.Equal(("main", "2.1.0.b.7", "2024-05-01 10:00", "abc123", 98765L), (module.Name, module.Version, module.TimestampStr, module.Hash, module.ExtractedSize));
            // Size 4321 comes from the HEAD request on the installer, not from the manifest.
            Assert.Equal((url + "blob/tuner/setup.exe", 4321L), (module.Url, module.Size));
            var requests = server.Requests.ToArray();
            // Two API lookups, one for the manifest and one for the installer, each followed by
            // fetching its target.
            Assert.Equal(new[] { "POST /api", "GET /blob/tuner/manifest.ini", "POST /api", "HEAD /blob/tuner/setup.exe" },
                requests.Select(r => r.Method + " " + r.Path));
            Assert.Equal("tuner/manifest.ini", (string)JObject.Parse(requests[0].Text)["parameters"]["path"]);
            Assert.Equal("tuner/setup.exe", (string)JObject.Parse(requests[2].Text)["parameters"]["path"]);
        }

        [Fact]
        public async Task DownloadRetriesUntilTheMD5MatchesThenGivesUp()
        {
            var installer = Encoding.UTF8.GetBytes("installer");

            // Runs one download against a new server. The first response is 9 bytes that fail the
            // hash check, and every later one is the installer.
            async Task<(object next, int calls, ModuleToUpdate module)> Download(string hash)
            {
                int calls = 0;
                using var server = new Loopback(r => (200, "application/octet-stream", ++calls == 1 ? new byte[9] : installer));
                var services = Services(server.Url);
                var store = services.GetRequiredService<NavigationStore>();
                // Continuations run asynchronously, so the navigation event does not run the
                // test's code inline on the download's thread.
                var navigated = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
                store.CurrentViewModelChanged += () => navigated.TrySetResult(store.CurrentViewModel);
                var module = new ModuleToUpdate { Name = "main", Url = server.Url + "setup.exe", Size = installer.Length, Hash = hash };

                services.GetRequiredService<DownloadViewModel>().DownloadModules(new List<ModuleToUpdate> { module });

                // The first view the store moves to after the download, or a timeout after 30
                // seconds.
                return (await navigated.Task.WaitAsync(TimeSpan.FromSeconds(30)), calls, module);
            }

            // The expected hash may be upper case; the first download is damaged.
            var (next, calls, module) = await Download(Convert.ToHexString(MD5.HashData(installer)));
            Assert.IsType<CloseCAMViewModel>(next);
            // Two requests: the damaged download, then the good one.
            Assert.Equal(2, calls);
            Assert.Equal(installer, File.ReadAllBytes(module.FullPath));
            // The file is saved under the last segment of the module's URL.
            Assert.Equal("setup.exe", Path.GetFileName(module.FullPath));

            (next, calls, module) = await Download("00000000000000000000000000000000");
            Assert.IsType<ErrorViewModel>(next);
            // The second run expects the error view after five requests and no downloaded file
            // left behind.
            Assert.Equal(5, calls);
            Assert.False(File.Exists(module.FullPath));
        }

        [Fact]
        public async Task StatisticsArePostedAsJsonAndTheirFailureIsSwallowed()
        {
            int status = 200;
            // status is read on every request, so changing it below makes the second post fail.
            using var server = new Loopback(r => (status, "application/json", Encoding.UTF8.GetBytes("{}")));
            var web = Services(server.Url).GetRequiredService<WebService>();
            var module = new ModuleToUpdate { Name = "main", OldVersion = "1.0.0.a.1", Version = "1.0.1.a.2" };

            await web.SendInfoForStatistics(module);
            status = 500;
            // A 500 from the statistics endpoint must not throw out of SendInfoForStatistics.
            await web.SendInfoForStatistics(module);

            var sent = server.Requests.First();
            Assert.Equal(("POST", "/api"), (sent.Method, sent.Path));
            Assert.StartsWith("application/json", sent.ContentType);
            var json = JObject.Parse(sent.Text);
            // The event is posted as a named API call whose jsonData holds the dev name, message,
            // version and API key.
            Assert.Equal("AddEventLogMessage", (string)json["name"]);
            Assert.Equal("D1 Updater v1.0", (string)json["jsonData"]["devName"]);
            // The message names the module with its old and new versions.
            Assert.Equal("Updated D1 main 1.0.0.a.1 to 1.0.1.a.2", (string)json["jsonData"]["message"]);
            Assert.Equal(("1.0", ""), ((string)json["jsonData"]["version"], (string)json["jsonData"]["apiKey"]));
            // Both posts reached the server, the failed one included.
            Assert.Equal(2, server.Requests.Count);
        }
    }
}
