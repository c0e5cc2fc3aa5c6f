using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;


namespace WDHttpHelper
{
    #region BaseRequestEventArgs
    /// <summary>
    /// Class that is returned in the event handler for a request
    /// </summary>
    public class BaseRequestEventArgs : EventArgs
    {
        public enum ResultType
        {
            Success,
            NetworkError,
            Timeout,
            Unauthorized,
            Cancelled,
            UnknownError
        }

        /// <summary>
        /// For passing user defined data through the result
        /// </summary>
        public object UserToken { get; set; }

        /// <summary>
        /// The result of the web request
        /// </summary>
        public ResultType Result { get; set; }

        public System.Exception Ex { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseRequestEventArgs()
        {
            Result = ResultType.Success;
        }

        /// <summary>
        /// Override of the ToString function to print out the properties of the event args
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Lists every public property via reflection, subclass ones included. When Ex is set,
            // only its message is printed.
            System.Reflection.PropertyInfo[] propertyInfos = this.GetType().GetProperties();
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (Ex != null)
            {
                builder.Append(Ex.Message);
            }
            else
            {
                foreach (System.Reflection.PropertyInfo info in propertyInfos)
                {
                    builder.Append(info.Name + @": " + info.GetValue(this, null) + System.Environment.NewLine);
                }
            }
            return builder.ToString();
        }
    }
    #endregion

    #region Web Requests

    #region BaseWebRequest - Base class for web client web requests (PUT, POST, GET, DELETE)
    /// <summary>
    /// Base WebRequest implementation that will contain the 
    /// necessary member variables and methods for performing
    /// asynchronous and synchronous web requests
    /// </summary>
    /// <typeparam name="T">A BaseRequestEventArgs or subclass</typeparam>
    public abstract class BaseWebRequest<T> : ICancelableRequest where T : BaseRequestEventArgs, new()
    {
        #region Members
        /// <summary>
        /// Each instance runs one request only; _started is never reset, so a second BeginAsync
        /// throws.
        /// </summary>
        private bool _started;
        private WebClient _webClient;
        private T _results;
        private CompletedCallback _callback = null;
        /// <summary>
        /// Set once on completion. An AutoResetEvent is consumed by the first successful wait, so
        /// only the first EndAsync sees it and later calls wait out their full timeout.
        /// </summary>
        private AutoResetEvent _waitHandle = new AutoResetEvent(false);
        #endregion // Members

        #region Virtual Methods
        protected abstract string Method { get; }
        protected abstract string Url { get; }
        protected abstract string BodyData { get; }
        protected abstract T GetResults(Object result);
        #endregion // Virtual Methods

        #region Delegates
        public delegate void CompletedCallback(T results);
        #endregion // Delegates

        // Events that the WebRequest implementation can subscribe to.
        /// <summary>
        /// Event for a completed web request.
        /// </summary>
        public event EventHandler<T> Completed;

        /// <summary>
        /// A list of headers for the web request
        /// </summary>
        protected Dictionary<HttpRequestHeader, string> Headers { get; set; }

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseWebRequest()
        {
        }
        #endregion // Constructors


        #region Public Methods
        /// <summary>
        /// A method for performing a synchronous web request.
        /// </summary>
        /// <param name="timeoutMs">How long to wait for the results</param>
        /// <returns>The results of the web request</returns>
        public T Begin(int timeoutMs = System.Threading.Timeout.Infinite)
        {
            // Blocks the calling thread. On timeout a Timeout result is returned while the request
            // itself keeps running.
            BeginAsync();
            return EndAsync(timeoutMs);
        }

        /// <summary>
        /// A method for performing an asynchronous web request.
        /// </summary>
        /// <param name="userToken">A user tokenized object to be returned in the results
        /// of the asynchronous web request</param>
        /// <param name="callback">A callback delegate for capturing the results of the request</param>
        public void BeginAsync(object userToken = null, CompletedCallback callback = null)
        {
            if (_started)
            {
                throw new InvalidOperationException("Request already started");
            }
            _started = true;

            // The WebClient is created on a pool thread, so CancelRequest called right after
            // BeginAsync may find no client yet and do nothing.
            ThreadPool.QueueUserWorkItem(o =>
                {
                    _callback = callback;

                    // Initialize the WebClient
                    _webClient = new WebClient();
                    if (Headers != null && Headers.Count > 0)
                    {
                        foreach (var key in Headers.Keys)
                        {
                            _webClient.Headers[key] = Headers[key];
                        }
                    }

                    // Check for a well-formed URI
                    var url = Url;
                    // Escapes characters, such as spaces, that would make an absolute URI
                    // ill-formed.
                    if (!(Uri.IsWellFormedUriString(url, UriKind.Absolute)))
                    {
                        // Fix the string
                        url = Uri.EscapeUriString(url);
                    }

                    // Any other method starts no request, so the wait handle is never set and
                    // EndAsync waits out its full timeout.
                    switch (Method)
                    {
                        case "GET":
                            _webClient.OpenReadCompleted += _webClient_OpenReadCompleted;
                            _webClient.OpenReadAsync(new Uri(url), userToken);                            
                            break;
                        case "PUT":
                        case "POST":
                        case "DELETE":
                            _webClient.UploadStringCompleted += _webClient_UploadStringCompleted;
                            _webClient.UploadStringAsync(new Uri(url), Method, BodyData, userToken);                            
                            break;
                    }
                }
            );
        }

        /// <summary>
        /// This method should be called to end and retrieve the results
        /// from the asynchronous web request.
        /// </summary>
        /// <param name="timeoutMs">The length of time to wait for the completion event</param>
        /// <returns>The results of the web request</returns>
        public T EndAsync(int timeoutMs = System.Threading.Timeout.Infinite)
        {
            if (_waitHandle.WaitOne(timeoutMs))
            {
                return _results;
            }

            var timeoutResults = new T();
            timeoutResults.Result = BaseRequestEventArgs.ResultType.Timeout;

            return timeoutResults;
        }
        #endregion //Public Methods

        #region Event Handlers

        void _webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            object res;
            try
            {
                // Reading Result rethrows the stored error; that error is reported through e.Error
                // instead.
                res = e.Result;
            }
            catch
            {
                res = null;
            }
            _webClient_Completed(sender, e, res);
        }

        void _webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            object res;
            try
            {
                res = e.Result;
            }
            catch
            {
                res = null;
            }
            _webClient_Completed(sender, e, res);
        }


        /// <summary>
        /// Maps the outcome to a ResultType. Timeout status gives Timeout, and a 401 on a protocol
        /// or unknown error gives Unauthorized. Other failures give NetworkError, and cancellation
        /// gives Cancelled. On success GetResults supplies the result, and any exception, including
        /// one from GetResults, becomes UnknownError.
        /// </summary>
        void _webClient_Completed(object sender, AsyncCompletedEventArgs e, Object result)
        {
            try
            {
                if (e.Error != null && !e.Cancelled)
                {
                    if (e.Error as WebException != null)
                    {
                        BaseRequestEventArgs.ResultType res = BaseRequestEventArgs.ResultType.NetworkError;

                        var status = ((WebException)e.Error).Status;
                        var response = ((WebException)e.Error).Response as HttpWebResponse;
                        // A missing response gives status code 0, which matches no case and stays
                        // NetworkError.
                        var statusCode = response != null ? response.StatusCode : 0;

                        switch (status)
                        {
                            case WebExceptionStatus.Timeout:
                                res = BaseRequestEventArgs.ResultType.Timeout;
                                break;
                            case WebExceptionStatus.ProtocolError:
                            case WebExceptionStatus.UnknownError:
                                switch (statusCode)
                                {
                                    case HttpStatusCode.Unauthorized:
                                        res = BaseRequestEventArgs.ResultType.Unauthorized;
                                        break;
                                }
                                break;
                        }

                        _results = new T {Result = res, Ex = e.Error};
                    }
                    else
                    {
                        _results = new T { Result = BaseRequestEventArgs.ResultType.NetworkError, Ex = e.Error };
                    }
                }
                else if (e.Cancelled)
                {
                    _results = new T { Result = BaseRequestEventArgs.ResultType.Cancelled };
                }
                else
                {
                    _results = GetResults(result);
                }

                // GetResults may return null, in which case callers receive null.
                if (_results != null)
                    _results.UserToken = e.UserState;
            }
            catch (Exception ex)
            {
                _results = new T {Result = BaseRequestEventArgs.ResultType.UnknownError, Ex = ex, UserToken = e.UserState};
            }
            // Set before the callbacks run, so a blocked EndAsync can return while the callback
            // and Completed handlers are still running on this thread.
            _waitHandle.Set();

            if (_callback != null)
            {
                _callback(_results);
            }

            // Copied to a local so an unsubscribe between the null check and the call cannot null
            // the event.
            var completed = Completed;
            if (completed != null)
            {
                completed(this, _results);
            }
        }
        #endregion // Event Handlers

        #region Cancel Request Methods
        /// <summary>
        /// For cancelling an asynchronous web request.
        /// </summary>
        public void CancelRequest()
        {
            // A cancelled request completes through the completed handler as Cancelled, which also
            // releases EndAsync.
            if (_webClient != null && _webClient.IsBusy)
            {
                _webClient.CancelAsync();
            }
        }
        #endregion // Cancel Request Methods
    }
    #endregion // BaseWebRequest

    #endregion
}
