/*
 * An HTTP test server on 127.0.0.1. A background loop handles one request at a time: it reads the
 * whole body, queues a Received in Requests and answers with the handler's status, type and body.
 * Json builds a 200 JSON reply. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Program.Tests
{
    /// <summary>A request as the loopback server received it.</summary>
    public record Received(string Method, string Path, string Query, string ContentType, string Authorization, byte[] Body)
    {
        /// <summary>
        /// Decodes the recorded body as UTF-8.
        /// </summary>
        public string Text => Encoding.UTF8.GetString(Body);
    }

    /// <summary>An HttpListener on 127.0.0.1 that records each request and answers it with the handler's reply.</summary>
    public sealed class Loopback : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public ConcurrentQueue<Received> Requests { get; } = new ConcurrentQueue<Received>();
        public string Url { get; }

        /// <summary>
        /// The handler may return a null content type, which leaves the header unset, or a null
        /// body, which sends an empty one.
        /// </summary>
        public Loopback(Func<Received, (int status, string contentType, byte[] body)> handler)
        {
            // HttpListener prefixes must end with "/".
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Once the listener is closed the pending GetContextAsync throws, and the
                    // catch ends the loop quietly.
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    var ms = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(ms);
                    var r = new Received(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, ctx.Request.Url.Query,
                        ctx.Request.ContentType, ctx.Request.Headers["Authorization"], ms.ToArray());
                    // Queued before the handler runs, so tests see requests in the order they
                    // arrived.
                    Requests.Enqueue(r);
                    var (status, type, body) = handler(r);
                    ctx.Response.StatusCode = status;
                    if (type != null) ctx.Response.ContentType = type;
                    body ??= Array.Empty<byte>();
                    // The length is declared even for HEAD, but the body is written only for other
                    // methods.
                    ctx.Response.ContentLength64 = body.Length;
                    if (r.Method != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        public static (int, string, byte[]) Json(string json) => (200, "application/json", Encoding.UTF8.GetBytes(json));

        /// <summary>
        /// Binding to port 0 makes the OS choose a port. The listener is stopped at once, so the
        /// port is free again when the caller uses it, though another socket may take it in
        /// between.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
