/*
 * Tests WDHttpHelper's HttpHelper against a LocalServer whose handler answers fixed paths under
 * /rest/. One path sets a cookie, one returns an item as XML and another as JSON, one returns a
 * 500 with an XML error body, one returns a 404, and anything else gets plain text. Each test
 * builds requests with GetRequest on the _rest base and reads them through one of the helper's
 * response readers. It then checks the server's recorded requests, LastHttpStatusCode or the
 * messages sent to LogString. xUnit creates the class once per test, so each test gets its own
 * server and helper, and Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Xml;
using WDHttpHelper;
using Xunit;
using WebHelper = WDHttpHelper.HttpHelper;

namespace Tests.HttpHelper
{
    /// <summary>
    /// The lowercase names with an empty namespace let this one type match both
    /// &lt;item&gt;&lt;name/&gt;&lt;size/&gt;&lt;/item&gt; and the JSON object
    /// {"name":..,"size":..}. Order puts name before size, which the exact JSON string in the
    /// JsonHelper test relies on.
    /// </summary>
    [DataContract(Name = "item", Namespace = "")]
    public class Item
    {
        [DataMember(Name = "name", Order = 1)]
        public string Name { get; set; }

        [DataMember(Name = "size", Order = 2)]
        public int Size { get; set; }
    }

    public class HttpHelperTests : IDisposable
    {
        /// <summary>
        /// Routing looks only at the path, so query parameters such as rest_method never change the
        /// answer. Any unlisted path, such as /rest/text, gets the 10-byte body "plain text", which
        /// the MemoryStream length check below counts.
        /// </summary>
        readonly LocalServer _server = new LocalServer((req, body, resp) =>
        {
            switch (req.Url.AbsolutePath)
            {
                case "/rest/cookie":
                    // The helper's cookie store keeps this sid, and the recorded Cookie header of
                    // the later POST in the first test shows it being sent back.
                    resp.Headers.Add("Set-Cookie", "sid=abc; Path=/");
                    return "ok";
                case "/rest/item.xml":
                    return "<item><name>disk</name><size>42</size></item>";
                case "/rest/item.json":
                    return "{\"name\":\"disk\",\"size\":42}";
                case "/rest/fail":
                    resp.StatusCode = 500;
                    // The error body on a 500 lets GetWebExceptionResponse be checked for reading
                    // the reply body out of a failed request, not just its status.
                    return "<device_registration><error_message>Device already registered</error_message></device_registration>";
                case "/rest/missing":
                    resp.StatusCode = 404;
                    return "no such";
                default:
                    return "plain text";
            }
        });
        /// <summary>
        /// The configuration is null, which leaves RetryCount and SleepTime at the defaults
        /// asserted later (15 and ten seconds). "Root" is the name ConvertPath puts in front of
        /// paths it maps.
        /// </summary>
        readonly WebHelper _http = new WebHelper(null, "Root");
        /// <summary>
        /// Collects every message the helper passes to LogString: GetRequest logs the request URL,
        /// and ignored errors log a line starting "Ignore: ".
        /// </summary>
        readonly List<string> _logged = new List<string>();
        readonly Uri _rest;

        public HttpHelperTests()
        {
            // The base ends in a slash, and the expected URLs below are this string with the
            // parameter appended, e.g. base + "cookie?rest_method=GET".
            _rest = new Uri(_server.BaseUrl + "rest/");
            _http.LogString = (m, l) => _logged.Add(m);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        HttpWebRequest Request(string param)
        {
            return _http.GetRequest(_rest, param);
        }

        [Fact]
        public void GetRequestAddsRestMethodOncePostsEmptyAndKeepsCookies()
        {
            // A plain GET gets rest_method=GET appended to its query, and the full URL is logged.
            var get = Request("cookie");
            Assert.Equal("GET", get.Method);
            Assert.Equal(_rest + "cookie?rest_method=GET", get.RequestUri.ToString());
            Assert.Contains(get.RequestUri.ToString(), _logged);
            Assert.Equal("ok", _http.GetResponseString(get));
            Assert.Equal("abc", _http.Cookies.GetCookies(_rest)["sid"].Value);

            // A parameter that already names rest_method=PUT gets no second rest_method. A POST
            // with no body is sent with Content-Length 0.
            var post = _http.GetRequest(_rest, "text?a=1&rest_method=PUT", "POST");
            Assert.Equal(0, post.ContentLength);
            Assert.Equal("plain text", _http.GetResponseString(post));
            // The recorded row is method, raw URL, body and Cookie header. The empty body and
            // sid=abc show the cookie from the first response went out with this request.
            Assert.Equal(new[] { "POST", "/rest/text?a=1&rest_method=PUT", "", "sid=abc" }, _server.Requests.Last());
        }

        [Fact]
        public void ResponseReadersReadEachFormat()
        {
            // Passing the target type selects the XML data-contract reader. The JSON reader
            // further down fills the same Item from the JSON path.
            var item = (Item)_http.GetResponseObject(Request("item.xml"), typeof(Item));
            Assert.Equal("disk", item.Name);
            Assert.Equal(42, item.Size);
            var json = (Item)_http.GetResponseJsonObject(Request("item.json"), typeof(Item));
            Assert.Equal(42, json.Size);
            XmlDocument doc = _http.GetResponseXmlDocument(Request("item.xml"));
            Assert.Equal("disk", doc.SelectSingleNode("item/name").InnerText);
            Assert.Equal("plain text", _http.GetResponseString(Request("text")));
            using (var reader = new StreamReader(_http.GetResponseStream(Request("text"))))
            {
                Assert.Equal("plain text", reader.ReadToEnd());
            }
            // More reads than the connection limit (10): each must give its connection back.
            _http.WebRequestTimeout = 3000;
            // Each read returns a MemoryStream holding the 10 bytes of "plain text". The 3-second
            // timeout set above bounds a request that gets no free connection, so the loop fails
            // rather than hanging.
            for (int i = 0; i < 11; i++)
                Assert.Equal(10, _http.GetResponseMemoryStream(Request("text")).Length);
            Assert.Equal(HttpStatusCode.OK, _http.LastHttpStatusCode);
        }

        [Fact]
        public void HandleExceptionIgnoresListedCodesAndRethrowsTheRest()
        {
            // NotFound is in the ignore list, so the 404 yields null instead of an exception. The
            // status is still recorded, and the logged line starts with "Ignore: " followed by the
            // given header "Hdr".
            Assert.Null(_http.GetResponseXmlDocument(Request("missing"), new[] { HttpStatusCode.NotFound }, "Hdr"));
            Assert.Equal(HttpStatusCode.NotFound, _http.LastHttpStatusCode);
            Assert.Contains(_logged, m => m.StartsWith("Ignore: Hdr - "));

            // A 500 is not in the list, so the WebException propagates, yet LastHttpStatusCode is
            // set before it does.
            var ex = Assert.Throws<WebException>(() => _http.GetResponseObject(Request("fail"), typeof(Item), new[] { HttpStatusCode.NotFound }));
            Assert.Equal(HttpStatusCode.InternalServerError, _http.LastHttpStatusCode);
            // A WebException wrapped in another exception is judged the same way.
            _http.HandleException(new Exception("wrapped", ex), new[] { HttpStatusCode.InternalServerError });

            // Nothing listens on port 1, so the WebException has status ConnectFailure and carries
            // no HTTP response to judge.
            var refused = Assert.Throws<WebException>(() => _http.GetResponseString(_http.GetRequest(new Uri("http://" + LocalServer.Address + ":1/"), "x")));
            Assert.Equal(WebExceptionStatus.ConnectFailure, refused.Status);
            // An exception that is not a WebException and wraps none is rethrown whatever codes
            // are listed.
            Assert.Throws<InvalidOperationException>(() => _http.HandleException(new InvalidOperationException(), new[] { HttpStatusCode.OK }));
        }

        [Fact]
        public void GetWebExceptionResponseReadsTheErrorReply()
        {
            var ex = Assert.Throws<WebException>(() => _http.GetResponseXmlDocument(Request("fail")));
            string body;
            HttpStatusCode status;
            // Reads the status and body from the response inside the exception. For the /rest/fail
            // reply this is 500 and the device_registration error XML.
            _http.GetWebExceptionResponse(ex, out body, out status);
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("Device already registered", body);

            // A null exception gives an empty body and OK rather than throwing.
            _http.GetWebExceptionResponse(null, out body, out status);
            Assert.Equal("", body);
            Assert.Equal(HttpStatusCode.OK, status);
        }

        [Fact]
        public void PathAndParameterHelpers()
        {
            // Both slash kinds split, empty segments from leading, doubled or trailing slashes are
            // dropped, and spaces inside a segment stay.
            Assert.Equal(new[] { "a", "b c", "d" }, WebHelper.Tokenize("/a\\b c//d/"));
            // A path under the prefix has the prefix replaced by \Root\, and its remaining forward
            // slashes are kept. A path outside the prefix comes back unchanged, and null gives an
            // empty string.
            Assert.Equal("\\Root\\x/y.txt", _http.ConvertPath("/shares/", "/shares/x/y.txt"));
            Assert.Equal("/other/y.txt", _http.ConvertPath("/shares/", "/other/y.txt"));
            Assert.Equal("", _http.ConvertPath("/shares/", null));
            var pairs = new Dictionary<string, string> { { "owner", "a b" }, { "name", "x&y=z" } };
            // Pairs are joined with & in insertion order, and values are percent-encoded: the
            // space becomes %20, & becomes %26 and = becomes %3D. An empty dictionary gives an
            // empty string.
            Assert.Equal("owner=a%20b&name=x%26y%3Dz", _http.GetParameters(pairs));
            Assert.Equal("", _http.GetParameters(new Dictionary<string, string>()));
        }

        [Fact]
        public void RetryAndSleepSettingsComeFromConfigOrDefaults()
        {
            // RetryCount and SleepTime parse; SleepTime is read as milliseconds, so 2000 becomes
            // two seconds. UploadSleepTime "soon" does not parse and falls back to its default,
            // and the absent UploadRetryCount takes 15.
            var config = new KeyValueConfigurationCollection();
            config.Add("RetryCount", "3");
            config.Add("SleepTime", "2000");
            config.Add("UploadSleepTime", "soon");
            var http = new WebHelper(config);
            Assert.Equal(3UL, http.RetryCount);
            Assert.Equal(TimeSpan.FromSeconds(2), http.SleepTime);
            Assert.Equal(15UL, http.UploadRetryCount);
            // Values are milliseconds, so the default 10000 is ten seconds.
            Assert.Equal(TimeSpan.FromSeconds(10), http.UploadSleepTime);
            // The null-configuration helper shows the same defaults for the plain retry settings.
            Assert.Equal(15UL, _http.RetryCount);
            Assert.Equal(TimeSpan.FromSeconds(10), _http.SleepTime);
        }

        [Fact]
        public void JsonHelperRoundTripsAndAcceptsAOneElementArrayOrAList()
        {
            // The output follows the DataMember names and order exactly, with no extra whitespace.
            string json = JsonHelper.Serialize(new Item { Name = "disk", Size = 42 });
            Assert.Equal("{\"name\":\"disk\",\"size\":42}", json);
            Assert.Equal("disk", JsonHelper.Deserialize<Item>(json).Name);
            // A one-element array is accepted where a single object is expected. A list type takes
            // the whole array, and objects without "name" still deserialize.
            Assert.Equal(7, JsonHelper.Deserialize<Item>("[{\"name\":\"n\",\"size\":7}]").Size);
            Assert.Equal(2, JsonHelper.Deserialize<List<Item>>("[{\"size\":1},{\"size\":2}]")[1].Size);
        }
    }
}
