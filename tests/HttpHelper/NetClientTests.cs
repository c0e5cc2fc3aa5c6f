/*
 * Exercises BaseWebRequest through ProbeRequest, whose method, URL and body come from its
 * constructor and whose result is the reply text. The LocalServer echoes "METHOD:body", holds
 * /slow until _release is set or five seconds pass, answers /secret with 401 and answers /broken
 * with 500. The tests cover the blocking Begin and the BeginAsync/EndAsync pair with its callback
 * and Completed event. They also cover the Timeout, Unauthorized, NetworkError and Cancelled
 * result types.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using WDHttpHelper;
using Xunit;

namespace Tests.HttpHelper
{
    public class ProbeArgs : BaseRequestEventArgs
    {
        public string Body { get; set; }
    }

    /// <summary>
    /// The smallest BaseWebRequest: method, URL and body from the constructor; the reply text as
    /// the result.
    /// </summary>
    public class ProbeRequest : BaseWebRequest<ProbeArgs>
    {
        readonly string _method;
        readonly string _url;
        readonly string _body;

        public ProbeRequest(string method, string url, string body = null)
        {
            _method = method;
            _url = url;
            _body = body;
        }

        protected override string Method { get { return _method; } }
        protected override string Url { get { return _url; } }
        protected override string BodyData { get { return _body; } }

        /// <summary>
        /// The base class may hand over either a Stream or a string, and both end up as Body.
        /// </summary>
        protected override ProbeArgs GetResults(object result)
        {
            var stream = result as Stream;
            return new ProbeArgs { Body = stream != null ? new StreamReader(stream).ReadToEnd() : (string)result };
        }
    }

    public class NetClientTests : IDisposable
    {
        /// <summary>
        /// Keeps /slow handlers waiting. Dispose sets it so that any still-pending handler returns
        /// before the listener closes.
        /// </summary>
        readonly ManualResetEvent _release = new ManualResetEvent(false);
        readonly LocalServer _server;

        public NetClientTests()
        {
            _server = new LocalServer((req, body, resp) =>
            {
                switch (req.Url.AbsolutePath)
                {
                    case "/slow":
                        // The wait is capped at five seconds, so a request that is never released
                        // still gets its "late" reply.
                        _release.WaitOne(5000);
                        return "late";
                    case "/secret":
                        resp.StatusCode = 401;
                        return "";
                    case "/broken":
                        resp.StatusCode = 500;
                        return "";
                    default:
                        return req.HttpMethod + ":" + body;
                }
            });
        }

        public void Dispose()
        {
            _release.Set();
            _server.Dispose();
        }

        [Fact]
        public void BeginGetsAndReturnsTheResults()
        {
            ProbeArgs results = new ProbeRequest("GET", _server.BaseUrl + "echo").Begin(5000);
            Assert.Equal(BaseRequestEventArgs.ResultType.Success, results.Result);
            Assert.Equal("GET:", results.Body);
        }

        [Fact]
        public void BeginAsyncUploadsAndReportsToCallbackAndCompleted()
        {
            foreach (string method in new[] { "PUT", "POST", "DELETE" })
            {
                var request = new ProbeRequest(method, _server.BaseUrl + "echo", "data");
                ProbeArgs fromCallback = null;
                ProbeArgs fromEvent = null;
                var done = new ManualResetEvent(false);
                request.Completed += (s, e) => { fromEvent = e; done.Set(); };

                // The user token comes back in the results' UserToken. The callback, the Completed
                // event and EndAsync all see the same results object, as the Same assertions
                // check.
                request.BeginAsync("token", r => fromCallback = r);

                ProbeArgs results = request.EndAsync(5000);
                Assert.True(done.WaitOne(5000));
                Assert.Equal(method + ":data", results.Body);
                Assert.Equal("token", results.UserToken);
                Assert.Same(results, fromCallback);
                Assert.Same(results, fromEvent);
                // The request object has already run once, so a second BeginAsync throws
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => request.BeginAsync());
            }
        }

        [Fact]
        public void TimeoutUnauthorizedAndNetworkErrorResults()
        {
            // Begin waits only 200 ms while the server holds /slow, so the result is Timeout.
            Assert.Equal(BaseRequestEventArgs.ResultType.Timeout, new ProbeRequest("GET", _server.BaseUrl + "slow").Begin(200).Result);

            ProbeArgs unauthorized = new ProbeRequest("GET", _server.BaseUrl + "secret").Begin(5000);
            Assert.Equal(BaseRequestEventArgs.ResultType.Unauthorized, unauthorized.Result);
            // A 401 maps to Unauthorized. A 500 and a refused connection both map to NetworkError,
            // and each case keeps its WebException in Ex.
            Assert.IsType<WebException>(unauthorized.Ex);

            ProbeArgs broken = new ProbeRequest("PUT", _server.BaseUrl + "broken", "x").Begin(5000);
            Assert.Equal(BaseRequestEventArgs.ResultType.NetworkError, broken.Result);
            Assert.IsType<WebException>(broken.Ex);

            ProbeArgs refused = new ProbeRequest("GET", "http://" + LocalServer.Address + ":1/").Begin(5000);
            Assert.Equal(BaseRequestEventArgs.ResultType.NetworkError, refused.Result);
            Assert.IsType<WebException>(refused.Ex);
        }

        [Fact]
        public void CancelRequestEndsWithCancelled()
        {
            var request = new ProbeRequest("GET", _server.BaseUrl + "slow");
            request.BeginAsync("token");
            // Polls every 50 ms, for at most 2.5 seconds, until the server has recorded the
            // request, so the cancel hits a request already in flight.
            for (int i = 0; i < 50 && _server.Requests.Count == 0; i++)
            {
                Thread.Sleep(50);
            }

            request.CancelRequest();

            ProbeArgs results = request.EndAsync(5000);
            // A cancelled request still reports through EndAsync and keeps its user token.
            Assert.Equal(BaseRequestEventArgs.ResultType.Cancelled, results.Result);
            Assert.Equal("token", results.UserToken);
        }
    }
}
