/*
 * Implements the OidcClient IBrowser contract by opening the user's default browser and waiting
 * for the redirect on a loopback listener. The port is fixed in the constructor, either given or
 * picked by briefly binding port 0, so the caller can build the matching redirect URI before login
 * starts. InvokeAsync starts a new LoopbackHttpListener on that port, passes it the request
 * callback, and launches the start URL. It then turns the captured query string, a timeout or an
 * error into a BrowserResult.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using IdentityModel.OidcClient.Browser;
using System.Diagnostics;
using LicenseManagerLib.Controller.Log;

namespace LicenseManagerLib.Controller.AuthViaBrowserConnector
{
    public class SystemBrowser : IBrowser
    {
        public int Port { get; }

        /// <summary>
        /// Handler for every request the listener receives; its result decides when the listener
        /// shuts down.
        /// </summary>
        private Func<HttpContext, Task<LoopbackHttpListener.ProcessContextResult>> _browserContext;
        
        private readonly string _path;

        public SystemBrowser(Func<HttpContext, Task<LoopbackHttpListener.ProcessContextResult>> browserContext, int? port = null, string path = null )
        {
            _path = path;
            _browserContext = browserContext; 

            if (!port.HasValue)
            {
                Port = GetRandomUnusedPort();
            }
            else
            {
                Port = port.Value;
            }
        }

        private int GetRandomUnusedPort()
        {
            // Binding to port 0 makes the operating system pick a free port, which is read back
            // and released before the loopback server binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // The listener is not disposed here. It keeps serving after this method returns, until
            // the callback returns needDispose.
            var listener = new LoopbackHttpListener(Port, _path);
            listener.browserContext = _browserContext; 
            OpenBrowser(options.StartUrl);
            
            try
            {
                // Waits up to 300 seconds, matching the listener's default timeout.
                var result = await listener.WaitForCallbackAsync(300, cancellationToken);
                if (string.IsNullOrWhiteSpace(result))
                {
                    // A request with no query string still completes the wait but is reported as
                    // an error.
                    return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = "Empty response." };
                }

                return new BrowserResult { Response = result, ResultType = BrowserResultType.Success };
            }
            catch (TaskCanceledException ex)
            {
                // Awaiting the task after TrySetCanceled throws TaskCanceledException, so both
                // timeout and token cancellation are reported as UserCancel.
                return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = ex.Message };
            }
            catch (Exception ex)
            {
                return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = ex.Message };
            }
        }

        /// <summary>
        /// Tries a plain Process.Start first. If that throws, it retries by platform: shell execute
        /// on Windows, xdg-open on Linux, open on macOS. On any other platform it rethrows the
        /// original exception.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch
            {
                // hack because of this: https://github.com/dotnet/corefx/issues/10361
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
