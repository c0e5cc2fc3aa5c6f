using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using WDHttpHelper;
using MiveTro.Serializable;
using System.IO;
using System.Xml.Serialization;

namespace MiveTro
{
    /// <summary>
    /// Client for the central server REST API. Requests always go over HTTPS on port 443, to the
    /// host given to the constructor or, failing that, to the "OrionServer" app setting.
    /// </summary>
    public class OrionCentralServer : IDisposable
    {
        #region Variables
        protected readonly HttpHelper _httpHelper;
        /// <summary>
        /// Shared path prefix for every central call. GetOrionServer makes it the URI path.
        /// </summary>
        protected const string CENTRAL_SERVER_API_VERSION = "/api/1.0/rest/";
        private string _orionServer = string.Empty;  ///< Orion Central Server
        private bool isDisposed = false; ///< Whether this object has been disposed
        #endregion

        #region Constructor

        /// <summary>
        /// A null or empty serverUrl is allowed. The host is then read from configuration on the
        /// first request, not here.
        /// </summary>
        public OrionCentralServer(string serverUrl = null)
        {
            _orionServer = serverUrl;
            KeyValueConfigurationCollection collection = new KeyValueConfigurationCollection();
            _httpHelper = new HttpHelper(collection);
            // The helper's log events are forwarded to the static handlers on Orion.
            _httpHelper.LogStream += new HttpHelper.LogStreamHandler<Stream, string>(Orion.LogStream);
            _httpHelper.LogString += new HttpHelper.LogStringHandler<string, string>(Orion.LogString);
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Destructor called by garbage collector.
        /// </summary>
        ~OrionCentralServer()
        {
            // Passes false because the object is being finalized, not disposed by application
            // code.
            Dispose(false);
        }
        #endregion

        #region Disposal

        /// <summary>
        /// Application Code to dispose of this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is skipped.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Marks this object as disposed.
        /// </summary>
        /// <param name="isDisposing">if value of 'true' indicates that Dispose() has been called, while false indicates the object is 
        /// being collected by garbage collector</param>
        protected void Dispose(bool isDisposing)
        {
            // Only the flag is set, so a second call has no further effect.
            if (!this.isDisposed) {
                this.isDisposed = true;
            }
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Gets the URI to the Orion Central server
        /// </summary>
        /// <returns>URI of the server</returns>
        protected Uri GetOrionServer(string api)
        {
            // A host found in configuration is stored, so later calls reuse it. If the setting is
            // missing, it is looked up again on every call.
            if (string.IsNullOrEmpty(_orionServer))
                _orionServer = ConfigurationManager.AppSettings["OrionServer"];

            // Scheme and port are fixed; only the host comes from the field. With api
            // "/api/1.0/rest/", the result is https on port 443 with that path.
            UriBuilder uriBuilder = new UriBuilder("https", _orionServer, 443, api);
            return uriBuilder.Uri;
        }
        #endregion

        #region Central Server API
        /// <summary>
        /// Registers a device user and binds it to a Global Access ID.
        /// </summary>
        /// <param name="deviceActivationCode">The device activation code</param>
        /// <returns></returns>
        public Serializable.DeviceUserActivation ActivateDevice(string deviceActivationCode)
        {
            DeviceUserActivation result = null;

            // The activation code goes into the path exactly as passed; it is not escaped here.
            string action = string.Format("device_user_activation/{0}", deviceActivationCode);
            HttpWebRequest request = _httpHelper.GetRequest(GetOrionServer(CENTRAL_SERVER_API_VERSION), action, null);
            result = _httpHelper.GetResponseObject(request, typeof(DeviceUserActivation)) as DeviceUserActivation;

            return result;
        }

        /// <summary>
        /// Gets device user with the specified id.
        /// </summary>
        /// <param name="deviceUserID">Device user id</param>
        /// <param name="deviceUserAuthCode">Device user auth code</param>
        /// <returns></returns>
        public Serializable.DeviceUser DeviceUser(string deviceUserID, string deviceUserAuthCode)
        {
            DeviceUser result = null;
            // The auth code travels in the query string. Neither value is escaped here.
            string action = string.Format("device_user/{0}?device_user_auth={1}", deviceUserID, deviceUserAuthCode);
            HttpWebRequest request = _httpHelper.GetRequest(GetOrionServer(CENTRAL_SERVER_API_VERSION), action, null);
            result = _httpHelper.GetResponseObject(request, typeof(DeviceUser)) as DeviceUser;

            return result;
        }

        /// <summary>
        /// Retrieves the device users that are bound to a Global ID account
        /// </summary>
        /// <param name="email">Global Access ID email</param>
        /// <param name="password">Password. Plan text string</param>
        /// <returns></returns>
        public Serializable.WD2GoDeviceUser[] GetWD2goDeviceUsers(string email, string password)
        {
            WD2GoDeviceUser[] result = null;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("email", email);
            // The password is trimmed and a null becomes empty. The email is passed unchanged.
            parameters.Add("password", GetString(password));

            string action = string.Format("device_users?{0}", _httpHelper.GetParameters(parameters));
            HttpWebRequest request = _httpHelper.GetRequest(GetOrionServer(CENTRAL_SERVER_API_VERSION), action, null);
            WD2GoDeviceUsers device_users = _httpHelper.GetResponseObject(request, typeof(WD2GoDeviceUsers)) as WD2GoDeviceUsers;
            // If the response is not a WD2GoDeviceUsers, device_users is null and this line
            // throws.
            result = device_users.ToArray();
            return result;
        }

        /// <summary>
        /// Authenticates a Global Access ID user account
        /// </summary>
        /// <param name="email">Glabla Access ID email</param>
        /// <param name="password">Password. Plan text string</param>
        public void AuthenticateWD2goAccount(string email, string password)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("email", email);
            parameters.Add("password", GetString(password));

            string action = string.Format("user_auth?{0}", _httpHelper.GetParameters(parameters));
            HttpWebRequest request = _httpHelper.GetRequest(GetOrionServer(CENTRAL_SERVER_API_VERSION), action, null);
            // No response type is given, and nothing from the reply is returned to the caller.
            _httpHelper.GetResponseObject(request, null);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Utility to trim the specified value
        /// </summary>
        /// <param name="value">Value to trim</param>
        /// <returns>Trimmed value, or an empty string if the value is null or empty</returns>
        protected static string GetString(string value)
        {
            // Whitespace-only input also ends up empty after trimming; "  pw " becomes "pw".
            if (!string.IsNullOrEmpty(value))
                return value.Trim();
            else
                return string.Empty;
        }
        #endregion
    }
}
