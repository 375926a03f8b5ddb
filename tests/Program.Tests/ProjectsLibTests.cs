/*
 * Exercises ProjectsLib's filter, library client, project presenter, company-name cache and
 * sign-in against Loopback servers whose handlers map each request to a (status, content type,
 * body) tuple. The tests then read back the recorded Requests: method, path, query, authorization,
 * content type and body. Each client test builds a StcLibraryClient on such a server with a
 * bearer-token HttpClient, calls one or more operations, then checks both the recorded requests
 * and the objects the client returned. Tests that change statics (the public server URL, the
 * presenter's HttpClient, the sign-in URL, PATH) save them first and restore them in finally, so
 * later tests see the old values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json.Linq;
using ProjectsLib.Common;
using ProjectsLib.Controller.Authorizer;
using ProjectsLib.Controller.Client;
using ProjectsLib.Controller.StcLibraryClient;
using ProjectsLib.Model.Cache;
using ProjectsLib.Model.Filters;
using ProjectsLib.Presenters;
using Xunit;
using ContentDisposition = Microsoft.Net.Http.Headers.ContentDispositionHeaderValue;

namespace Program.Tests
{
    // ProjectsLib's non-UI logic: the filter, the library's client, the project presenter, the
    // company names and the sign-in's refusal. Its window and tiles are WPF and do not run here.
    public class ProjectsLibTests
    {
        /// <summary>
        /// One project in the server's JSON shape, shared by the paging, editing, upload and
        /// presenter tests. Its id 5, owner company 3, "PUBLIC" visibility and nested machine and
        /// tags are what those tests assert after deserializing.
        /// </summary>
        private const string ProjectJson = "{\"id\":5,\"name\":\"Pump\",\"comment\":\"c\",\"tutorial\":null,\"visibility\":\"PUBLIC\",\"referenceProject\":true," +
            "\"timestamp\":1700000000000,\"ownerCompanyId\":3,\"machine\":{\"name\":\"DMU 50\",\"extendedGroup\":\"Milling 5D AB\",\"axes\":[\"X\",\"Y\",\"B\"]}," +
            "\"operations\":[{\"type\":\"tstpocketingop\"}],\"tools\":[{\"type\":\"endmill\"}],\"tags\":[{\"label\":\"pump\"}]}";

        /// <summary>
        /// Every request sent through this client carries "Bearer " plus the token, which the tests
        /// compare with the recorded Authorization header; the default token is "t0k".
        /// </summary>
        private static HttpClient Client(string token = "t0k") =>
            new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

        /// <summary>
        /// The factory gets the server address without its trailing slash, and the test requests
        /// then arrive at paths such as "/api/v1/projects".
        /// </summary>
        private static StcLibraryClient Library(Loopback server) => StcLibraryClientFactory.CreateClient(server.Url.TrimEnd('/'), Client());

        /// <summary>
        /// Builds plain filter values with their Checked state set directly and no check action
        /// attached.
        /// </summary>
        private static ObservableCollection<BoolString> Values(params (string value, bool check)[] values) =>
            new ObservableCollection<BoolString>(values.Select(v => new BoolString(v.value) { Checked = v.check }));

        [Fact]
        public void FilterStringHoldsTheCheckedValuesAndItsCloneStandsApart()
        {
            // Name, owner and reference-only flag are the scalar parts of the filter; the lists
            // below carry checked and unchecked values.
            var filter = new CamProjectFilter { Name = "pump", OwnerCompanyId = 3, ReferenceProjectsOnly = true };
            // Only the checked value is expected in the JSON, so "Turn" must not appear under
            // machineTypes.
            foreach (var v in Values(("Milling", true), ("Turn", false))) filter.MachineTypes.Add(v);
            foreach (var v in Values(("X", true), ("B", true))) filter.MachineAxes.Add(v);
            // Counts runs of the tool value's check action; the clone test below requires it to
            // stay 0.
            int reloads = 0;
            filter.ToolTypes.Add(new BoolString("endmill", b => reloads++));
            filter.ProjectIds.AddRange(new[] { 5, 7 });

            // ToString yields the filter as JSON text, which is also what the paging test passes
            // as its filter query parameter.
            string text = filter.ToString();
            var json = JObject.Parse(text);
            Assert.Equal("pump", (string)json["name"]);
            // MachineName was never set, so the key is present with a JSON null rather than
            // missing.
            Assert.Equal(JTokenType.Null, json["machineName"].Type);
            Assert.Equal(new[] { "Milling" }, json["machineTypes"].ToObject<string[]>());
            Assert.Equal(new[] { "X", "B" }, json["machineAxes"].ToObject<string[]>());
            // The endmill value is unchecked, so toolTypes is an empty array even though the list
            // holds one item.
            Assert.Empty(json["toolTypes"]);
            Assert.Empty(json["tags"]);
            Assert.Equal(new[] { 5, 7 }, json["projectIds"].ToObject<int[]>());
            Assert.Equal(3, (int)json["ownerCompanyId"]);
            Assert.True((bool)json["referenceProjectsOnly"]);
            Assert.False((bool)json["personalProjectsOnly"]);

            // The window counts what a value would add on a clone, with its callbacks removed.
            var clone = filter.Clone();
            // The clone's lists hold their own values. Its single unchecked tool value has Check
            // and OnCheck cleared before Checked is set, so no action copied into it can run and
            // reloads stays 0.
            var endmill = clone.ToolTypes.GetUnCheckedItems().Single();
            endmill.OnCheck = null;
            endmill.Check = null;
            endmill.Checked = true;
            clone.MachineTypes.Clear();
            clone.ProjectIds.Clear();
            clone.OwnerCompanyId = null;
            // The original's JSON is unchanged after the clone's lists and owner were edited, so
            // the two share no lists.
            Assert.Equal(text, filter.ToString());
            Assert.Equal(0, reloads);
            var cloned = JObject.Parse(clone.ToString());
            Assert.Equal(new[] { "endmill" }, cloned["toolTypes"].ToObject<string[]>());
            Assert.Empty(cloned["machineTypes"]);
            Assert.Equal("pump", (string)cloned["name"]);

            // Reloading the filter lists empties them and keeps the rest.
            filter.Clear();
            json = JObject.Parse(filter.ToString());
            Assert.Empty(json["machineAxes"]);
            Assert.Equal(3, (int)json["ownerCompanyId"]);
        }

        [Fact]
        public void CheckingAValueRunsItsActionOnceAndMovesItToTheCheckedList()
        {
            var seen = new List<string>();
            var values = new ObservableCollection<BoolString>();
            foreach (string v in new[] { "drill", "endmill", "tap" })
            {
                // The action records the value and how many items are checked at the moment it
                // runs; "endmill:1" shows Checked is already true when the action fires.
                values.Add(new BoolString(v, b => seen.Add(b.Value + ":" + values.GetCheckedItems().Count)));
            }
            Assert.Equal(3, values.GetUnCheckedItems().Count);

            // Check is a command; executing it is what runs the action, once.
            values[1].Check.Execute(null);
            Assert.True(values[1].Checked);
            Assert.Equal(new[] { "endmill:1" }, seen);
            Assert.Equal(new[] { "endmill" }, values.GetCheckedItems().Select(b => b.Value));
            Assert.Equal(new[] { "drill", "tap" }, values.GetUnCheckedItems().Select(b => b.Value));

            // Setting Checked directly does not run the action, since seen keeps its single entry;
            // setting it back to false removes the item from the checked list.
            values[1].Checked = true;
            values[1].Checked = false;
            Assert.Single(seen);
            Assert.Empty(values.GetCheckedItems());
        }

        [Fact]
        public async Task ClientPagesTheProjectsWithFilterAndSort()
        {
            // Only the list and count paths answer; anything else gets a 404 with no body.
            using var server = new Loopback(r => r.Path switch
            {
                "/api/v1/projects" => Loopback.Json("{\"totalPages\":3,\"totalElements\":61,\"size\":24,\"number\":1,\"sort\":null,\"first\":false," +
                    "\"last\":false,\"numberOfElements\":1,\"empty\":false,\"pageable\":{\"offset\":24,\"sort\":null,\"pageSize\":24,\"pageNumber\":1," +
                    "\"unpaged\":false,\"paged\":true},\"content\":[" + ProjectJson + "]}"),
                "/api/v1/projects/count" => Loopback.Json("61"),
                _ => (404, null, null)
            });
            var client = Library(server);
            // The space and the ampersand in the name check that the filter JSON is escaped as one
            // query value.
            string filter = new CamProjectFilter { Name = "a b&c" }.ToString();

            // Page 1 of 24 items with a sort array; each sort element becomes its own repeated
            // sort parameter, in order.
            PageCamProject page = await client.AllPaginatedAsync(1, 24, filter, new[] { "id", "desc" });
            var request = server.Requests.Single();
            Assert.Equal("GET", request.Method);
            // The expected query uses Uri.EscapeDataString for the filter, then
            // "sort=id&sort=desc" from the two array elements.
            Assert.Equal("?page=1&size=24&filter=" + Uri.EscapeDataString(filter) + "&sort=id&sort=desc", request.Query);
            Assert.Equal("Bearer t0k", request.Authorization);
            Assert.Equal(61, page.TotalElements);
            Assert.False(page.Last);
            Assert.Equal(1, page.Pageable.PageNumber);
            CamProject project = page.Content.Single();
            Assert.Equal(5, project.Id);
            Assert.Equal(CamProjectVisibility.Public, project.Visibility);
            Assert.Equal("Milling 5D AB", project.Machine.ExtendedGroup);
            Assert.Equal("pump", project.Tags.Single().Label);
            Assert.Equal(3, project.OwnerCompanyId);

            // With the sort argument omitted, no sort parameter is sent at all.
            await client.AllPaginatedAsync(0, 1, filter);
            Assert.Equal("?page=0&size=1&filter=" + Uri.EscapeDataString(filter), server.Requests.Last().Query);
            // The count endpoint answers with a bare JSON number, read back as 61.
            Assert.Equal(61, await client.AllPaginatedCountAsync(filter));
            Assert.Equal("/api/v1/projects/count", server.Requests.Last().Path);
        }

        [Fact]
        public async Task ClientSendsTheEditedProjectAsJsonAndDeletes()
        {
            // Echoes the request body back as the reply, so saved is the client reading its own
            // sent JSON; DELETE answers true.
            using var server = new Loopback(r => r.Method == "DELETE" ? Loopback.Json("true") : Loopback.Json(r.Text));
            var client = Library(server);
            CamProject project = Newtonsoft.Json.JsonConvert.DeserializeObject<CamProject>(ProjectJson);
            project.Name = "Pump v2";
            project.Machine.Name = "DMU 65";
            // Numeric value 3 is sent as "PERSONAL" and read back as Personal, according to the
            // assertions below.
            project.Visibility = (CamProjectVisibility)3;
            // A null comment is expected as an explicit JSON null in the body, not as a missing
            // key.
            project.Comment = null;
            project.Tags.Clear();
            project.Tags.Add(new Tag { Label = "impeller" });

            CamProject saved = await client.EditAsync(5, project);
            var request = server.Requests.Single();
            Assert.Equal("PUT", request.Method);
            Assert.Equal("/api/v1/projects/5", request.Path);
            Assert.StartsWith("application/json", request.ContentType);
            var json = JObject.Parse(request.Text);
            Assert.Equal("Pump v2", (string)json["name"]);
            Assert.Equal("DMU 65", (string)json["machine"]["name"]);
            Assert.Equal("PERSONAL", (string)json["visibility"]);
            Assert.Equal(JTokenType.Null, json["comment"].Type);
            Assert.Equal("impeller", (string)json["tags"].Single()["label"]);
            Assert.Equal(CamProjectVisibility.Personal, saved.Visibility);

            Assert.True(await client.DeleteAsync(5));
            Assert.Equal("DELETE /api/v1/projects/5", server.Requests.Last().Method + " " + server.Requests.Last().Path);
        }

        [Fact]
        public async Task ClientReadsAddsAndRemovesFavourites()
        {
            // GET answers the ID list; the POST and DELETE calls get a 200 with an empty body.
            using var server = new Loopback(r => r.Method == "GET" ? Loopback.Json("[5,7]") : (200, null, null));
            var client = Library(server);

            Assert.Equal(new[] { 5, 7 }, await client.FavoriteProjectIdsAsync());
            await client.AddFavoriteProjectAsync(9);
            await client.DeleteFavoriteProjectAsync(5);

            // The three requests arrive in call order, with the project ID as the last path
            // segment.
            Assert.Equal(new[] { "GET /api/v1/projects/favorites", "POST /api/v1/projects/favorites/9", "DELETE /api/v1/projects/favorites/5" },
                server.Requests.Select(r => r.Method + " " + r.Path));
            Assert.All(server.Requests, r => Assert.Equal("Bearer t0k", r.Authorization));
        }

        [Fact]
        public async Task ClientUploadsAndReuploadsTheProjectFileAsMultipart()
        {
            using var server = new Loopback(r => Loopback.Json(ProjectJson));
            var client = Library(server);
            // A unique temp file with an .stc extension; the finally block deletes it even if an
            // assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "ProjectsLibTests-" + Guid.NewGuid().ToString("N") + ".stc");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("STC project body"));
            try
            {
                CamProject added;
                // Each upload opens its own stream, positioned at the start of the file.
                using (var file = File.OpenRead(path))
                {
                    added = await client.AddAsync(new FileParameter(file, path), "Pump");
                }
                using (var file = File.OpenRead(path))
                {
                    await client.ReuploadFileAsync(5, new FileParameter(file, path));
                }
                Assert.Equal(5, added.Id);
                var requests = server.Requests.ToArray();
                Assert.Equal("POST /api/v1/projects", requests[0].Method + " " + requests[0].Path);
                Assert.Equal("PUT /api/v1/projects/5/file", requests[1].Method + " " + requests[1].Path);

                var parts = await Parts(requests[0]);
                // The file part is named "file" and carries only the file name of the path, not
                // its folder, plus the file's text.
                Assert.Equal((Path.GetFileName(path), "STC project body"), parts["file"]);
                // The name part has no file name, so the tuple holds null beside "Pump".
                Assert.Equal(((string)null, "Pump"), parts["name"]);
                // Reuploading sends the file part alone, with no name part.
                Assert.Equal(new[] { "file" }, (await Parts(requests[1])).Keys);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Splits a recorded multipart body into part name → (file name or null, body text), using
        /// the boundary from the Content-Type header with quotes removed. A later part with the
        /// same name replaces an earlier one, and every body is read as text.
        /// </summary>
        private static async Task<Dictionary<string, (string, string)>> Parts(Received request)
        {
            string boundary = MediaTypeHeaderValue.Parse(request.ContentType).Parameters.Single(p => p.Name == "boundary").Value.Trim('"');
            var reader = new MultipartReader(boundary, new MemoryStream(request.Body));
            var parts = new Dictionary<string, (string, string)>();
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                var disposition = ContentDisposition.Parse(section.ContentDisposition);
                // Non-file parts have no file name, so ?. keeps null instead of throwing.
                parts[disposition.Name.Value.Trim('"')] = (disposition.FileName.Value?.Trim('"'), await new StreamReader(section.Body).ReadToEndAsync());
            }
            return parts;
        }

        [Fact]
        public void PresenterShowsTheProjectAndLoadsItsPreview()
        {
            byte[] png = { 137, 80, 78, 71, 1, 2, 3 };
            // Only the 256 model preview path of project 5 answers with image bytes; every other
            // path is a 404.
            using var server = new Loopback(r => r.Path == "/api/v1/projects/5/previews/model/256" ? (200, "image/png", png) : (404, null, null));
            // Both statics are saved here and restored in finally, because the presenter reads
            // them rather than taking them as arguments.
            string serverUrl = PublicConstants.PublicServerUrl;
            HttpClient httpClient = CamProjectPresenter.httpClient;
            PublicConstants.PublicServerUrl = server.Url.TrimEnd('/');
            CamProjectPresenter.httpClient = Client("tile");
            try
            {
                var presenter = new CamProjectPresenter(Newtonsoft.Json.JsonConvert.DeserializeObject<CamProject>(ProjectJson));
                // PreviewModel is compared right after this call, so the preview must be loaded by
                // the time loadPreview returns.
                presenter.loadPreview();
                Assert.Equal(png, presenter.PreviewModel);
                // The preview request is sent with the presenter's static client, hence the "tile"
                // token.
                Assert.Equal("Bearer tile", server.Requests.Single().Authorization);
            }
            finally
            {
                PublicConstants.PublicServerUrl = serverUrl;
                CamProjectPresenter.httpClient = httpClient;
            }
        }

        [Fact]
        public void CompanyNamesAreAskedOnceAndTurnBackIntoIds()
        {
            // Only company 811 is known; any other ID gets a 500.
            using var server = new Loopback(r => r.Path == "/api/v1/companies/811" ? Loopback.Json("{\"id\":811,\"name\":\"Dealer 811\"}") : (500, null, null));
            string serverUrl = PublicConstants.PublicServerUrl;
            PublicConstants.PublicServerUrl = server.Url.TrimEnd('/');
            try
            {
                Assert.Equal("Dealer 811", CompanyIdCache.GetCompany(811, Client()));
                // The second lookup is served from the cache, which is why the server records a
                // single request.
                Assert.Equal("Dealer 811", CompanyIdCache.GetCompany(811, Client()));
                Assert.Single(server.Requests);
                // The cache also maps a name back to its ID.
                Assert.Equal(811, CompanyIdCache.GetCachedCompanyId("Dealer 811"));

                // A failed lookup yields "Unknown", and that name is not cached, so no ID comes
                // back for it.
                Assert.Equal("Unknown", CompanyIdCache.GetCompany(812, Client()));
                Assert.Null(CompanyIdCache.GetCachedCompanyId("Unknown"));
            }
            finally
            {
                PublicConstants.PublicServerUrl = serverUrl;
            }
        }

        [Fact]
        public void StartEmptiesTheDownloadCache()
        {
            // Creates the folder first so the stale file can be written even on a fresh machine.
            Directory.CreateDirectory(PublicConstants.CacheFolder);
            string old = Path.Combine(PublicConstants.CacheFolder, "old.stc");
            File.WriteAllText(old, "x");
            // Cleaning removes the files but keeps the folder itself.
            CacheCleaner.CleanCache();
            Assert.False(File.Exists(old));
            Assert.True(Directory.Exists(PublicConstants.CacheFolder));
        }

        /// <summary>
        /// Signs in through Authorizer against the sign-in service at <paramref name="licSys"/>; the browser is an
        /// xdg-open of the test's own, and <paramref name="browse"/> does what the user does there with the address it opens.
        /// </summary>
        private static async Task<Authorizer> SignIn(string licSys, Func<string, HttpClient, Task> browse)
        {
            // Saved so the finally block can put the sign-in URL back for other tests.
            string saved = LicenseManagerLib.Model.Settings.Settings.LicSysUrl;
            LicenseManagerLib.Model.Settings.Settings.LicSysUrl = licSys;
            // A temp folder holds the fake browser, and the original PATH is kept for restoring.
            string browser = Directory.CreateTempSubdirectory().FullName, path = Environment.GetEnvironmentVariable("PATH");
            // The script writes its first argument, the address to open, to a file named after
            // itself plus ".url" in the same folder.
            File.WriteAllText(Path.Combine(browser, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"$0.url\"\n");
            // The script must be executable to be run from PATH; this uses Unix file modes.
            File.SetUnixFileMode(Path.Combine(browser, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            // Prepending the folder makes this xdg-open be found before any other on PATH.
            Environment.SetEnvironmentVariable("PATH", browser + ":" + path);
            try
            {
                var authorizer = new Authorizer();
                // Authorize runs on the thread pool because it waits for the browser's redirect,
                // which this method has to send.
                var signIn = Task.Run(authorizer.Authorize);
                // The loop below polls every 50 ms until the address file is non-empty or sign-in
                // ends early.
                string url = Path.Combine(browser, "xdg-open.url");
                while (!signIn.IsCompleted && !(File.Exists(url) && File.ReadAllText(url).Length > 0)) await Task.Delay(50);
                // If sign-in finished before the browser was opened, browse is skipped and the
                // await below surfaces the outcome.
                if (!signIn.IsCompleted)
                {
                    using var http = new HttpClient();
                    await browse(File.ReadAllText(url).Trim(), http);
                }
                // Awaiting rethrows whatever Authorize threw, which is how the refusal test sees
                // UnauthorizedAccessException.
                await signIn;
                return authorizer;
            }
            finally
            {
                // PATH and the sign-in URL are restored whether sign-in succeeded or threw.
                Environment.SetEnvironmentVariable("PATH", path);
                LicenseManagerLib.Model.Settings.Settings.LicSysUrl = saved;
            }
        }

        [Fact]
        public async Task RefusedSignInIsUnauthorized()
        {
            // The sign-in service (its discovery document) is served here; the browser is sent back with its refusal.
            using var service = new Loopback(r =>
            {
                // The discovery document builds every endpoint from the program's authority
                // constant, and the key set at /certs is empty.
                string authority = LicenseManagerLib.Model.Common.PublicConstants.KEYCLOAK_LICSYS_AUTHORITY_URL;
                return r.Path.EndsWith("/certs") ? Loopback.Json("{\"keys\":[]}") : Loopback.Json(new JObject
                {
                    ["issuer"] = authority, ["authorization_endpoint"] = authority + "/auth", ["token_endpoint"] = authority + "/token", ["jwks_uri"] = authority + "/certs"
                }.ToString());
            });

            // The browser callback sends error=access_denied with the original state to the
            // redirect address, and sign-in must then fail as unauthorized.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => SignIn(service.Url.TrimEnd('/'), async (url, http) =>
            {
                var query = QueryHelpers.ParseQuery(new Uri(url).Query);
                await http.GetAsync(query["redirect_uri"] + "?error=access_denied&state=" + query["state"]);
            }));
        }

        [Fact]
        public async Task SignInGivesTheUserOfTheFormsEmailWithRoleAndCompany()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(data, "users"));
            File.WriteAllText(Path.Combine(data, "users", "dealer@example.com.json"), "{\"name\":\"Dealer\",\"roles\":\"dealer\",\"group\":811}");
            // Starts the stub web server as a separate process; disposing it kills that process.
            using var server = new StandInServer(data);

            var authorizer = await SignIn(server.Url.TrimEnd('/'), async (url, http) =>
            {
                // The sign-in page must offer a login_hint field before the form is sent with it.
                Assert.Contains("name=\"login_hint\"", await http.GetStringAsync(url));
                // The form sent: its redirect back to the program's own address carries the code.
                (await http.GetAsync(url + "&login_hint=" + Uri.EscapeDataString("dealer@example.com"))).EnsureSuccessStatusCode();
                // Then requests the program's redirect address with this path and query, after
                // which Authorize completes.
                await http.GetAsync(QueryHelpers.ParseQuery(new Uri(url).Query)["redirect_uri"] + "/?auth-desktop-lm");
            });

            // Login, role and company come from the user file written above.
            Assert.Equal("dealer@example.com", authorizer.User.Login);
            Assert.Equal(ProjectsLib.Model.User.UserRole.DEALER, authorizer.User.Role);
            Assert.Equal(811, authorizer.User.CompanyId);
        }
    }
}
