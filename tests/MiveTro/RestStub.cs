/*
 * Answers HTTP requests on a fixed loopback address with scripted status and body pairs, so a test
 * can set up a device's REST replies and then inspect what was sent. The constructor starts the
 * listener and a background thread that runs Serve. On fills the reply table. Serve logs each
 * request in Requests before it picks a reply from that table. The test thread and the serving
 * thread use both tables, so each is locked. Dispose closes the listener, which ends the serving
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Tests.MiveTro
{
    /// <summary>
    /// Test helper: a device REST API stand-in on http://127.0.0.11:80/ that answers each request
    /// with the canned reply registered for its method and path (below /api/1.0/rest/), and records
    /// every request it sees. Unknown requests get 404.
    /// </summary>
    public sealed class RestStub : IDisposable
    {
        public const string Ip = "127.0.0.11";

        /// <summary>
        /// One logged request: the path, unescaped and without the REST prefix; the query,
        /// unescaped and without its '?'; the body read as UTF-8; and the Range header, or null
        /// when there is none.
        /// </summary>
        public class Seen
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
            public string Range;
        }

        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keyed "METHOD path", for example "GET shares/a b". A second On with the same key
        /// replaces the first.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, string>> _replies = new Dictionary<string, Tuple<int, string>>();
        private readonly Thread _thread;

        public List<Seen> Requests = new List<Seen>();

        public RestStub()
        {
            _listener.Prefixes.Add("http://" + Ip + ":80/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>Registers the reply for "METHOD path", path relative to the REST root, unescaped.</summary>
        public RestStub On(string method, string path, int status, string body)
        {
            lock (_replies)
            {
                _replies[method + " " + path] = Tuple.Create(status, body);
            }
            return this;
        }

        /// <summary>The last request seen for the path, or null.</summary>
        public Seen Last(string path)
        {
            lock (Requests)
            {
                return Requests.FindLast(r => r.Path == path);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. Once Dispose closes the listener
                    // it throws, and the thread returns.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string raw = context.Request.RawUrl;
                int q = raw.IndexOf('?');
                // Example: "/api/1.0/rest/shares/a%20b?x=1" gives the path "shares/a b", and
                // below, the Query "x=1".
                string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
                // 14 is the length of "/api/1.0/rest/". A path outside that prefix is kept whole,
                // so it only matches a reply registered under the full path.
                path = path.StartsWith("/api/1.0/rest/") ? path.Substring(14) : path;
                var seen = new Seen { Method = context.Request.HttpMethod, Path = path, Query = q < 0 ? "" : Uri.UnescapeDataString(raw.Substring(q + 1)), Range = context.Request.Headers["Range"] };
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    seen.Body = reader.ReadToEnd();
                }
                lock (Requests)
                {
                    Requests.Add(seen);
                }
                Tuple<int, string> reply;
                lock (_replies)
                {
                    // The key is built the same way as in On, so the method's case and the
                    // unescaped path must match exactly.
                    if (!_replies.TryGetValue(seen.Method + " " + path, out reply))
                    {
                        reply = Tuple.Create(404, "<error>not found</error>");
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                // Only a body that starts with "{" is sent as JSON; every other body, including
                // the 404 one, is sent as XML.
                context.Response.ContentType = reply.Item2.StartsWith("{") ? "application/json" : "application/xml";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
