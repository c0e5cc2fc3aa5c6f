/*
 * Wraps HttpWebRequest for REST calls. GetRequest builds a request that carries a rest_method
 * query parameter and the shared cookie jar; the GetResponse* methods send it, record the HTTP
 * status and turn the body into an object, XML document, string or buffered stream. Failures go
 * through HandleException, which rethrows anything but an HTTP protocol error and lets callers
 * suppress chosen status codes, so the call returns null or an empty value instead. Retry counts
 * and sleep intervals are read lazily from the optional configuration collection. Logging goes
 * through two optional delegates whose exceptions are swallowed. The static constructor changes
 * process-wide ServicePointManager settings the first time the class is used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace WDHttpHelper
{
    public class HttpHelper
    {
        #region Constructors

        /// <summary>
        /// Both arguments are optional; with a null config every configured property falls back to
        /// its default, and RootFolder is used only by ConvertPath.
        /// </summary>
        public HttpHelper(KeyValueConfigurationCollection config = null, string rootFolder = null)
        {
            Config = config;
            RootFolder = rootFolder;
        }

        static HttpHelper()
        {
            // Accepts a server certificate only when the platform reports no SSL policy errors;
            // these settings affect every request in the AppDomain, not just this class.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
            // SystemDefault lets the operating system choose the TLS versions.
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
            // Requests with a body are sent without first waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
            // Allows up to ten concurrent connections per host.
            ServicePointManager.DefaultConnectionLimit = 10;
        }

        #endregion

        #region Properties

        public KeyValueConfigurationCollection Config { get; private set; }
        public string RootFolder { get; private set; }

        /// <summary>
        /// Shared by every request GetRequest builds, so cookies set by one response are sent with
        /// later requests until ResetCookies replaces the jar.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();
        public CookieContainer Cookies
        {
            get
            {
                return _cookies;
            }
        }

        /// <summary>
        /// Receives log text and an optional location; when unassigned, WriteLog does nothing.
        /// </summary>
        public delegate void LogStringHandler<T1, T2>(string message, string location = "");
        public LogStringHandler<string, string> LogString;

        public delegate void LogStreamHandler<T1, T2>(Stream stream, string location = "");
        public LogStreamHandler<Stream, string> LogStream;

        public const string REST_METHOD_GET = "GET";
        public const string REST_METHOD_PUT = "PUT";
        public const string REST_METHOD_POST = "POST";
        public static char[] PathDelimiters = new char[] { '/', '\\' };

        object _syncRoot = new object();
        /// <summary>
        /// Milliseconds, copied into each request's Timeout by GetRequest; the default of 100000 is
        /// 100 seconds.
        /// </summary>
        private int _WebRequestTimeout = 100000;
        public int WebRequestTimeout
        {
            get
            {
                return _WebRequestTimeout;
            }

            set
            {
                _WebRequestTimeout = value;
            }
        }

        private ulong _retryCount;
        /// <summary>
        /// Reads RetryCount from Config on first use; a null Config, a missing key or an unparsable
        /// value is swallowed and yields the default of 15. Because zero marks "not yet read", a
        /// configured 0 also becomes 15.
        /// </summary>
        public ulong RetryCount
        {
            get
            {
                if (0 == _retryCount)
                {
                    try
                    {
                        _retryCount = Convert.ToUInt64(Config["RetryCount"].Value.ToString());
                    }
                    catch { }
                    if (0 == _retryCount)
                        _retryCount = 15;
                }

                return _retryCount;
            }
        }

        private TimeSpan? _sleepTime;
        /// <summary>
        /// The configured value is in milliseconds and cached after the first read; a missing,
        /// invalid or zero value gives 10000 ms, i.e. ten seconds.
        /// </summary>
        public TimeSpan SleepTime
        {
            get
            {
                if (_sleepTime == null || !_sleepTime.HasValue)
                {
                    ulong ts = 0;
                    try
                    {
                        ts = Convert.ToUInt64(Config["SleepTime"].Value.ToString());
                    }
                    catch { }
                    if (0 == ts)
                        ts = 10000;
                    _sleepTime = TimeSpan.FromMilliseconds(ts);
                }

                return _sleepTime.Value;
            }
        }


        private ulong _uploadRetryCount;
        /// <summary>
        /// Same lookup and default of 15 as RetryCount, under the UploadRetryCount key.
        /// </summary>
        public ulong UploadRetryCount
        {
            get
            {
                if (0 == _uploadRetryCount)
                {
                    try
                    {
                        _uploadRetryCount = Convert.ToUInt64(Config["UploadRetryCount"].Value.ToString());
                    }
                    catch { }
                    if (0 == _uploadRetryCount)
                        _uploadRetryCount = 15;
                }

                return _uploadRetryCount;
            }
        }

        private TimeSpan? _uploadSleepTime;
        /// <summary>
        /// Same rule as SleepTime under the UploadSleepTime key: milliseconds, default 10000.
        /// </summary>
        public TimeSpan UploadSleepTime
        {
            get
            {
                if (_uploadSleepTime == null || !_uploadSleepTime.HasValue)
                {
                    ulong ts = 0;
                    try
                    {
                        ts = Convert.ToUInt64(Config["UploadSleepTime"].Value.ToString());
                    }
                    catch { }
                    if (0 == ts)
                        ts = 10000;
                    _uploadSleepTime = TimeSpan.FromMilliseconds(ts);
                }

                return _uploadSleepTime.Value;
            }
        }

        private HttpStatusCode _LastHttpStatusCode;
        /// <summary>
        /// Updated by every successful response and by HandleException, so it reflects the most
        /// recent call made on this instance.
        /// </summary>
        public HttpStatusCode LastHttpStatusCode
        {
            get
            {
                return _LastHttpStatusCode;
            }
            protected set
            {
                _LastHttpStatusCode = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Discards all stored cookies; requests already built keep the old container.
        /// </summary>
        public void ResetCookies()
        {
            _cookies = new CookieContainer();
        }

        /// <summary>
        /// Maps a path under basePath into RootFolder: basePath "C:\data\", path "C:\data\a.txt"
        /// and RootFolder "root" give "\root\a.txt". Replace substitutes every occurrence of
        /// basePath, not only the prefix. Paths outside basePath come back unchanged, and a null or
        /// empty path gives an empty string.
        /// </summary>
        public string ConvertPath(string basePath, string path)
        {
            if (String.IsNullOrEmpty(path))
                return String.Empty;

            if (path.StartsWith(basePath))
                return path.Replace(basePath, "\\" + RootFolder + "\\");

            return path;
        }

        /// <summary>
        /// Builds a query string in which each value is percent-escaped but keys are left as is,
        /// e.g. {a:"1", b:"x y"} gives "a=1&amp;b=x%20y"; an empty dictionary gives an empty
        /// string.
        /// </summary>
        public String GetParameters(Dictionary<string, string> keyValuePairs)
        {
            String parameters = String.Empty;
            foreach (var key in keyValuePairs.Keys)
            {
                parameters += "&" + key + "=";
                parameters += Uri.EscapeDataString(keyValuePairs[key]);
            }
            // Drops the leading '&' added before the first pair.
            if (parameters.StartsWith("&"))
                parameters = parameters.Substring(1, parameters.Length - 1);
            
            return parameters;
        }

        /// <summary>
        /// param is a path and query relative to url; a null param throws at Contains.
        /// </summary>
        public HttpWebRequest GetRequest(Uri url, string param, string method = null)
        {
            var m = String.IsNullOrEmpty(method) ? REST_METHOD_GET : method;
            // Adds rest_method unless param already has one, e.g. param "items" with no method
            // becomes "items?rest_method=GET"; a param that already contains '?' gets
            // "&rest_method=..." instead.
            if (!param.Contains("rest_method="))
            {
                var restMethod = new Dictionary<string, string>();
                restMethod.Add("rest_method", m);
                param = param + (param.Contains("?") ? "&" : "?") + GetParameters(restMethod);
            }
            
            // Relative resolution follows Uri rules, so whether url's last segment is kept depends
            // on its trailing slash.
            var uri = new Uri(url, param);
            WriteLog(uri.ToString());
            var request = WebRequest.Create(uri) as HttpWebRequest;            
            request.Timeout = WebRequestTimeout;
            request.MaximumAutomaticRedirections = 10;
            request.AllowAutoRedirect = true;
            request.Method = m;
            // POST and PUT are declared with an empty body; the parameters travel in the query
            // built above.
            if (request.Method == REST_METHOD_POST || request.Method == REST_METHOD_PUT)
            {                
                request.ContentLength = 0;
            }
            if (_cookies != null)
            {
                request.CookieContainer = _cookies;
                // The current process user's default credentials are attached along with the
                // cookies.
                request.Credentials = CredentialCache.DefaultCredentials;
            }                        
            
            return request;
        }

        /// <summary>
        /// Returns null when HandleException suppresses the error, which also happens without
        /// ignoreCodes when a protocol error carries no response.
        /// </summary>
        public WebResponse GetResponse(HttpWebRequest request, bool logInfo = true)
        {
            WebResponse response = null;
            try
            {
                response = request.GetResponse();
                SaveHttpStatus(response);
            }
            catch (Exception ex)
            {
                HandleException(ex, null, null, logInfo);
            }
            return response;
        }

        /// <summary>
        /// The caller owns and must close the returned response; a non-HTTP response comes back as
        /// null from the as cast.
        /// </summary>
        public HttpWebResponse GetResponse(HttpWebRequest request, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            HttpWebResponse response = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
                SaveHttpStatus(response);
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return response;
        }

        /// <summary>
        /// With type null only the status is recorded and null is returned; otherwise the body is
        /// read as DataContract XML into an instance of type.
        /// </summary>
        public object GetResponseObject(HttpWebRequest request, Type type = null, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            object t = null;
            try
            {
                using (var response = request.GetResponse())
                {
                    SaveHttpStatus(response);
                    if (null != type)
                    {
                        t = GetResponseObject(response, type);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return t;
        }

        /// <summary>
        /// Buffers the whole body so it can be logged and then deserialized; the response itself is
        /// not disposed here.
        /// </summary>
        public object GetResponseObject(WebResponse response, Type type)
        {
            object t = null;
            using (MemoryStream ms = GetResponseMemoryStream(response))
            {
                WriteLog(ms);
                DataContractSerializer serializer = new DataContractSerializer(type);
                if (ms != null) t = serializer.ReadObject(ms);
            }
            return t;
        }

        /// <summary>
        /// Same flow as GetResponseObject, but parses the body as DataContract JSON; returns null
        /// when the error is suppressed.
        /// </summary>
        public object GetResponseJsonObject(HttpWebRequest request, Type t, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            object result = null;
            try
            {
                using (var response = request.GetResponse())
                {
                    SaveHttpStatus(response);
                    result = GetResponseJsonObject(response, t);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return result;
        }

        public object GetResponseJsonObject(WebResponse response, Type type)
        {
            object t = null;
            using (MemoryStream ms = GetResponseMemoryStream(response))
            {
                WriteLog(ms);
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(type);
                if (ms != null) t = serializer.ReadObject(ms);
            }
            return t;
        }

        public XmlDocument GetResponseXmlDocument(HttpWebRequest request, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            XmlDocument xMLDocument = null;
            try
            {
                using (var response = request.GetResponse())
                {
                    SaveHttpStatus(response);
                    xMLDocument = GetResponseXmlDocument(response);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return xMLDocument;
        }

        public XmlDocument GetResponseXmlDocument(WebResponse response)
        {
            XmlDocument xMLDocument = null;
            using (MemoryStream ms = GetResponseMemoryStream(response))
            {
                WriteLog(ms);
                if (ms != null)
                {
                    xMLDocument = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the document are
                    // not fetched during Load.
                    xMLDocument.XmlResolver = null;
                    xMLDocument.Load(ms);
                }
            }
            return xMLDocument;
        }

        /// <summary>
        /// Returns an empty string, not null, when an error is suppressed.
        /// </summary>
        public string GetResponseString(HttpWebRequest request, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            string str = String.Empty;
            try
            {
                using (var response = request.GetResponse())
                {
                    SaveHttpStatus(response);
                    str = GetResponseString(response);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return str;
        }

        public string GetResponseString(WebResponse response)
        {
            String s = String.Empty;
            using (MemoryStream ms = GetResponseMemoryStream(response))
            {
                // Detects the encoding from a byte order mark and otherwise reads as UTF-8.
                using (TextReader reader = new StreamReader(ms, true))
                {
                    s = reader.ReadToEnd();
                    WriteLog(s);
                }
            }
            return s;
        }

        /// <summary>
        /// The response is left open, so the caller must close the returned stream to release the
        /// connection.
        /// </summary>
        public Stream GetResponseStream(HttpWebRequest request, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            Stream s = null;
            
            try
            {
                System.Net.WebResponse response = request.GetResponse();
                SaveHttpStatus(response);
                s = response.GetResponseStream();
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return s;
        }

        /// <summary>
        /// Copies the whole body into memory so the response can be disposed before returning;
        /// returns null when the error is suppressed.
        /// </summary>
        public MemoryStream GetResponseMemoryStream(HttpWebRequest request, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            MemoryStream s = null;
            try
            {
                using (System.Net.WebResponse response = request.GetResponse())
                {
                    SaveHttpStatus(response);
                    s = GetResponseMemoryStream(response);
                    WriteLog(s);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ignoreCodes, msgHeader, logInfo);
            }
            return s;
        }

        public MemoryStream GetResponseMemoryStream(WebResponse response)
        {
            MemoryStream ret = null;

            Stream rawResponse = response.GetResponseStream();
            ret = new MemoryStream();
            rawResponse.CopyTo(ret);
            // Rewinds so readers start at the first byte; the raw response stream is left to the
            // response's owner.
            ret.Seek(0, System.IO.SeekOrigin.Begin);
            return ret;
        }

        /// <summary>
        /// Decides whether a failed request may be treated as handled. Anything that is not a
        /// WebException, either directly or as the immediate inner exception, is rethrown, as is
        /// any WebException other than ProtocolError. For a protocol error the status is recorded
        /// and matched against ignoreCodes. For example, a 404 with ignoreCodes {NotFound} is
        /// logged as "Ignore: ..." and the method returns, so the caller yields null.
        /// </summary>
        public void HandleException(Exception ex, HttpStatusCode[] ignoreCodes = null, string msgHeader = null, bool logInfo = true)
        {
            WebException wEx = ex as WebException;
            if (null == wEx)
            {
                Exception innerEx = ex.InnerException;
                if (null == innerEx)
                    throw ex;
                wEx = innerEx as WebException;
                if (null == wEx)
                    throw ex;
            }

            if (wEx.Status != WebExceptionStatus.ProtocolError)
                throw ex;

            // Stays OK when the exception carries no response, which lets the method return
            // without throwing.
            LastHttpStatusCode = HttpStatusCode.OK;

            HttpWebResponse r = (HttpWebResponse)wEx.Response;
            if (null != r)
            {
                LastHttpStatusCode = r.StatusCode;
            }

            bool ignore = false;
            if (null != ignoreCodes)
            {
                foreach (var i in ignoreCodes)
                {
                    if (i == LastHttpStatusCode)
                    {
                        ignore = true;
                        break;
                    }
                }
            }

            // Logging failures, including reads from a missing response, are swallowed so they
            // cannot replace the original exception.
            try
            {
                if (logInfo)
                {
                    var tmpMsgHeader = String.IsNullOrEmpty(msgHeader) ? String.Empty : msgHeader + " - ";
                    tmpMsgHeader = ignore ? "Ignore: " + tmpMsgHeader : tmpMsgHeader;
                    WriteLog(String.Format("{0}{1} - {2}", tmpMsgHeader, r.StatusDescription, ex.Message));
                    WriteLog(r.GetResponseStream());
                }
            }
            catch
            { }

            // Rethrows the original exception object before the response is closed.
            if (!ignore && LastHttpStatusCode != HttpStatusCode.OK)
            {
                throw ex;
            }

            // Reached only for suppressed errors; closing releases the connection held by the
            // error response.
            if (null != r)
                r.Close();
        }

        /// <summary>
        /// Extracts the status and body text from a WebException's response; any other input,
        /// including null, leaves "" and OK.
        /// </summary>
        public void GetWebExceptionResponse(Exception ex, out string response, out HttpStatusCode status)
        {
            response = "";
            status = HttpStatusCode.OK;
            if (null != ex)
            {
                WebException wEx = ex as WebException;
                if (null != wEx)
                {
                    HttpWebResponse r = (HttpWebResponse)wEx.Response;
                    if (null != r)
                    {
                        status = r.StatusCode;
                        using (var sr = new StreamReader(r.GetResponseStream()))
                        {
                            response = sr.ReadToEnd();         
                        }            
                    }
                }
            }
        }

        #region Logging

        /// <summary>
        /// Exceptions from the handler are swallowed so logging cannot fail a request.
        /// </summary>
        public void WriteLog(Stream inStream, string location = "")
        {
            try
            {
                if (LogStream != null)
                    LogStream(inStream, location);
            }
            catch
            { }
        }
        public void WriteLog(string message, string location = "")
        {
            try
            {
                if (LogString != null)
                    LogString(message, location);
            }
            catch
            { }
        }

        #endregion

        #region Common

        /// <summary>
        /// Installed as the process-wide validation callback by the static constructor.
        /// </summary>
        public static bool CertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chainSsl, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Splits on '/' and '\' and drops empty segments, e.g. "/a//b\c/" gives ["a","b","c"]; a
        /// null value throws.
        /// </summary>
        public static string[] Tokenize(string value)
        {
            List<string> list = new List<string>();
            string[] strArray = value.Split(PathDelimiters, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in strArray)
            {
                string str2 = str.Trim(PathDelimiters);
                list.Add(str2);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Records the status only for HTTP responses; other WebResponse types leave the previous
        /// value.
        /// </summary>
        private void SaveHttpStatus(WebResponse response)
        {
            var resp = response as HttpWebResponse;
            if (null != resp)
            {
                LastHttpStatusCode = resp.StatusCode;
            }
        }
        #endregion

        #endregion

    }
}
