/*
 * Serves HTTP on a loopback address for the helper tests. The constructor finds a free port,
 * starts an HttpListener on it and starts a background thread that passes each incoming request to
 * the thread pool. Answer records the request, calls the handler, which may set the status or
 * headers, and writes the returned text as UTF-8. Dispose closes the listener, which makes
 * GetContext throw and ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.HttpHelper
{
    /// <summary>
    /// HttpListener on this helper's loopback address 127.0.0.18 and a free port. Each request is
    /// recorded and answered by the handler, which returns status and body.
    /// </summary>
    public class LocalServer : IDisposable
    {
        public const string Address = "127.0.0.18";

        readonly HttpListener _listener = new HttpListener();
        readonly Func<HttpListenerRequest, string, HttpListenerResponse, string> _handler;

        /// <summary>Method, raw URL, body and Cookie header of each request, in order.</summary>
        public List<string[]> Requests { get; } = new List<string[]>();

        public string BaseUrl { get; }

        public LocalServer(Func<HttpListenerRequest, string, HttpListenerResponse, string> handler)
        {
            _handler = handler;
            // Binding a TcpListener to port 0 lets the system choose a free port, which is
            // released again before HttpListener registers its prefix on it.
            var probe = new TcpListener(IPAddress.Parse(Address), 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://" + Address + ":" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { return; }
                // Each request is answered on a pool thread, so a slow handler does not hold up
                // later requests.
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            try
            {
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (Requests)
                {
                    // The lock matters because several Answer calls can run at once on pool
                    // threads while tests read Requests.
                    Requests.Add(new[] { ctx.Request.HttpMethod, ctx.Request.RawUrl, body, ctx.Request.Headers["Cookie"] });
                }
                // A null from the handler is sent as an empty body. Content-Length is set from the
                // encoded byte count before writing.
                byte[] reply = Encoding.UTF8.GetBytes(_handler(ctx.Request, body, ctx.Response) ?? string.Empty);
                ctx.Response.ContentLength64 = reply.Length;
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch { }
        }
    }
}
