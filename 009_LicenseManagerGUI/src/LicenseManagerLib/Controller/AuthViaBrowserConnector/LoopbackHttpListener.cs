/*
 * Hosts a small Kestrel server on a loopback URL that captures the browser's redirect back to the
 * app. Each request first goes to the browserContext callback if one is set, then tries to
 * complete a shared TaskCompletionSource with the raw query string. WaitForCallbackAsync returns
 * that task and cancels it on timeout or cancellation. Dispose shuts the host down in the
 * background after a 500 ms delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using LicenseManagerLib.Controller.Log;

namespace LicenseManagerLib.Controller.AuthViaBrowserConnector
{
    public class LoopbackHttpListener : IDisposable
    {
        const int DefaultTimeout = 300; // 5 mins (in seconds)

        IWebHost _host;
        /// <summary>
        /// It completes at most once, so the query string of the first request of any kind becomes
        /// the callback result and later TrySetResult calls do nothing.
        /// </summary>
        TaskCompletionSource<string> _source = new TaskCompletionSource<string>();
        string _url;

        public string Url => _url;
        
        public Func<Task<string>> authSuccessUserName = null;
        public Func<Task<string>> authSuccessIdToken = null;
        
        public Func<HttpContext, Task<LoopbackHttpListener.ProcessContextResult>> browserContext = null;  
        /// <summary>
        /// A leading slash is trimmed, so path "/cb" on port 5000 gives a loopback URL ending in
        /// ":5000/cb". Start binds the port synchronously and throws if the port is taken.
        /// </summary>
        public LoopbackHttpListener(int port, string path = null)
        {
            path = path ?? String.Empty;
            if (path.StartsWith("/")) path = path.Substring(1);
            _url = $"http://127.0.0.1:{port}/{path}";
             
            _host = new WebHostBuilder()
                .UseKestrel()
                .UseUrls(_url)
                .Configure(Configure)
                .Build();
            _host.Start();
        }
        
        /// <summary>
        /// Returns at once; the host is disposed on a background task 500 ms later, leaving time
        /// for the current response to be written.
        /// </summary>
        public void Dispose()
        {
            Task.Run(async () =>
            {
                await Task.Delay(500);
                _host.Dispose();
                Logger.Log(_url + " local server disposed");
            });
        }

        public event Action AuthDesktopLM;
        void Configure(IApplicationBuilder app)
        {
            app.Run(async ctx =>
            { 
                if (browserContext != null)
                {
                    LoopbackHttpListener.ProcessContextResult result = await browserContext(ctx);
                    // The callback decides when the server stops, so the listener can outlive the
                    // first redirect and keep serving logout and re-login requests.
                    if (result.needDispose)
                    {
                        Dispose();
                    }
                }
                _source.TrySetResult(ctx.Request.QueryString.Value); 
                
                return; 
            });
        }
        
        /// <summary>
        /// Counts elapsed time in 10 ms ticks, so 300 seconds is about 30000 iterations.
        /// TrySetCanceled does nothing if a result was already set, so an earlier callback result
        /// stands. The poller keeps running until the timeout or cancellation even after a result
        /// arrives.
        /// </summary>
        public Task<string> WaitForCallbackAsync(int timeoutInSeconds = DefaultTimeout, CancellationToken cancellationToken = default)
        {
            Task.Run(async () =>
            {
                var totalTime = timeoutInSeconds * 1000;
                var currentTime = 0;
                while (currentTime <= totalTime && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(10);
                    currentTime += 10;
                }
                _source.TrySetCanceled();
            });

            return _source.Task;
        }

        public struct ProcessContextResult
        {
            public bool needDispose;
            
            public ProcessContextResult(bool needDispose)
            {
                this.needDispose = needDispose;
            }
        }
    }
}
