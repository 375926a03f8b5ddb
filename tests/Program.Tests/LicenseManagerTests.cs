/*
 * Tests the licence manager's library and GUI model in process. Remote and Lic build licences
 * whose remote part is AVAILABLE, so each case sets only the field it checks. The activation,
 * sorting and filter tests call the model directly. The netlock and browser tests talk over real
 * loopback sockets on ports the OS hands out, and stop their listeners in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using LicenseManagerGUI.Helpers;
using LicenseManagerGUI.Model.Comparators;
using LicenseManagerGUI.Model.Filter;
using LicenseManagerGUI.Model.Presenters;
using LicenseManagerLib.Controller.AuthViaBrowserConnector;
using LicenseManagerLib.Controller.NativeConnector;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Dongle;
using LicenseManagerLib.Model.License;
using LicenseManagerLib.Model.User;
using Microsoft.AspNetCore.Http;
using Xunit;
using License = LicenseManagerLib.Model.License.License;

namespace Program.Tests
{
    // The licence manager's WPF classes that name App or a WPF interface (App, the value converters,
    // CustomFilter's constructor, LicensePresenter.Status) can't be loaded here: they are tested around.
    public class LicenseManagerTests
    {
        /// <summary>
        /// Defaults give an unbound licence with id 7, no KeyId and a null ExpirationDate. The
        /// Account case below shows that a null date does not block activation.
        /// </summary>
        private static RemoteLicense Remote(string protection, bool bind = false, string keyId = "", DateTime? end = null, long id = 7) =>
            new RemoteLicense { Id = id, ProtectionTypeName = protection, Bind = bind, KeyId = keyId, ExpirationDate = end, RemoteStatus = RemoteStatus.AVAILABLE };

        /// <summary>
        /// Only the remote side is set; LocalLicense stays null.
        /// </summary>
        private static License Lic(RemoteLicense remote) => new License { RemoteLicense = remote };

        [Fact]
        public void ActivationIsRefusedForExpiredForeignBoundOrMissingDongle()
        {
            // A new User is not authorized until IsAuthorized is set below, and the Account case
            // depends on that.
            var user = new User();
            var none = new List<Dongle>();
            // Thirty days ahead, so expiry cannot be the reason a bound case fails.
            var future = DateTime.Now.AddDays(30);

            // The key check ignores case: KeyId "1234abcd" matches machine code "1234ABCD".
            Assert.True(Lic(Remote("Software", true, "1234abcd", future)).CanBeActivated(user, none, "1234ABCD"));
            Assert.False(Lic(Remote("Software", true, "FFFF0000", future)).CanBeActivated(user, none, "1234ABCD"));
            // The same foreign key that refuses Software does not refuse the Online type.
            Assert.True(Lic(Remote("Online", true, "FFFF0000", future)).CanBeActivated(user, none, "1234ABCD"));
            // Unbound but expired yesterday, so it is refused.
            Assert.False(Lic(Remote("Software", false, "", DateTime.Now.AddDays(-1))).CanBeActivated(user, none, "1234ABCD"));
            var rejected = Remote("Software");
            // Everything else is valid, so only the REJECTED status refuses it.
            rejected.RemoteStatus = RemoteStatus.REJECTED;
            Assert.False(Lic(rejected).CanBeActivated(user, none, "1234ABCD"));

            // A Seat licence bound to "D-42" needs a connected dongle whose Id equals that KeyId;
            // the machine code plays no part.
            var seat = Lic(Remote("Seat", true, "D-42"));
            Assert.False(seat.CanBeActivated(user, none, "1234ABCD"));
            Assert.True(seat.CanBeActivated(user, new List<Dongle> { new Dongle { Id = "D-42" } }, "1234ABCD"));

            var account = Lic(Remote("Account"));
            // An Account licence needs an authorized user, and an empty machine code does no harm.
            Assert.False(account.CanBeActivated(user, none, ""));
            user.IsAuthorized = true;
            Assert.True(account.CanBeActivated(user, none, ""));

            // With no remote part, the result follows LocalStatus alone.
            Assert.True(new License { LocalLicense = new CAMLicense { LocalStatus = LocalStatus.LICENSE_AVAILABLE } }.CanBeActivated(user, none, ""));
            Assert.False(new License { LocalLicense = new CAMLicense { LocalStatus = LocalStatus.INVALID_LICENSE } }.CanBeActivated(user, none, ""));
            // The local and remote parts carry different ids (1 and 2), and that pairing is
            // refused.
            Assert.False(new License { LocalLicense = new CAMLicense { Id = 1, LocalStatus = LocalStatus.LICENSE_AVAILABLE }, RemoteLicense = Remote("Software", id: 2) }.CanBeActivated(user, none, ""));
            // A licence with neither part is refused.
            Assert.False(new License().CanBeActivated(user, none, ""));
        }

        [Fact]
        public void AccountLicencesSortFirst()
        {
            // Account licences sit at positions 2 and 4 among other types, so the comparer must
            // move both to the front.
            var list = new List<License> { Lic(Remote("Software", id: 1)), Lic(Remote("Account", id: 2)), Lic(Remote("Dongle", id: 3)), Lic(Remote("Account", id: 4)) };
            list.Sort(new LicAccountFirstComparer());
            Assert.Equal(ProtectionType.Account, ProtectionTypeConverter.FromString(list[0].ProtectionType));
            Assert.Equal(ProtectionType.Account, ProtectionTypeConverter.FromString(list[1].ProtectionType));
            // Only the split is checked; the order inside each group is not.
            Assert.DoesNotContain(list.GetRange(2, 2), l => l.ProtectionType == "Account");
        }

        [Fact]
        public void UncheckedFilterHidesOnlyItsOwnLicences()
        {
            // The constructor names the program through a WPF value converter; the filter's items are set here.
            var filter = (CustomFilter)RuntimeHelpers.GetUninitializedObject(typeof(CustomFilter));
            // The third argument is the checked state: CAM and Dongle are on, Postprocessors,
            // Trial and Netlock are off. The null entry must be skipped by NeedShowLic, and the
            // callbacks do nothing.
            filter.Filters = new ObservableCollection<FilterMenuItem>
            {
                new FilterMenuItem(FilterType.CAM, "CAM", true, s => { }),
                new FilterMenuItem(FilterType.Postprocessors, "Post", false, s => { }),
                null,
                new FilterMenuItem(FilterType.Trial, "Trial", false, s => { }),
                new FilterMenuItem(FilterType.Dongle, "Dongle", true, s => { }),
                new FilterMenuItem(FilterType.Netlock, "NetLock", false, s => { })
            };
            LicensePresenter Present(LocalLicense local) => new LicensePresenter(new License { LocalLicense = local });

            // Nothing unchecked matches a commercial Dongle CAM licence, so it is shown.
            Assert.True(filter.NeedShowLic(Present(new CAMLicense { ProtectionTypeName = "Dongle", LicenseType = "Commercial" })));
            // Hidden by the unchecked Trial item.
            Assert.False(filter.NeedShowLic(Present(new CAMLicense { ProtectionTypeName = "Software", LicenseType = "Trial" })));
            Assert.False(filter.NeedShowLic(Present(new CAMLicense { ProtectionTypeName = "NetLock", LicenseType = "Commercial" })));
            // A Postprocessor container is hidden by the unchecked Postprocessors item, while the
            // Schema container on the next line is shown.
            Assert.False(filter.NeedShowLic(Present(new ContainerLicense { ContainerType = "Postprocessor", ProtectionTypeName = "Software", LicenseType = "Commercial" })));
            Assert.True(filter.NeedShowLic(Present(new ContainerLicense { ContainerType = "Schema", ProtectionTypeName = "Software", LicenseType = "Commercial" })));
        }

        [Fact]
        public void WithoutTheNativeLicenceLibraryNothingIsLicensed()
        {
            // CAMLM.dll is not here: no licence is read, no machine code made, no file activated.
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "7.stj");
            File.WriteAllText(file, "id=7\nprotection=Software\nactive=1\n");
            // The expected fallbacks are a null licence, an empty machine code and a failed
            // activation.
            Assert.Null(CAMLMConnector.GetCAMLicenseFromFile(file, new User { Login = "user" }));
            Assert.Equal("", CAMLMConnector.GenerateCMcode());
            Assert.False(CAMLMConnector.ActivateLicenseFile(file, "ABCD-1234"));
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port. The task accepts one client and makes one read of
        /// at most 64 bytes. It replies only to the exact text "Get_Port\n"; any other request has
        /// its connection closed without a reply.
        /// </summary>
        private static TcpListener ServePort(string answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var buffer = new byte[64];
                int n = await stream.ReadAsync(buffer, 0, buffer.Length);
                if (Encoding.UTF8.GetString(buffer, 0, n) == "Get_Port\n")
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(answer));
            });
            // Returned so the caller can read its port and stop it; the accept task itself is
            // never awaited.
            return listener;
        }

        [Fact]
        public async Task NetlockServerPortIsAskedFromTheHost()
        {
            var server = ServePort("STPort:10123");
            try
            {
                int port = ((IPEndPoint)server.LocalEndpoint).Port;
                // The reply "STPort:10123" is parsed to port 10123.
                Assert.Equal(10123, await NetlockServerHelper.GetConnectionPortToHostAsync("127.0.0.1", port));
            }
            finally { server.Stop(); }

            var other = ServePort("Busy");
            try
            {
                // A reply not in the STPort form gives 0.
                Assert.Equal(0, await NetlockServerHelper.GetConnectionPortToHostAsync("127.0.0.1", ((IPEndPoint)other.LocalEndpoint).Port));
            }
            finally { other.Stop(); }
            // A plain name counts as a host name; a dotted IPv4 address does not.
            Assert.True(NetlockServerHelper.IsHostName("server1"));
            Assert.False(NetlockServerHelper.IsHostName("127.0.0.1"));
        }

        [Fact]
        public async Task LoopbackListenerAnswersTheBrowser()
        {
            // FreePort finds a port that was free a moment ago and then releases it for this
            // listener.
            var listener = new LoopbackHttpListener(Loopback.FreePort());
            // The handler writes the page the browser sees and returns a ProcessContextResult
            // built with false.
            listener.browserContext = async ctx =>
            {
                await ctx.Response.WriteAsync("signed in " + ctx.Request.Query["code"]);
                return new LoopbackHttpListener.ProcessContextResult(false);
            };
            try
            {
                // Started before the request is sent, so the listener is already waiting when the
                // HTTP call arrives.
                var callback = listener.WaitForCallbackAsync(10);
                using var http = new HttpClient();
                Assert.Equal("signed in 42", await http.GetStringAsync(listener.Url + "?code=42&state=s"));
                // The callback result is the raw query string, leading "?" included.
                Assert.Equal("?code=42&state=s", await callback);
            }
            finally { listener.Dispose(); }
        }
    }
}
