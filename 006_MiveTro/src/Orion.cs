namespace MiveTro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using WDHttpHelper;
    using TelroRel;
    using MiveTro.Concrete;
    using MiveTro.Serializable;

    /// <summary> Low-level REST API.
    /// Supports My Cloud, MBW, and MBE.
    /// <para>Use this class to talk to an Orion if you plan on treating its REST API
    /// the same way regardless of whether the device is a My Cloud, MBW, or MBE.
    /// </para></summary>
    [Orion("default")]
    public class Orion : IOrion, IDisposable
    {
        //--------------------------------------------------
        // Common constants
        //

        protected const string API_VERSION = "/api/1.0/rest/";

        //--------------------------------------------------
        // Constants
        //

        protected const string RESULT_STATUS_TRUE = "true";
        protected const string RESULT_STATUS_SUCCESS = "success";
        protected const string RESULT_STATUS_YES = "yes";
        protected const uint FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000;
        protected const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        protected const uint SEVERITY_ERROR = 1;
        protected const uint FACILITY_WIN32 = 7;
        protected const uint FILE_END = 2;

        //--------------------------------------------------
        // Fields
        //

        /// <summary> device_user_id >
        protected string _deviceUserID;

        /// <summary> device_user_auth_code >
        protected string _deviceUserAuthCode;

        /// <summary> Logger >
        private static Logger _logger;

        //--------------------------------------------------
        // Construction, destruction
        //

        /// <summary> Determines the type of Orion - MyBookLive vs. Default and
        /// then creates the instance of that type.
        /// </summary>
        /// <param name="ipAddress">IP address or hostname of device.</param>
        /// <returns>Instance of Orion.</returns>
        public static Orion Create(string ipAddress)
        {
            new UriBuilder("http", ipAddress, 80, API_VERSION);

            // Create a regular instance of Orion so that we can determine which type of Orion we need
            //  to create.
            Orion orion = new Orion(ipAddress);

            // The probe uses a plain instance, so system_information is read before the subtype is
            // known.
            if (IsMyBookLiveOrDuo(orion))
            {
                // Replace the regular Orion instance with a MyBookLive instance
                orion.Dispose();
                orion = new OrionMBL(ipAddress);
            }

            return orion;
        }

        /// <summary> Creates an instance of "Orion" based on the passed in id.
        /// Here is the list of ids supported:
        ///   "MBL" for MBL specific orion class.
        ///   "default" for default Orion class.
        /// </summary>
        /// <param name="id">Id of the Orion instance to be created.</param>
        /// <param name="ipAddress">Ip address of the device.</param>
        /// <returns>An instance of the Orion for the device specified by the passed in ip address.</returns>
        public static Orion CreateInstanceById(string id, string ipAddress)
        {
            return CreateInstanceById(id, new UriBuilder("http", ipAddress, 80, API_VERSION).Uri, null, null);
        }

        /// <summary> Creates an instance of "Orion" based on the passed in id.
        /// Here is the list of ids supported:
        ///   "MBL" for MBL specific orion class.
        ///   "default" for default Orion class.
        /// </summary>
        /// <param name="id">Id of the Orion instance to be created.</param>
        /// <param name="url">Url that can be used to talk to the Orion device.</param>
        /// <param name="deviceUser">Device user.</param>
        /// <param name="deviceUserAuthCode">Device user auth code.</param>
        /// <returns>An instance of the Orion for the device specified by the Url.</returns>
        public static Orion CreateInstanceById(string id, Uri url, string deviceUser = null, string deviceUserAuthCode = null)
        {
            // First find the instance of the Orion which has OrionAttribute marked on it.
            Assembly asm = Assembly.GetAssembly(typeof(Orion));
            // Only types in this assembly are scanned. The attribute is read without inheritance,
            // so a subclass must carry its own OrionAttribute to be found.
            var orions = from type in asm.GetTypes()
                         where Attribute.IsDefined(type, typeof(OrionAttribute))
                         select type;

            // Now filter it to an Orion type whose OrionAttribute matches the passed in Id
            var orion = from p in orions
                        let type = p
                        where type.GetCustomAttributes(typeof(OrionAttribute), false).Any(att => ((OrionAttribute)att).ID.Equals(id))
                        select type;

            // If we have a match, return an instance of that type.
            if (orion.Count<Type>() > 0)
            {
                // The matched type must have a public constructor taking (Uri, string, string). If
                // several types share an ID, the first in GetTypes order is used.
                return (Orion)Activator.CreateInstance(orion.First<Type>(), new object[] { url, deviceUser, deviceUserAuthCode });
            }

            // If nothing matched just return the default Orion object.
            return new Orion(url, deviceUser, deviceUserAuthCode);
        }

        //--------------------------------------------------
        // Reusable methods
        //

        /// <summary> Create a new instance of Orion.
        /// </summary>
        /// <param name="url">Url for API.</param>
        /// <param name="deviceUserID">Device user ID.  Can be "NOT_SET".</param>
        /// <param name="deviceUserAuthCode">Device User auth code.  Can be "NOT_SET".</param>
        public Orion(Uri url, string deviceUserID = null, string deviceUserAuthCode = null)
        {
            Init(url, deviceUserID, deviceUserAuthCode);
        }

        /// <summary> Create a new instance of Orion.
        /// </summary>
        /// <param name="ipAddress">Base URL+port (for example, http://192.168.1.1:8080/).</param>
        public Orion(string ipAddress)
        {
            UriBuilder builder = new UriBuilder("http", ipAddress, 80, API_VERSION);
            Init(builder.Uri, null, null);
        }

        // Parameters
        /// <summary> Authorization parameters, device_user_id and device_user_auth_code </summary>
        protected string _authParams = string.Empty;

        //--------------------------------------------------
        // Properties
        //
        // Public properties

        /// <summary> Set to true to allow HttpHelper to handle session of the rest command, by caching
        /// the cookies and use it for future rest command. Setting to false will cause the Orion object
        /// to generate the correct device_user params and use it as query params to the rest command.
        /// Default is false.
        /// </summary>
        public bool UseCookies { get; set; }

        /// <summary> Local username for device. </summary>
        public string LocalUsername { get; set; }

        /// <summary> Local password for device.  This method or something similar will need to be
        ///     called before most rest calls: PUT/POST/DELETE.
        /// </summary>
        public string LocalPassword { get; set; }

        /// <summary> Determines whether logout or not when the object is disposed.
        /// </summary>
        public bool LogoutOnDispose { get; set; }

        /// <summary> Poll time
        /// </summary>
        public uint LastPollTime { get; protected set; }

        /// <summary> The amount of time in milliseconds to wait before the request times out.
        /// The default value is 30,000 milliseconds.  This is the same as the WebRequest class's
        /// default value.
        /// </summary>
        public int Timeout
        {
            // Timeout lives on the helper, in milliseconds, so it applies to every request this
            // instance makes.
            get { return _httpHelper.WebRequestTimeout; }
            set { _httpHelper.WebRequestTimeout = value; }
        }

        /// <summary> Gets the last HttpStatusCode set by an Orion rest API command.
        /// </summary>
        public HttpStatusCode LastHttpStatusCode
        {
            get { return _httpHelper.LastHttpStatusCode; }
        }

        /// <summary> Gets or sets the Uri which will be used for a rest command. For a device directly connected
        /// with static ip address and no port forwarding, this will have just the ip without the port numbers.
        /// If it is configured as a DNS name, then in that case this will be the dns name plus port number.
        /// </summary>
        public Uri URLToUse { get; set; }

        /// <summary> Device user ID >
        /// Gets or sets a device user id.
        /// </summary>
        public string DeviceUserID
        {
            get { return _deviceUserID; }
            set
            {
                // Values are trimmed and null becomes "". _authParams is rebuilt only when both
                // the ID and the auth code are non-empty. An empty value leaves the previous
                // _authParams as it was.
                _deviceUserID = GetString(value);
                if (!string.IsNullOrEmpty(DeviceUserID) && !string.IsNullOrEmpty(DeviceUserAuthCode))
                {
                    _authParams = string.Format("device_user_id={0}&device_user_auth_code={1}", DeviceUserID, DeviceUserAuthCode);
                }
            }
        }

        /// <summary> Device user auth code >
        /// Gets or sets the device user auth code.
        /// </summary>
        public string DeviceUserAuthCode
        {
            get { return _deviceUserAuthCode; }
            set
            {
                // Same rule as DeviceUserID. Whichever of the pair is set second is the one that
                // produces _authParams. Init sets the ID first and the auth code second.
                _deviceUserAuthCode = GetString(value);
                if (!string.IsNullOrEmpty(DeviceUserID) && !string.IsNullOrEmpty(DeviceUserAuthCode))
                {
                    _authParams = string.Format("device_user_id={0}&device_user_auth_code={1}", DeviceUserID, DeviceUserAuthCode);
                }
            }
        }

        /// <summary> Login success.  Set this to false to cause HttpHelper to relog in.
        /// This is useful if the device gets updated in the middle while we are running, which
        /// causes the all the session cookies to be invalidated.
        /// </summary>
        public bool LoginSuccess { get; set; }

        /// <summary> Gets the device's firmware version.
        /// </summary>
        /// <returns>Returns the firmware version on the device.</returns>
        public Version GetFirmwareVersion()
        {
            Version version = null;

            string param = "version";

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            FWVersion fsv = _httpHelper.GetResponseObject(request, typeof(FWVersion)) as FWVersion;
            if (fsv != null && !string.IsNullOrEmpty(fsv.Firmware))
            {
                // Now, check to see if there is more than 3 numbers and if so chop off the 4th
                string[] numbers = fsv.Firmware.Split(new char[] { '.', '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (numbers.Length >= 4)
                {
                    version = new Version(string.Format("{0}.{1}.{2}.{3}", numbers[0], numbers[1], numbers[2], numbers[3]));
                }
                else if (numbers.Length >= 3)
                {
                    version = new Version(string.Format("{0}.{1}.{2}.0", numbers[0], numbers[1], numbers[2]));
                }
            }

            return version;
        }

        /// <summary> Retrieves the firmware info from server. Can be called any time regardless of FW install in progress or not.
        /// Calling this method does not kick off any firmware installation.
        /// </summary>
        /// <returns>Returns whether firmware update check succeeded or not. </returns>
        public bool RetrieveFirmwareUpdateInformationFromUpdateServer()
        {
            string param = "firmware_info";

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                // A missing status node reads as "", which IsSuccess rejects, so the result is
                // false.
                string status = GetFieldData(doc, "firmware_info/status");

                return IsSuccess(status);
            }

            return false;
        }

        /// <summary> Gets cached firmware update information
        /// </summary>
        /// <returns> Firmware update information
        /// </returns>
        public FirmwareUpdateInformation GetCachedFirmwareUpdateInformation()
        {
            FirmwareUpdateInformation firmwareUpdateInformation = null;

            string param = "firmware_info";

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            firmwareUpdateInformation = _httpHelper.GetResponseObject(request, typeof(FirmwareUpdateInformation)) as FirmwareUpdateInformation;

            return firmwareUpdateInformation;
        }

        /// <summary> Start the download and install of a new firmware as per url_to_image (normally this URL would be populated
        /// using the "firmware_info" API).
        /// </summary>
        /// <param name="urlToFirmwareImage">URL to firmware image.</param>
        /// <returns>True is statium has started firmware update successfully.</returns>
        public bool StartFirmwareUpdate(string urlToFirmwareImage)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("image", urlToFirmwareImage);
            string param = string.Format("firmware_update?{0}", _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                string status = GetFieldData(doc, "firmware_update/status");

                return IsSuccess(status);
            }
            return false;
        }

        /// <summary> Gets firmware update progress only for MBWe and MBL.  There is no FirmwareUpdateProgress
        /// for My Cloud.
        /// </summary>
        /// <returns>firmware_update_progress.</returns>
        public FirmwareUpdateProgress GetFirmwareUpdateProgress()
        {
            FirmwareUpdateProgress firmware_update_progress = null;

            // GET non signed in version
            string param = "firmware_update";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            firmware_update_progress = _httpHelper.GetResponseObject(request, typeof(FirmwareUpdateProgress)) as FirmwareUpdateProgress;

            return firmware_update_progress;
        }
        
        /// <summary> Retrieves the host devices system information.
        /// </summary>
        /// <returns></returns>
        public SystemInformation GetSystemInformation()
        {
            SystemInformation systemInformation = null;

            string param = "system_information";

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                systemInformation = new SystemInformation();
                // Each missing element becomes "". The object is built whenever a document came
                // back, even if it is empty.
                systemInformation.Manufacturer = GetFieldData(doc, "system_information/manufacturer");
                systemInformation.ManufacturerUrl = GetFieldData(doc, "system_information/manufacturer_url");
                systemInformation.ModelDescription = GetFieldData(doc, "system_information/model_description");
                systemInformation.ModelName = GetFieldData(doc, "system_information/model_name");
                systemInformation.ModelUrl = GetFieldData(doc, "system_information/model_url");
                systemInformation.ModelNumber = GetFieldData(doc, "system_information/model_number");
                systemInformation.HostName = GetFieldData(doc, "system_information/host_name");
                systemInformation.Capacity = GetFieldData(doc, "system_information/capacity");
                systemInformation.SerialNumber = GetFieldData(doc, "system_information/serial_number");
                systemInformation.MasterDriveSerialNumber = GetFieldData(doc, "system_information/master_drive_serial_number");
                systemInformation.MacAddress = GetFieldData(doc, "system_information/mac_address");
                systemInformation.Uuid = GetFieldData(doc, "system_information/uuid");
                systemInformation.WD2GoServer = GetFieldData(doc, "system_information/wd2go_server");
                systemInformation.DLNAServer = GetFieldData(doc, "system_information/dlna_server");
            }

            return systemInformation;
        }

        /// <summary> Retrieves the system state.
        /// </summary>
        /// <returns>SystemState.</returns>
        public SystemState GetSystemState()
        {
            SystemState systemState = null;

            string param = "system_state";

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            systemState = _httpHelper.GetResponseObject(request, typeof(SystemState)) as SystemState;

            return systemState;
        }

        /// <summary> Checks for connectivity by trying to ping google.com. This method is synchronous
        /// and will fail if can not connect or will timeout in 30 seconds.
        /// </summary>
        /// <param name="destination">Optional Url name or ip address.</param>
        /// <returns>True if able to connect using http to the specified destination.</returns>
        public bool GetInternetAccess(string destination = "")
        {
            bool result = false;

            // The destination is appended after a slash, so an empty value requests
            // "internet_access/".
            string param = "internet_access/" + destination;

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                XmlNode connectivityNode = doc.SelectSingleNode("internet_access/connectivity");
                if (connectivityNode != null)
                {
                    // false covers no response, a missing connectivity node and any value other
                    // than "true".
                    result = IsTrue(connectivityNode.InnerText);
                }
            }

            return result;
        }

        /// <summary> Gets owner configuration which contained the global configuration from online users.
        /// </summary>
        /// <returns>Host device's owner configuration.</returns>
        public OwnerConfiguration GetOwnerConfiguration()
        {
            OwnerConfiguration ownerConfiguration = null;

            string param = "owner_configuration";

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            ownerConfiguration = _httpHelper.GetResponseObject(request, typeof(OwnerConfiguration)) as OwnerConfiguration;


            return ownerConfiguration;
        }
        
        /// <summary> Gets whether user has accepted EULA.
        /// </summary>
        /// <returns>True if user has accepted EULA.  False if not or failure due to device not being configured.</returns>
        public bool IsEULAAccepted()
        {
            // Only a positive answer is cached, so a device that has not accepted is queried again
            // on every call.
            if (_isEULAAAccepted)
            {
                return true;
            }

            string param = "eula_acceptance";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            EulaAcceptance eulaAcceptance = _httpHelper.GetResponseObject(request, typeof(EulaAcceptance), new HttpStatusCode[] { HttpStatusCode.NotFound }) as EulaAcceptance;
            // A missing or non-"yes" answer counts as not accepted, including a NotFound from a
            // device that is not configured yet.
            if (eulaAcceptance != null && IsYes(eulaAcceptance.Accepted))
            {
                _isEULAAAccepted = true;
            }

            return _isEULAAAccepted;
        }

        /// <summary> Accepts the End user license agreement (EULA). This has to be called at least once.
        /// </summary>
        public virtual void AcceptEULA()
        {
            if (IsEULAAccepted())
            {
                return;
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("accepted", RESULT_STATUS_YES);
            string param = string.Format("eula_acceptance?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            // The flag is set once the POST returns without throwing. The response body is not
            // inspected.
            _httpHelper.GetResponseObject(request);
            _isEULAAAccepted = true;
        }

        /// <summary> Retrieve quota_used
        /// </summary>
        /// <returns>StorageUsage information.</returns>
        public StorageUsage GetStorageUsage()
        {
            StorageUsage storageUsage = null;

            string param = "storage_usage";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            storageUsage = _httpHelper.GetResponseObject(request, typeof(StorageUsage)) as StorageUsage;

            return storageUsage;
        }

        /// <summary> Retrieves updateServers, configVersion, enabled, time, day,
        /// hour, notified, errorCode, and command fields.
        /// </summary>
        /// <returns>FirmwareUpdateConfig</returns>
        public FirmwareUpdateConfig GetAutoUpdateFirmware()
        {
            FirmwareUpdateConfig firmwareUpdate = null;

            string param = "firmware_update_configuration";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            firmwareUpdate = _httpHelper.GetResponseObject(request, typeof(FirmwareUpdateConfig)) as FirmwareUpdateConfig;

            return firmwareUpdate;
        }

        /// <summary> Set configuration for auto firmware updates.
        /// </summary>
        /// <param name="enabled">True to enable.  False to disable.</param>
        /// <param name="adminUserName">Admin username.</param>
        /// <param name="adminPassword">Admin password.</param>
        /// <param name="day">Numbers of 0-6.</param>
        /// <param name="hour">Numbers of 0-23</param>
        public virtual void SetAutoUpdateFirmware(bool enabled, string adminUserName, string adminPassword, string day, string hour)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("auto_install", enabled ? "enable" : "disable");
            parameters.Add("auto_install_day", day);
            parameters.Add("auto_install_hour", hour);
            string param = string.Format("firmware_update_configuration?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            FirmwareUpdateStatus firmwareUpdateStatus = _httpHelper.GetResponseObject(request, typeof(FirmwareUpdateStatus)) as FirmwareUpdateStatus;
            // Both a null response and a non-success status throw, naming the requested state.
            if (firmwareUpdateStatus == null || !IsSuccess(firmwareUpdateStatus.Status))
            {
                throw new Exception(string.Format("Set auto firmware update to {0} - failed", enabled.ToString()));
            }
        }

        /// <summary> Gets whether remote access is allowed
        /// </summary>
        /// <returns>True if remote access allowed.</returns>
        public bool IsRemoteAccessEnabled()
        {
            string param = "device";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            DeviceInfo deviceInfo = _httpHelper.GetResponseObject(request, typeof(DeviceInfo)) as DeviceInfo;

            return deviceInfo != null && IsTrue(deviceInfo.RemoteAccess);
        }

        /// <summary> Sets whether the device can be remote accessed.
        /// </summary>
        /// <param name="allow">True to allow, false otherwise.</param>
        public void SetRemoteAccess(bool allow)
        {
            // The shortcut applies only when enabling. A disable request is always sent, even if
            // access is already off.
            if (allow && IsRemoteAccessEnabled())
            {
                return;
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // bool.ToString() gives "True" or "False", so the value is lowered to "true" or
            // "false".
            parameters.Add("remote_access", allow.ToString().ToLower());
            string param = string.Format("device?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            DeviceStatus deviceStatus = _httpHelper.GetResponseObject(request, typeof(DeviceStatus)) as DeviceStatus;
            // Any result other than "success", or no response at all, throws.
            if (deviceStatus == null || !IsSuccess(deviceStatus.Status))
            {
                throw new Exception(string.Format("Set remote access to {0} - failed", allow.ToString()));
            }
        }
        
        /// <summary> Gets device user (POST rest/device_user) creating a new device user if one doesn't exist.
        /// <para>WARNING: Only do this is the method returned false for IsProvisionWDCloudCalled.
        /// After calling this method, new users will need to call ProvisionWDCloud.  This function will always
        /// return the same device_user_id/device_user_auth_code pair unless your user has deleted it
        /// either at the mobile app or the cloud.</para>
        /// </summary>
        /// <returns>Device user information.</returns>
        public DeviceUserDAC GetDAC()
        {
            DeviceUserDAC deviceUserDAC = null;
            // EULA acceptance and enabling remote access are done only when the host is an IP
            // address, not a DNS name. Over a DNS name, both are assumed to have been done
            // already.
            if (URLToUse.HostNameType != UriHostNameType.Dns)
            {
                // IsEULAAccepted will simply return true if it was already successfully called.
                AcceptEULA();
                SetRemoteAccess(true);
            }

            string param = "device_user";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            deviceUserDAC = _httpHelper.GetResponseObject(request, typeof(DeviceUserDAC)) as DeviceUserDAC;

            return deviceUserDAC;
        }

        /// <summary> Sets the currently authenticated device user's device type, name,
        ///     and application.  Note: using set in parameters causes failure.
        /// </summary>
        /// <param name="type">0=mobile, 1=web, 2=client, 3=appliance.</param>
        /// <param name="name">Human readable device name such as "Mary's Desktop" or mobile device type.</param>
        /// <param name="application">All client applications should use "wd2go" as the value for this parameter.</param>
        public void SetDeviceUser(uint type, string name, string application)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("type", type.ToString());
            parameters.Add("name", name);
            parameters.Add("application", application);
            // _authParams is placed into the string here directly. GetAuthParams then finds it
            // already present and does not append it a second time. When _authParams is empty, the
            // query starts with "?&".
            string param = string.Format("device_user/{0}?{1}&{2}", DeviceUserID, _authParams, _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            _httpHelper.GetResponseObject(request);
        }

        /// <summary> Creates a new WD2go Device User.  This function will take care of all the necessary
        ///     GET/POST/PUT of fields so that this will just work.  However, it will likely take up to 120 seconds.
        ///     <para>This method returns immediately if the device_user and device_user_auth_code already
        ///     exists.  This means that if the device already exists, it will not check to see if the email
        ///     was already setup as this call does not support a GET of the deviceuser's email.  It will, however,
        ///     set the user_id.</para>
        /// </summary>
        /// <param name="email">Email address to create a WD2go Device User for.</param>
        /// <param name="userID">Optional user ID.  This parameter is designed for embedded devices where
        /// there is a user ID associated with a web authorization portal.</param>
        /// <param name="fullName">Full name of user (Optional).  Thise field is used for the username
        ///     field but partitioning on " " to get first and last names.
        /// </param>
        /// <returns>CreateRemoteUserAccountResult type.</returns>
        public virtual CreateRemoteUserAccountResult CreateWD2goDeviceUser(string email, string userID = "", string fullName = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("email", email);
            parameters.Add("user_id", userID);
            if (!string.IsNullOrEmpty(fullName))
            {
                parameters.Add("sender", fullName);
            }
            string param = string.Format("device_user?{0}", _httpHelper.GetParameters(parameters));
            // Auth is forced, so the device user call carries explicit credentials even when
            // cookies are in use.
            param = GetAuthParams(param, true);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            return GetResponseForCreateWD2goDeviceUser(request);
        }

        /// <summary> Gets the device's current description (GET device_description).
        /// </summary>
        /// <param name="userName">Web login user name.</param>
        /// <param name="password">Web login password.</param>
        /// <returns>Device description.</returns>
        public DeviceDescription GetDeviceDescription(string userName, string password)
        {
            DeviceDescription deviceDescription = null;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("owner", userName);
            // The password is trimmed, and null becomes "", before encoding. "admin" is sent as
            // "YWRtaW4=".
            string plainText = GetString(password);
            parameters.Add("pw", EncodeToBase64(plainText));
            string param = string.Format("device_description?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            deviceDescription = _httpHelper.GetResponseObject(request, typeof(DeviceDescription)) as DeviceDescription;

            return deviceDescription;
        }

        /// <summary> Renames the hostname:
        /// https://my_device:443/api/1.0/rest/device_description?owner=admin&pw=YWRtaW4=&machine_name=wddone&machine_desc=some_machine_description
        /// <para>All new orion instances will have their hostnames updated both when this call is made and when
        ///     the hostname name changes from another instance of Orion.</para>
        /// </summary>
        /// <param name="userName">Web login name.</param>
        /// <param name="password">Web login password.</param>
        /// <param name="newName">New device name.</param>
        /// <param name="newDescription">New device description.</param>
        public virtual void RenameHostname(string userName, string password, string newName, string newDescription)
        {
            HttpWebRequest request = GetRenameHostnameRequest(userName, password, newName, newDescription);

            _httpHelper.GetResponseObject(request);
        }

        /// <summary> Is the device registered with WD?  This function calls GET device_registration
        ///     and checks for "yes".
        /// </summary>
        /// <returns>True if the device is registered with WD.  False if it's not.</returns>
        public bool IsDeviceRegistered()
        {
            bool isDeviceRegistered = false;

            string param = "device_registration";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                XmlNode registeredNode = doc.SelectSingleNode("device_registration/registered");
                if (registeredNode != null)
                {
                    string innerText = registeredNode.InnerText;

                    // Either "yes" or "true" counts as registered. A missing node counts as not
                    // registered.
                    isDeviceRegistered = IsYes(innerText) || IsTrue(innerText);
                }
            }

            return isDeviceRegistered;
        }

        /// <summary> Calls the rest method to register the device (POST device_registration).
        ///     Call this GET/POST/PUT sequence order: GET owner_configuration, GET device_description,
        ///     POST eula_acceptance, POST device_user, GET device_registration.
        /// </summary>
        /// <param name="parameters">List of parameters.  Need 6 parameters: country code, language code,
        /// first name, last name, email address, and option.  option must be 0=mobile, 1=web, 2=client, 3=appliance.</param>
        public void RegisterDevice(List<string> parameters)
        {
            // A null list throws NullReferenceException here. A list of six or more is used in
            // this order: country, lang, first, last, email, option. Extra items are ignored.
            if (parameters.Count < 6)
                throw new ArgumentException("Need 6 parameters");
            
            Dictionary<string, string> httpParams = new Dictionary<string, string>();
            httpParams.Add("country", parameters[0]);
            httpParams.Add("lang", parameters[1]);
            httpParams.Add("first", parameters[2]);
            httpParams.Add("last", parameters[3]);
            httpParams.Add("email", parameters[4]);
            httpParams.Add("option", parameters[5]);
            string param = string.Format("device_registration?{0}", _httpHelper.GetParameters(httpParams));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            XmlDocument doc = null;

            try
            {
                // logInfo is false so the helper leaves the error reply unread for the catch below.
                _httpHelper.GetResponseXmlDocument(request, null, null, false);
            }
            catch (Exception ex)
            {
                // The error reply's body carries the device_registration error message.
                string errorBody;
                HttpStatusCode errorStatus;
                _httpHelper.GetWebExceptionResponse(ex, out errorBody, out errorStatus);
                if (errorBody.Contains("<device_registration"))
                {
                    doc = new XmlDocument();
                    doc.LoadXml(errorBody);
                }
                if (doc != null)
                {
                    XmlNode errorMessageNode = doc.SelectSingleNode("device_registration/error_message");
                    if (errorMessageNode != null && errorMessageNode.InnerText.Contains("Device already registered"))
                    {
                        return;
                    }
                    else
                    {
                        throw new Exception("Registration failed, HTTP status = " + LastHttpStatusCode);
                    }
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary> Logs in using WD http login process.  This sets boolean LoginSuccess to true if it succeeds.
        /// </summary>
        /// <param name="userName">Local user name.</param>
        /// <param name="password">Local user password.</param>
        public void LocalLogin(string userName, string password)
        {
            // Both values are trimmed before sending, and only those trimmed values are stored. On
            // failure, the earlier LocalUsername, LocalPassword and LoginSuccess stay as they
            // were.
            string userNameToEncode = GetString(userName);
            string passwordToEncode = GetString(password);

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("username", userNameToEncode);
            parameters.Add("password", passwordToEncode);
            string param = string.Format("local_login?{0}", _httpHelper.GetParameters(parameters));

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            LocalLogin localLogin = _httpHelper.GetResponseObject(request, typeof(LocalLogin)) as LocalLogin;
            // A null response and a non-success status both throw, before any state changes.
            if (localLogin == null || !IsSuccess(localLogin.Status))
            {
                throw new Exception("Failed");
            }
            LocalUsername = userNameToEncode;
            LocalPassword = passwordToEncode;
            LoginSuccess = true;
        }

        /// <summary> Logs in locally.  Not a REST API.
        /// </summary>
        /// <returns>user id.</returns>
        public string LocalLogin()
        {
            return Login(URLToUse);
        }

        /// <summary> Logs in to WDCloud.  Not a REST API.
        /// </summary>
        /// <returns>user id.</returns>
        public string RemoteLogin()
        {
            return Login(URLToUse);
        }

        /// <summary> Logs in to Web portal.  Not a REST API.  Called by GetDeviceID() internally.
        /// </summary>
        /// <returns>Returns user id.</returns>
        public string Login()
        {
            return Login(URLToUse);
        }

        /// <summary> Logs in to WDCloud.
        /// </summary>
        /// <param name="url">Url.</param>
        /// <returns>Returns user id.</returns>
        public string Login(Uri url)
        {
            string userID = string.Empty;

            Uri uriToUse = (url.ToString().Contains(API_VERSION)) ? url : new Uri(url, API_VERSION);

            string param = "login";
            param = GetAuthParams(param, true);

            HttpWebRequest request = _httpHelper.GetRequest(uriToUse, param);

            Login login = _httpHelper.GetResponseObject(request, typeof(Login)) as Login;
            // Failure here does not throw and does not clear LoginSuccess. The caller gets an
            // empty user ID, and CheckLogin will try again on its next call.
            if (login != null && IsSuccess(login.Status))
            {
                userID = login.UserId;
                LoginSuccess = true;
            }

            return userID;
        }

        /// <summary> Logout device.  If already logged out is noop.
        /// </summary>
        public void Logout()
        {
            // Logging out twice is a no-op. A failed logout throws and leaves LoginSuccess true,
            // so Dispose will try again.
            if (!LoginSuccess)
            {
                return;
            }

            string param = "logout";
            param = GetAuthParams(param, true);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            Logout logout = _httpHelper.GetResponseObject(request, typeof(Logout)) as Logout;
            if (logout == null || !IsSuccess(logout.Status))
            {
                throw new Exception("Failed");
            }
            LocalUsername = string.Empty;
            LocalPassword = string.Empty;
            LoginSuccess = false;
        }

        /// <summary> Update file modified time.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <param name="modifiedTime">Standard Unix format modified time.</param>
        /// <returns>Returns modified time.</returns>
        public uint UpdateFileModifiedTime(string path, uint modifiedTime)
        {
            uint mtime = modifiedTime;

            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("mtime", modifiedTime.ToString());
            path = SetPath(path);
            // Uri.EscapeDataString also escapes '/', so "My Cloud/a b.txt" is sent as
            // "My%20Cloud%2Fa%20b.txt". Every file and dir method builds its path segment this
            // way.
            string param = string.Format("file/{0}?{1}", Uri.EscapeDataString(path), _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            FileMTime fileMTime = _httpHelper.GetResponseObject(request, typeof(FileMTime)) as FileMTime;
            if (fileMTime == null || !IsSuccess(fileMTime.Status))
            {
                throw new Exception("Failed");
            }
            // The returned time is the server's value from the response, not the one passed in.
            mtime = fileMTime.MTime;

            return mtime;
        }

        /// <summary> Move.  Call MoveFile(existingFile, newFile, true) to overwrite existing file.
        /// </summary>
        /// <param name="existingFile">Existing file.</param>
        /// <param name="newFile">New file.</param>
        public void MoveFile(string existingFile, string newFile)
        {
            MoveFile(existingFile, newFile, true);
        }

        /// <summary> Move.
        /// </summary>
        /// <param name="existingFile">Existing file.</param>
        /// <param name="newFile">New file.</param>
        /// <param name="overwrite">True to allow overwrite existing file.</param>
        public void MoveFile(string existingFile, string newFile, bool overwrite)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("new_path", newFile);
            parameters.Add("overwrite", overwrite.ToString().ToLower());
            existingFile = SetPath(existingFile);
            string param = string.Format("file/{0}?{1}", Uri.EscapeDataString(existingFile), _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            FileMTime fileMTime = _httpHelper.GetResponseObject(request, typeof(FileMTime)) as FileMTime;
            if (fileMTime == null || !IsSuccess(fileMTime.Status))
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Copy.
        /// </summary>
        /// <param name="existingFile">Existing file.</param>
        /// <param name="newFile">New file.</param>
        public void CopyFile(string existingFile, string newFile)
        {
            CopyFile(existingFile, newFile, true);
        }

        /// <summary> Copy.
        /// </summary>
        /// <param name="existingFile">Existing file.</param>
        /// <param name="newFile">New file.</param>
        /// <param name="overwrite">True to allow overwrite existing file.</param>
        public void CopyFile(string existingFile, string newFile, bool overwrite)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("new_path", newFile);
            parameters.Add("copy", RESULT_STATUS_TRUE);
            parameters.Add("overwrite", overwrite.ToString().ToLower());
            existingFile = SetPath(existingFile);
            string param = string.Format("file/{0}?{1}", Uri.EscapeDataString(existingFile), _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            FileMTime fileMTime = _httpHelper.GetResponseObject(request, typeof(FileMTime)) as FileMTime;
            if (fileMTime == null || !IsSuccess(fileMTime.Status))
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Delete.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        public void DeleteFile(string path)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            path = SetPath(path);
            string param = string.Format("file/{0}", Uri.EscapeDataString(path));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "DELETE");

            // NotFound is passed to the helper, so a missing file reaches the check below as
            // whatever the helper returns for it.
            FileMTime fileMTime = _httpHelper.GetResponseObject(request, typeof(FileMTime), new HttpStatusCode[] { HttpStatusCode.NotFound }) as FileMTime;
            // The device (ja) does not appear to check whether the file exists before a delete.  It just sets the fields to 0.
            if (fileMTime == null || !IsSuccess(fileMTime.Status))
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Makes a new directory.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        public void CreateDirectory(string path)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            path = SetPath(path);
            string param = string.Format("dir/{0}", Uri.EscapeDataString(path));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            Dir dir = _httpHelper.GetResponseObject(request, typeof(Dir), new HttpStatusCode[] { HttpStatusCode.Forbidden }) as Dir;
            // Here, unlike IsSuccess, the comparison is exact and ordinal, so "Success" or "
            // success" throws. A null response is treated as success.
            if (dir != null && RESULT_STATUS_SUCCESS != dir.Status)
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Move.
        /// </summary>
        /// <param name="oldPath">Old path.</param>
        /// <param name="newPath">New path.</param>
        public void MoveDirectory(string oldPath, string newPath)
        {
            MoveDirectory(oldPath, newPath, true);
        }

        /// <summary> Move.
        /// </summary>
        /// <param name="oldPath">Old path.</param>
        /// <param name="newPath">New path.</param>
        /// <param name="overwrite">True to allow overwrite existing files.</param>
        public void MoveDirectory(string oldPath, string newPath, bool overwrite)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("new_path", newPath);
            parameters.Add("overwrite", overwrite.ToString().ToLower());
            oldPath = SetPath(oldPath);
            string param = string.Format("dir/{0}?{1}", Uri.EscapeDataString(oldPath), _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            Dir dir = _httpHelper.GetResponseObject(request, typeof(Dir)) as Dir;
            if (dir != null && RESULT_STATUS_SUCCESS != dir.Status)
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Copy.
        /// </summary>
        /// <param name="oldPath">Old path.</param>
        /// <param name="newPath">New path.</param>
        public void CopyDirectory(string oldPath, string newPath)
        {
            CopyDirectory(oldPath, newPath, true);
        }

        /// <summary> Copy.
        /// </summary>
        /// <param name="oldPath">Old path.</param>
        /// <param name="newPath">New path.</param>
        /// <param name="overwrite">True to allow overwrite existing files.</param>
        public void CopyDirectory(string oldPath, string newPath, bool overwrite)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("new_path", newPath);
            parameters.Add("copy", RESULT_STATUS_TRUE);
            // Both copy and recursive are sent, so the whole tree is copied, not just the top
            // directory.
            parameters.Add("recursive", RESULT_STATUS_TRUE);
            parameters.Add("overwrite", overwrite.ToString().ToLower());
            oldPath = SetPath(oldPath);
            string param = string.Format("dir/{0}?{1}", Uri.EscapeDataString(oldPath), _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            Dir dir = _httpHelper.GetResponseObject(request, typeof(Dir)) as Dir;
            if (dir != null && RESULT_STATUS_SUCCESS != dir.Status)
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Delete.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        public void DeleteDirectory(string path)
        {
            // iteration 1 - GET commands only available to non-authenticated users
            path = SetPath(path);
            // recursive=true is always sent, so the directory is deleted with its contents.
            string param = string.Format("dir/{0}?recursive=true", Uri.EscapeDataString(path));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "DELETE");

            Dir dir = _httpHelper.GetResponseObject(request, typeof(Dir), new HttpStatusCode[] { HttpStatusCode.NotFound }) as Dir;

            // NotFound is passed to the helper for delete, and a null Dir does not throw. Only an
            // explicit non-"success" status is a failure.
            if (dir != null && RESULT_STATUS_SUCCESS != dir.Status)
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Update file modified time.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        /// <param name="modifiedTime">Standard Unix format modified time.</param>
        /// <returns>Returns modified time.</returns>
        public uint UpdateDirectoryModifiedTime(string path, uint modifiedTime)
        {
            uint mtime = modifiedTime;

            // iteration 1 - GET commands only available to non-authenticated users
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("mtime", modifiedTime.ToString());
            path = SetPath(path);
            string param = string.Format("dir/{0}?{1}", Uri.EscapeDataString(path), _httpHelper.GetParameters(parameters));

            // iteration 2
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            Dir dir = _httpHelper.GetResponseObject(request, typeof(Dir)) as Dir;
            if (dir == null || RESULT_STATUS_SUCCESS != dir.Status)
            {
                throw new Exception("Failed");
            }
            mtime = dir.MTime;

            return mtime;
        }

        /// <summary> Get a directory's listing.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        /// <param name="includeHidden">True to include hidden files.</param>
        /// <returns>Returns a list of dir component entries.</returns>
        public DirListing GetDirListing(string path, bool includeHidden = false)
        {
            DirListing dirListing = null;

            path = SetPath(path);
            // JA supports this functionality.
            string param = string.Empty;
            if (includeHidden)
            {
                param = string.Format("dir/{0}?include_hidden=true", Uri.EscapeDataString(path));
            }
            else
            {
                param = string.Format("dir/{0}", Uri.EscapeDataString(path));
            }
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            DirComponentEntries dirComponentEntries = _httpHelper.GetResponseObject(request, typeof(DirComponentEntries), new HttpStatusCode[] { HttpStatusCode.NotFound }, "dir exception") as DirComponentEntries;
            if (dirComponentEntries != null)
            {
                dirListing = new DirListing();
                // Entries that fail to be added are logged and skipped, so the listing may be
                // partial. null means no response.
                foreach (DirComponentEntry entry in dirComponentEntries)
                {
                    try
                    {
                        dirListing.Add(entry);
                    }
                    catch (Exception exception)
                    {
                        string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                        LogString("DirListing.Add(DirComponentEntry) exception - " + exception.Message, location);
                    }
                }
            }

            return dirListing;
        }

        /// <summary> Try to set or update the specified directory's metadata in the database.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        /// <returns>Meta directory info.</returns>
        public MetaDirectoryInfo GetDirInfo(string path)
        {
            MetaDirectoryInfo metaDirectoryInfo = null;

            path = SetPath(path);
            // DeviceProvisioning device doesn't support this functionality which is equivalent to "this-dir-only"
            // functionality so this currently won't work with JA.
            string param = string.Format("dir/{0}?single_dir=true", Uri.EscapeDataString(path));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            DirInfoEntries dirInfoEntries = _httpHelper.GetResponseObject(request, typeof(DirInfoEntries), new HttpStatusCode[] { HttpStatusCode.NotFound }) as DirInfoEntries;
            if (dirInfoEntries != null)
            {
                // The first entry that converts is returned. Entries that fail to convert are
                // logged and the next one is tried.
                foreach (DirInfoEntry dirInfoEntry in dirInfoEntries)
                {
                    try
                    {
                        metaDirectoryInfo = new MetaDirectoryInfo(dirInfoEntry);
                        break;
                    }
                    catch (Exception exception)
                    {
                        string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                        LogString("new MetaDirectoryInfo(DirInfoEntry) exception - " + exception.Message, location);
                    }
                }
            }

            return metaDirectoryInfo;
        }

        /// <summary> Gets the device user's own local database metadata which can be used to figure out what has changed since last_poll.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        /// <param name="dirOnly">True to call Orion's metadb_info with format of JSON and just get the directory information.
        ///     False to get XML and everything recursively.
        /// </param>
        /// <returns>Meta db info.</returns>
        public MetaDbInfo GetInfo(string path, bool dirOnly)
        {
            return GetInfo(path, dirOnly, false, 0);
        }

        /// <summary> Gets the device user's own local database metadata which can be used to figure out what has changed since last_poll.
        /// </summary>
        /// <param name="path">Full path of directory.</param>
        /// <param name="dirOnly">True to call Orion's metadb_info with format of JSON and just get the directory information.
        ///     False to get XML and everything recursively.
        /// </param>
        /// <returns>Meta db info.</returns>
        public MetaDbInfo GetInfo(string path, bool dirOnly = false, bool recursive = true, uint startTime = 0)
        {
            MetaDbInfo metaDbInfo = null;

            path = SetPath(path);
            string param = string.Empty;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // The recursive branch takes precedence: with recursive true, dirOnly is ignored. The
            // two-argument overload passes recursive false so that dirOnly decides. Every branch
            // asks for JSON.
            if (recursive)
            {
                // XML is ok.  Will still just get the current directory.
                parameters.Add("include_hidden", RESULT_STATUS_TRUE);
                parameters.Add("recursive", recursive.ToString().ToLower());
                // startTime 0 asks for everything. A non-zero value is sent as given, e.g. the
                // LastPollTime from an earlier call.
                parameters.Add("start_time", startTime.ToString());
                parameters.Add("format", "json");
            }
            else if (dirOnly)
            {
                // Must be JSON.  No other way to get just "current_dir" information only.
                parameters.Add("single_dir", RESULT_STATUS_TRUE);
                parameters.Add("format", "json");
            }
            else
            {
                // Must be JSON.  No other way to get just "current_dir" information only.
                parameters.Add("format", "json");
            }
            param = string.Format("metadb_info/{0}?{1}", Uri.EscapeDataString(path), _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            MetaDbInfoRoot metaDbInfoRoot;
            try
            {
                metaDbInfoRoot = _httpHelper.GetResponseJsonObject(request, typeof(MetaDbInfoRoot)) as MetaDbInfoRoot;
                if (metaDbInfoRoot != null)
                {
                    metaDbInfo = metaDbInfoRoot.Info;
                    // when generateTime is -1, we set it to 0.
                    if (metaDbInfo.GeneratedTime < 0)
                    {
                        metaDbInfo.GeneratedTime = 0;
                    }
                    // We don't have lastDBUpdateTime.  We'll just set it the same time as generateTime.
                    if (!metaDbInfo.LastDbUpdateTime.HasValue)
                    {
                        metaDbInfo.LastDbUpdateTime = metaDbInfo.GeneratedTime;
                    }
                    // when lastPurgeTime is -1, we set it to 0.
                    if (metaDbInfo.LastPurgeTime < 0)
                    {
                        metaDbInfo.LastPurgeTime = 0;
                    }

                    // LastPollTime changes only here, so it reflects the most recent successful
                    // GetInfo call.
                    LastPollTime = (uint)metaDbInfo.GeneratedTime;
                }
            }
            catch (Exception exception)
            {
                string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                LogString("metadb_info exception - " + exception.Message, location);
                // A bare throw rethrows with the original stack trace after logging.
                throw;
            }

            return metaDbInfo;
        }

        /// <summary> Gets a file info as OrionFileInfo.
        /// </summary>
        /// <param name="path">Full path of file.  Must not start with slash.  Folders are separated with slash.</param>
        /// <returns>Orion file info.</returns>
        public OrionFileInfo GetOrionFileInfo(string path)
        {
            path = SetPath(path);
            string param = string.Format("file/{0}", Uri.EscapeDataString(path));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            // null is returned when the helper yields no object, including for NotFound.
            OrionFileInfo orionFileInfo = _httpHelper.GetResponseObject(request, typeof(OrionFileInfo), new HttpStatusCode[] { HttpStatusCode.NotFound }) as OrionFileInfo;

            return orionFileInfo;
        }

        /// <summary> Gets a file info as MetaFileInfo.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <returns>File info.</returns>
        public MetaFileInfo GetFileInfo(string path)
        {
            MetaFileInfo metaFileInfo = null;
            OrionFileInfo orionFileInfo = GetOrionFileInfo(path);
            // null from the file lookup, such as a NotFound, gives null here as well.
            if (orionFileInfo != null)
            {
                metaFileInfo = new MetaFileInfo(orionFileInfo);
            }

            return metaFileInfo;
        }

        /// <summary> Gets download Url.
        /// </summary>
        /// <param name="sourcePath">Orion source path.</param>
        /// <param name="isFolder">Is the sourcePath a folder.</param>
        /// <param name="serverUrl">Server Url.</param>
        /// <returns>Returns the url.</returns>
        public string GetDownloadURL(string sourcePath, bool isFolder, string serverUrl = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("rest_method", "GET");
            parameters.Add("device_user_id", DeviceUserID);
            // sourcePath is appended straight after "file_contents" or "dir_contents" with no
            // separator, so any "/" between them must come from sourcePath itself. For example,
            // "/Public/a.txt" gives "file_contents/Public/a.txt?…".
            string getPath = string.Format("{0}{1}?{2}", isFolder ? "dir_contents" : "file_contents", sourcePath, _httpHelper.GetParameters(parameters));
            // The request auth code is a SHA-256 over the auth code, then "/api/1.0/rest/", then
            // the unescaped getPath, joined with no separators. The server can only match it if
            // getPath is hashed exactly as it appears in the URL before escaping.
            string hashData = string.Format("{0}{1}{2}", DeviceUserAuthCode, API_VERSION, getPath);
            string requestAuthCode = ComputeHash(hashData);

            OrionCentralServer central = new OrionCentralServer(serverUrl);
            DeviceUser user = central.DeviceUser(DeviceUserID, DeviceUserAuthCode);
            string url = string.Format("https://{0}.{1}.{2}{3}{4}{5}&request_auth_code={6}",
                user.Device.Name,
                user.Device.UserSubDomain,
                user.Device.ServerDomain,
                user.Device.HttpsPort == 0 ? string.Empty : ":" + user.Device.HttpsPort,
                API_VERSION,
                getPath,
                requestAuthCode);

            // Uri.EscapeUriString leaves '#' as is, so it would start a fragment and cut off the
            // query. It is replaced with %23 after escaping so that the '%' it adds is not escaped
            // again.
            string fullPath = Uri.EscapeUriString(url).Replace("#", "%23");

            return fullPath;
        }

        /// <summary> Creates a new user.
        ///
        /// Here are the results of username validations:
        ///  Username     Allowed  Error Message
        // -----------------------------------------------------
        //  mads          1
        //  n             1
        //  cmadsen       1
        //  han-solo      1
        //  ... (?x:[A-Za-z0-9_\-]+)
        //  1             1
        //  isthispossible?  0 
        //  space space   0   {" User space space already exists", 403}
        //  empty         1
        //
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="fullName">Full name.</param>
        /// <returns>UserResult.</returns>
        public CreateOrRenameUserResult CreateUser(string userName, string fullName)
        {
            CreateOrRenameUserResult result = CreateOrRenameUserResult.FailedBecauseUnknownError;

            try
            {
                // The create is sent as a GET that carries rest_method=POST in the query. Null
                // names are sent as empty strings.
                string param = "users?" + string.Format("username={0}&fullname={1}&rest_method=POST", Uri.EscapeDataString(userName ?? string.Empty), Uri.EscapeDataString(fullName ?? string.Empty));
                param = GetAuthParams(param);

                HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

                // Every failure becomes a result value and is never rethrown. Details are logged
                // only when IsLogging is on.
                _httpHelper.GetResponseString(request, null, null, false);

                result = CreateOrRenameUserResult.Successful;
            }
            catch (Exception ex)
            {
                HttpStatusCode status;
                string exceptionMessage;
                _httpHelper.GetWebExceptionResponse(ex, out exceptionMessage, out status);
                // A name clash is recognised as 403 plus "already exists" in the body. UpdateUser
                // expects 400 for the same case.
                if (status == HttpStatusCode.Forbidden && exceptionMessage.Contains("already exists"))
                {
                    result = CreateOrRenameUserResult.FailedBecauseUsernameAlreadyExists;
                }
                else
                {
                    result = CreateOrRenameUserResult.FailedBecauseUnknownError;
                }

                if (IsLogging)
                {
                    string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                    LogError("HTTP status = " + status + ", response = " + exceptionMessage, location);
                }
            }

            return result;
        }

        /// <summary> Updates user.
        /// </summary>
        /// <param name="currentUsername">Q username.</param>
        /// <param name="newUsername">User name you are updating the account to.</param>
        /// <param name="newFullName">New full nam of account.</param>
        /// <returns>UpdateUserResult.</returns>
        public CreateOrRenameUserResult UpdateUser(string currentUsername, string newUsername, string newFullName)
        {
            CreateOrRenameUserResult result = CreateOrRenameUserResult.FailedBecauseUnknownError;

            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                // An empty newUsername is left out, so only the full name changes. The full name
                // is always sent, even if null.
                if (!string.IsNullOrEmpty(newUsername))
                {
                    parameters.Add("username", newUsername);
                }
                parameters.Add("fullname", newFullName);
                string param = string.Format("users/{0}?{1}", currentUsername, _httpHelper.GetParameters(parameters));
                param = GetAuthParams(param);

                HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

                using (_httpHelper.GetResponse(request, false))
                {
                }

                result = CreateOrRenameUserResult.Successful;
            }
            catch (Exception ex)
            {
                HttpStatusCode status;
                string exceptionMessage;
                _httpHelper.GetWebExceptionResponse(ex, out exceptionMessage, out status);
                // Unlike CreateUser, a clash is reported with 400 here.
                if (status == HttpStatusCode.BadRequest && exceptionMessage.Contains("already exists"))
                {
                    result = CreateOrRenameUserResult.FailedBecauseUsernameAlreadyExists;
                }
                else
                {
                    result = CreateOrRenameUserResult.FailedBecauseUnknownError;
                }

                if (IsLogging)
                {
                    string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                    LogError("HTTP status = " + status + ", response = " + exceptionMessage, location);
                }
            }

            return result;
        }

        /// <summary> Returns a list of Windows file sharing services for accessing the device.  Use this
        /// instead of get <see cref="GetShare"/> to get the list of share names of the device.
        /// </summary>
        /// <returns>ShareNamesShare Array.</returns>
        public ShareNamesShare[] GetShareNames()
        {
            ShareNamesShare[] shares = null;

            string param = "share_names";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            ShareNames shareNames = _httpHelper.GetResponseObject(request, typeof(ShareNames)) as ShareNames;
            // shareNames must be non-null here. A missing response throws NullReferenceException.
            shares = shareNames.ToArray();

            return shares;
        }

        /// <summary> Get a list of shares.
        /// </summary>
        /// <returns>Share list.</returns>
        public Share[] GetShares()
        {
            Share[] shares = null;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("format", "json");
            string param = string.Format("shares?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            SharesRoot sharesRoot = _httpHelper.GetResponseJsonObject(request, typeof(SharesRoot)) as SharesRoot;
            if (sharesRoot != null && sharesRoot.Shares != null)
            {
                // null is returned, not an empty array, when the response has no shares object.
                shares = sharesRoot.Shares.shares;
            }

            return shares;
        }

        /// <summary> Get information about a share.
        /// </summary>
        /// <param name="shareName">Share name.</param>
        /// <returns>Share info.</returns>
        public Share GetShare(string shareName)
        {
            Share share = null;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("format", "json");
            string param = string.Format("shares/{0}?{1}", shareName, _httpHelper.GetParameters(parameters));
            // Auth is forced for the share lookup.
            param = GetAuthParams(param, true);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            try
            {
                // 2nd line of code gets exception if share doesn't exist.
                SharesRoot sharesRoot = _httpHelper.GetResponseJsonObject(request, typeof(SharesRoot), new HttpStatusCode[] { HttpStatusCode.NotFound }) as SharesRoot;
                if (sharesRoot != null && sharesRoot.Shares != null && sharesRoot.Shares.shares != null && sharesRoot.Shares.shares.Length > 0)
                {
                    share = sharesRoot.Shares.shares[0];
                }
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                LogString(ex.Message, location);
            }

            return share;
        }

        /// <summary> Create a share.
        /// </summary>
        /// <param name="shareName">Share name.</param>
        /// <param name="userName">User name to create share for.</param>
        /// <param name="isPublic">True if this is a public share.</param>
        /// <param name="description">Related description of how this will be used.</param>
        /// <param name="shareAccess">Share access - "RO" or "RW".</param>
        /// <param name="remoteAccess">True to allow remote access.  Default value is true.</param>
        public void CreateShare(string shareName, string userName, bool isPublic = false, string description = null, string shareAccess = null, bool remoteAccess = true)
        {
            Share share = GetShare(shareName);
            bool isAccessible = ShareIsAccessible(share, shareName, userName);
            if (isAccessible)
            {
                return;
            }

            // The share named exactly "Public" (case-sensitive) is always created public, whatever
            // isPublic says. strPublic is "true" or "false", and it decides whether per-user
            // access is set below.
            string strPublic = ("Public" == shareName) ? RESULT_STATUS_TRUE : isPublic.ToString().ToLower();
            // An existing share that failed the accessibility check is not recreated. Only its
            // user access is set below.
            if (share == null)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(description))
                {
                    parameters.Add("description", description);
                }
                parameters.Add("public_access", strPublic);
                if (remoteAccess)
                {
                    parameters.Add("remote_access", RESULT_STATUS_TRUE);
                }
                parameters.Add("media_serving", "none");
                string param = string.Format("shares/{0}?{1}", Uri.EscapeDataString(shareName), _httpHelper.GetParameters(parameters));
                param = GetAuthParams(param, true);

                HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

                // The POST's result is not checked. Later steps go ahead whether or not the share
                // was created.
                SharesStatus sharesStatus = _httpHelper.GetResponseObject(request, typeof(SharesStatus), new HttpStatusCode[] { HttpStatusCode.Forbidden }) as SharesStatus;
            }

            // Public shares need no per-user grant. For private ones, userName is looked up to get
            // the user ID that share_access expects.
            if (RESULT_STATUS_TRUE != strPublic)
            {
                User user = GetUserInfo(userName);
                SetShareAccess(shareName, user.UserId, shareAccess);
            }
        }

        /// <summary> Delete.
        /// </summary>
        /// <param name="name">Share name.</param>
        public void DeleteShare(string name)
        {
            string param = string.Format("shares/{0}", name);
            param = GetAuthParams(param, true);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "DELETE");

            SharesStatus sharesStatus = _httpHelper.GetResponseObject(request, typeof(SharesStatus), new HttpStatusCode[] { HttpStatusCode.NotFound }) as SharesStatus;
            if (sharesStatus != null && RESULT_STATUS_SUCCESS != sharesStatus.Status)
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Gets a list of users with access to a share.
        /// </summary>
        /// <param name="shareName">Share name.</param>
        /// <returns></returns>
        public ShareAccessList GetShareAccess(string shareName)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("format", "json");
            string param = string.Format("share_access/{0}?{1}", shareName, _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "GET");

            ShareAccessRoot shareAccessRoot = _httpHelper.GetResponseJsonObject(request, typeof(ShareAccessRoot), new HttpStatusCode[] { HttpStatusCode.NotFound }) as ShareAccessRoot;

            // A NotFound, or any null response, gives null rather than an empty list.
            if (shareAccessRoot == null)
                return null;

            return shareAccessRoot.ShareAccess;
        }

        /// <summary> Sets access for a share.
        /// </summary>
        /// <param name="shareName">Share name.</param>
        /// <param name="userID">User ID.</param>
        /// <param name="access">Access enum.</param>
        public void SetShareAccess(string shareName, string userID, string access)
        {
            // Null or empty access defaults to "RW". Other values are upper-cased, so "ro" is sent
            // as "RO".
            access = (string.IsNullOrEmpty(access)) ? "RW" : access.ToUpper();

            ShareAccessList shareAccessList = GetShareAccess(shareName);
            if (shareAccessList != null && shareAccessList.ShareAccesses != null)
            {
                foreach (ShareAccess shareAccess in shareAccessList.ShareAccesses)
                {
                    // A grant is matched when userID equals either the entry's user ID or its user
                    // name, so callers may pass either.
                    if (string.Equals(shareAccess.UserId, userID) || string.Equals(shareAccess.UserName, userID))
                    {
                        // Only an existing RW grant skips the POST. An existing RO grant for the
                        // user is posted over. An existing RW grant is left as it is even when RO
                        // is requested.
                        if (string.Equals(shareAccess.Access, "RW", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return;
                        }
                    }
                }
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("share_name", shareName);
            parameters.Add("user_id", userID);
            parameters.Add("access", access);
            string param = string.Format("share_access?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param, true);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            // A null response, as with Forbidden, passes. Only an explicit non-"success" status
            // throws.
            ShareAccessStatus shareAccessStatus = _httpHelper.GetResponseObject(request, typeof(ShareAccessStatus), new HttpStatusCode[] { HttpStatusCode.Forbidden }) as ShareAccessStatus;
            if (shareAccessStatus != null && RESULT_STATUS_SUCCESS != shareAccessStatus.Status)
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Gets the device id of the Orion device.
        /// </summary>
        /// <param name="url">The Orion url.</param>
        /// <returns>device id.</returns>
        public string GetDeviceID(Uri url)
        {
            string deviceID = string.Empty;

            Uri uriToUse = new Uri(url, API_VERSION);

            string param = "port_test";

            HttpWebRequest request = _httpHelper.GetRequest(uriToUse, param);

            PortTest portTest = _httpHelper.GetResponseObject(request, typeof(PortTest)) as PortTest;
            deviceID = portTest.DeviceId;

            return deviceID;
        }

        /// <summary> Reads a range of bytes of a file into the passed in buffer.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <param name="range">Offset of the first byte to read.</param>
        /// <param name="chunk">Buffer to read into.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <returns>Number of bytes read.</returns>
        public long GetRange(string path, long range, byte[] chunk, long count)
        {
            long bytesRead = 0;

            path = SetPath(path);
            string param = string.Format("file_contents/{0}", Uri.EscapeDataString(path));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);
            request.KeepAlive = true;
            // AddRange's end is inclusive. range 100 with count 50 sends "Range: bytes=100-149".
            request.AddRange("bytes", range, range + count - 1);

            // The response is disposed by the using block. Read errors after the headers propagate
            // to the caller.
            using (HttpWebResponse response = _httpHelper.GetResponse(request, new HttpStatusCode[] { HttpStatusCode.RequestedRangeNotSatisfiable, HttpStatusCode.InternalServerError }, null, true))
            {
                if (response != null)
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // A ContentLength of -1 (unknown) or 0 skips reading, so the method
                        // returns 0 even if a body was sent.
                        if (response.ContentLength > 0)
                        {
                            int read = 0;
                            int offset = 0;
                            // chunk must hold ContentLength bytes from index 0, otherwise
                            // Stream.Read throws. The server's length, not count, bounds the loop.
                            int remaining = (int)response.ContentLength;
                            do
                            {
                                read = responseStream.Read(chunk, offset, remaining);
                                remaining -= read;
                                bytesRead += read;
                                offset += read;
                            } while (remaining > 0 && read > 0);
                        }
                    }
                }
            }

            return bytesRead;
        }

        /// <summary> Writes a range of bytes to a file.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <param name="range">Offset in file.</param>
        /// <param name="chunk">Bytes to write.</param>
        /// <param name="count">Number of bytes to write.</param>
        /// <param name="modifiedTime">Standard Unix format modified time.  0 to leave it unset.</param>
        public void PutRange(string path, long range, byte[] chunk, int count, uint modifiedTime = 0)
        {
            path = SetPath(path);
            // http_range ends at range + count here, while GetRange asks for range + count - 1.
            // For example, range 0 and count 1024 send "0-1024" here, but GetRange requests bytes
            // 0-1023.
            string param = string.Format("file_contents/{0}?format=xml&http_range={1}-{2}&overwrite=true&rest_method=PUT", Uri.EscapeDataString(path), range, range + count);
            if (modifiedTime != 0)
            {
                param += string.Format("&mtime={0}", modifiedTime);
            }
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");
            // With write buffering off, ContentLength must be set before GetRequestStream. It must
            // equal the bytes actually written, or the request fails.
            request.AllowWriteStreamBuffering = false;

            string[] pathParts = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            NameValueCollection headers = new NameValueCollection();
            // The part's filename is the last path segment. A path with no segments sends an empty
            // filename.
            headers.Add("Content-Disposition", string.Format("form-data; name=\"file\"; filename=\"{0}\"", pathParts.Length > 0 ? pathParts[pathParts.Length - 1] : string.Empty));
            headers.Add("Content-Type", "application/octet-stream");
            // Ticks in hex give a boundary that is very unlikely to appear in the payload. It is
            // the same value written into the Content-Type header and the part delimiters.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            byte[] header = CreateHeader(boundary, headers);
            byte[] trailer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            byte[] newLine = Encoding.UTF8.GetBytes("\r\n");
            // The declared length is the multipart header, then count payload bytes, then CRLF (2
            // bytes), then the closing boundary line. For a 40-byte header, 1024 payload bytes and
            // a boundary of 10 dashes plus 15 hex digits, the length is 40 + 1024 + 2 + 31 = 1097.
            request.ContentLength = header.Length + count + newLine.Length + trailer.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                // The write order must match the length computed above: header, payload, CRLF,
                // then the final "--boundary--" line.
                requestStream.Write(header, 0, header.Length);
                requestStream.Write(chunk, 0, count);
                requestStream.Write(newLine, 0, newLine.Length);
                requestStream.Write(trailer, 0, trailer.Length);
            }

            FileContents fileContents = _httpHelper.GetResponseObject(request, typeof(FileContents)) as FileContents;
            // A null response is accepted. Only a response whose status is not "success" throws.
            if (fileContents != null && !IsSuccess(fileContents.Status))
            {
                throw new Exception("Failed");
            }
        }

        /// <summary> Gets the RAID configuration.
        /// </summary>
        /// <returns>RAID configuration.</returns>
        public RaidConfiguration GetRaidConfiguration()
        {
            RaidConfiguration raidConfiguration = null;

            string param = "raid_configuration";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            raidConfiguration = _httpHelper.GetResponseObject(request, typeof(RaidConfiguration)) as RaidConfiguration;

            return raidConfiguration;
        }

        /// <summary> Sets the RAID configuration.
        /// </summary>
        /// <param name="raidMode">RAID mode 0-5.  Any other value leaves the mode out.</param>
        /// <returns>True if succeeded.</returns>
        public bool SetRaidConfiguration(int raidMode = -1)
        {
            bool result = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Only 0 to 5 are sent. The default -1, or any other value, posts with no raid_mode at
            // all.
            if (raidMode > -1 && raidMode < 6)
            {
                parameters.Add("raid_mode", raidMode.ToString());
            }
            string param = string.Format("raid_configuration?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "POST");

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                XmlNode statusNode = doc.SelectSingleNode("/raid_configuration/status");
                // A response without a status node returns false, the same as a failure.
                if (statusNode != null)
                {
                    result = IsSuccess(statusNode.InnerText);
                }
            }

            return result;
        }

        /// <summary> Gets the status of the RAID drives.
        /// </summary>
        /// <returns>RAID drives status.</returns>
        public RaidDrivesStatus GetRaidDrivesStatus()
        {
            RaidDrivesStatus raidDrivesStatus = null;

            string param = "raid_drives_status";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                raidDrivesStatus = new RaidDrivesStatus();
                raidDrivesStatus.Status = GetFieldData(doc, "/raid_drives_status/status");
                raidDrivesStatus.StatusDescription = GetFieldData(doc, "/raid_drives_status/status_desc");

                raidDrivesStatus.BusyDriveLocation = new BusyDriveLocation();
                // The absolute XPath expects raid_drives_status as the document root. Missing
                // locations leave BusyDriveLocation empty but never null.
                XmlNodeList locationNodes = doc.SelectNodes("/raid_drives_status/busy_drive_location/location");
                if (locationNodes != null && locationNodes.Count > 0)
                {
                    foreach (XmlNode locationNode in locationNodes)
                    {
                        string location = GetXMLNodeValue(locationNode);
                        raidDrivesStatus.BusyDriveLocation.Add(location);
                    }
                }

                raidDrivesStatus.Drives = new Drives();
                XmlNode drivesNode = doc.SelectSingleNode("/raid_drives_status/drives");
                // Children are sorted by element name. partition_uuid is stored, last one winning,
                // each drive element becomes a Drive, and all other elements are ignored.
                foreach (XmlNode childNode in drivesNode.ChildNodes)
                {
                    if (childNode.Name == "partition_uuid")
                    {
                        raidDrivesStatus.PartitionUuid = GetXMLNodeValue(childNode);
                    }
                    else if (childNode.Name == "drive")
                    {
                        Drive drive = new Drive();
                        // Missing child fields come back as "" from GetChildFieldData, never null.
                        drive.Location = GetChildFieldData(childNode, "location");
                        drive.Model = GetChildFieldData(childNode, "model");
                        drive.SerialNumber = GetChildFieldData(childNode, "serial_number");
                        drive.DriveSize = GetChildFieldData(childNode, "drive_size");
                        drive.ValidDriveList = GetChildFieldData(childNode, "valid_drive_list");
                        drive.SmartStatus = GetChildFieldData(childNode, "smart_status");
                        drive.RaidMode = GetChildFieldData(childNode, "raid_mode");
                        drive.Removable = GetChildFieldData(childNode, "removable");
                        raidDrivesStatus.Drives.Add(drive);
                    }
                }
            }

            return raidDrivesStatus;
        }

        /// <summary> Gets the user RAID status.
        /// </summary>
        /// <returns>User RAID status.</returns>
        public UserRaidStatus GetUserRaidStatus()
        {
            UserRaidStatus userRaidStatus = null;

            string param = "user_raid_status";
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            userRaidStatus = _httpHelper.GetResponseObject(request, typeof(UserRaidStatus)) as UserRaidStatus;

            return userRaidStatus;
        }

        /// <summary> Gets information about a single user.
        /// </summary>
        /// <param name="userID">User ID or user name.</param>
        /// <returns>User, or null if not found.</returns>
        public User GetUserInfo(string userID)
        {
            User user = null;

            string param = string.Format("users/{0}", userID);
            Users users = GetUsers(param);
            // The user ID is put into the path as given. Only the first user returned is used, and
            // null means no user.
            if (users != null && 0 < users.Count)
            {
                user = users[0];
            }

            return user;
        }

        /// <summary> Gets a list of users.
        ///     With Jasper, this function always has the same result as GetUsers() regardless of the input argument.
        /// </summary>
        /// <returns>UserInformation.</returns>
        public Users GetUsers()
        {
            // If "user_id", "require_owner", and "require_admin" aren't set, the defaults are set to give
            //  everything and basically a noop.
            string param = "users";
            return GetUsers(param);
        }

        /// <summary> Gets a list of devices registered to the user.
        /// </summary>
        /// <param name="deviceUser">User ID.</param>
        /// <returns></returns>
        public DeviceUsers GetDeviceUsers(string deviceUser = "")
        {
            // The result is never null. A missing response or no matching nodes gives an empty
            // list.
            DeviceUsers deviceUsers = new DeviceUsers();

            string param = "device_user";
            // This doesn't work with Jasper.  It always gets you everything.
            if (!string.IsNullOrEmpty(deviceUser))
            {
                // The username filter is added only when non-empty.
                param = param + "?username=" + deviceUser;
            }
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                XmlNodeList deviceUserNodes = doc.SelectNodes("/device_users/device_user");
                if (deviceUserNodes != null && deviceUserNodes.Count > 0)
                {
                    foreach (XmlNode userNode in deviceUserNodes)
                    {
                        DeviceUserInfo userInfo = new DeviceUserInfo();
                        // The per-node fields use the XmlNode overload of GetFieldData, with
                        // relative XPath under each device_user element.
                        userInfo.DeviceUserId = GetFieldData(userNode, "device_user_id");
                        userInfo.DeviceUserAuthCode = GetFieldData(userNode, "device_user_auth_code");
                        userInfo.UserName = GetFieldData(userNode, "username");
                        userInfo.DeviceRegDate = GetFieldData(userNode, "device_reg_date");
                        userInfo.Type = GetFieldData(userNode, "type");
                        userInfo.Name = GetFieldData(userNode, "name");
                        userInfo.Active = GetFieldData(userNode, "active");
                        userInfo.Email = GetFieldData(userNode, "email");
                        userInfo.DAC = GetFieldData(userNode, "dac");
                        userInfo.DACExpiration = GetFieldData(userNode, "dac_expiration");
                        userInfo.TypeName = GetFieldData(userNode, "type_name");
                        userInfo.Application = GetFieldData(userNode, "application");
                        userInfo.EnableWanAccess = GetFieldData(userNode, "enable_wan_access");
                        userInfo.UserId = GetFieldData(userNode, "user_id");
                        // Missing fields are "" in each DeviceUserInfo, never null.
                        deviceUsers.Add(userInfo);
                    }
                }
            }

            return deviceUsers;
        }

        /// <summary> Gets user info as authenticated user.
        /// </summary>
        /// <returns>Device user info.</returns>
        public DeviceUserInfo GetDeviceUserInfo()
        {
            DeviceUserInfo deviceUserInfo = null;

            string param = string.Format("device_user/{0}", DeviceUserID);
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            deviceUserInfo = _httpHelper.GetResponseObject(request, typeof(DeviceUserInfo)) as DeviceUserInfo;

            return deviceUserInfo;
        }

        /// <summary> Returns true only if the string is equal to "true".
        /// </summary>
        /// <param name="value">Value to check against "true", case insensitively.</param>
        /// <returns>True if passed in string evaluates to "true".</returns>
        public bool IsTrue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // The value is trimmed and lower-cased with the current culture, so " TRUE " matches.
            // null and "" are always false.
            string arg = value.Trim().ToLower();
            return (string.Compare(arg, RESULT_STATUS_TRUE) == 0);
        }

        /// <summary> Returns true only if the string is equal to "success".
        /// </summary>
        /// <param name="value">Value to check against for "success", case insensitively.</param>
        /// <returns>True if passed in string evaluates to "success".</returns>
        public bool IsSuccess(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // As IsTrue: " Success " matches and empty input is false.
            string arg = value.Trim().ToLower();
            return (string.Compare(arg, RESULT_STATUS_SUCCESS) == 0);
        }

        /// <summary> Returns true only if the string is equal to "yes".
        /// </summary>
        /// <param name="value">Value to check against "yes", case insensitively.</param>
        /// <returns>True if passed in string evaluates to "yes".</returns>
        public bool IsYes(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // As IsTrue: "YES" matches and empty input is false.
            string arg = value.Trim().ToLower();
            return (string.Compare(arg, RESULT_STATUS_YES) == 0);
        }

        //--------------------------------------------------
        // Static methods
        //

        private static string DeviceModel { get; set; }

        //--------------------------------------------------
        // Static properties
        //

        /// <summary> Logger
        /// </summary>
        public static Logger Logger
        {
            get
            {
                // Built on first use from the AppName setting. A missing setting leaves just the
                // separator followed by OrionAPI as the application name.
                if (_logger == null)
                {
                    NameValueCollection config = new NameValueCollection();

                    string appName = ConfigurationManager.AppSettings["AppName"];
                    config.Add("AppName", appName + Path.DirectorySeparatorChar + "OrionAPI");
                    config.Add("LogType", "xml");
                    config.Add("LogFileName", "OrionAPI.xml");
                    config.Add("LogFileMaxSize", "16");
                    _logger = new Logger(config);
                }

                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        /// <summary> Is logging enabled.
        /// </summary>
        public static bool IsLogging { get; set; }

        //--------------------------------------------------
        // Construction, destruction (Static)
        //

        /// <summary> Initializes the <see cref="Orion"/> class.
        /// </summary>
        static Orion()
        {
            // Convert.ToBoolean(null) is false, so logging is off unless LogOrion is set. "true"
            // and "false" parse in any case. Any other text throws, which fails the whole type
            // initialisation.
            IsLogging = Convert.ToBoolean(ConfigurationManager.AppSettings["LogOrion"]);
        }

        //--------------------------------------------------
        // Static general methods
        //

        /// <summary> Computes hash of passed in string
        /// </summary>
        /// <param name="value"> string which needs to be hashed.
        /// </param>
        /// <returns>returns hashed string value.
        /// </returns>
        public static string ComputeHash(string value)
        {
            // SHA-256 gives 32 bytes, and BitConverter prints them as "AB-CD-…". Removing the
            // dashes and lowering gives 64 lowercase hex characters.
            var converted = UTF8Encoding.UTF8.GetBytes(value);
            HashAlgorithm hasher = new SHA256Managed();

            byte[] hash = hasher.ComputeHash(converted);
            string hashStr = BitConverter.ToString(hash).Replace("-", string.Empty);
            return hashStr.ToLower();
        }

        /// <summary> Log the stream.
        /// </summary>
        /// <param name="inStream">Stream to log.</param>
        /// <param name="location">Function name.</param>
        public static void LogStream(Stream inStream, string location = "Orion")
        {
            if (!IsLogging)
                return;

            if (!Logger.IsLogging)
                return;

            // The stream is copied from its current position and then rewound to 0 in finally, so
            // inStream must support Seek. Otherwise the finally block throws
            // NotSupportedException.
            if (inStream == null)
                return;

            MemoryStream memoryStream = new MemoryStream();
            try
            {
                // Lock so as to make thread safe
                Monitor.Enter(memoryStream);
                inStream.CopyTo(memoryStream);
                string str = Encoding.UTF8.GetString(memoryStream.ToArray());
                LogString(str, location);
            }
            catch (Exception)
            {
                memoryStream.Dispose();
            }
            finally
            {
                // Ensure that the lock is released.
                Monitor.Exit(memoryStream);
                inStream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary> Log a string.
        /// </summary>
        /// <param name="msg">Message to log.</param>
        /// <param name="location">Function name.</param>
        public static void LogString(string msg, string location = "Orion")
        {
            if (IsLogging)
            {
                Logger.Log(location, msg);
            }
        }

        /// <summary> Logs error messages.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="location">Function name.</param>
        protected static void LogError(string message, string location = "Orion")
        {
            if (IsLogging)
            {
                Logger.LogError(location, message);
            }
        }

        /// <summary> Determines if the Orion is a MyBookLive or MyBookLiveDuo.
        /// </summary>
        /// <param name="orion">Instance of Orion.</param>
        /// <returns>True if a MyBookLive or MyBookLiveDuo.</returns>
        protected static bool IsMyBookLiveOrDuo(Orion orion)
        {
            SystemInformation systemInformation = orion.GetSystemInformation();
            // The model is kept in a static property, so it is shared by all instances and holds
            // the most recent probe. The names are compared exactly, with case.
            DeviceModel = systemInformation.ModelName;
            return (DeviceModel == "MyBookLive" || DeviceModel == "MyBookLiveDuo");
        }

        //--------------------------------------------------
        // Properties (protected)
        //

        /// <summary> HttpHelper instance.
        /// </summary>
        protected HttpHelper _httpHelper { get; set; }

        /// <summary> Has EULA been accepted.
        /// </summary>
        protected bool _isEULAAAccepted { get; set; }

        //--------------------------------------------------
        // Construction, destruction (protected)
        //

        /// <summary> Initializes the instance.
        /// </summary>
        /// <param name="url">Url for API.</param>
        /// <param name="deviceUserID">Device user ID.</param>
        /// <param name="deviceUserAuthCode">Device user auth code.</param>
        protected void Init(Uri url, string deviceUserID = null, string deviceUserAuthCode = null)
        {
            URLToUse = new Uri(url, API_VERSION);
            // The order matters: the auth code setter sees the ID already set, so the pair is
            // complete when _authParams is built.
            DeviceUserID = deviceUserID;
            DeviceUserAuthCode = deviceUserAuthCode;
            if (!string.IsNullOrEmpty(DeviceUserID) && !string.IsNullOrEmpty(DeviceUserAuthCode))
            {
                _authParams = string.Format("device_user_id={0}&device_user_auth_code={1}", DeviceUserID, DeviceUserAuthCode);
            }

            // Every instance starts logged out, with the EULA not yet seen as accepted and
            // query-string auth in use. Logout is attempted on dispose by default.
            LastPollTime = 0;
            _isEULAAAccepted = false;
            LoginSuccess = false;
            LogoutOnDispose = true;
            UseCookies = false;

            // Prepare configuration for HTTPHelper instantiation
            KeyValueConfigurationCollection Config = new KeyValueConfigurationCollection();

            // Initiate HTTPHelper
            _httpHelper = new HttpHelper(Config);

            // We'll log communcations to the API from here
            _httpHelper.LogStream += LogStream;
            _httpHelper.LogString += LogString;
        }

        /// <summary> Determines whether the share is accessible.
        /// </summary>
        /// <param name="share">Share to check.</param>
        /// <param name="shareName">Share name to check.</param>
        /// <param name="userName">UserName to check.</param>
        /// <returns>True if share is accessible by public of user.</returns>
        protected bool ShareIsAccessible(Share share, string shareName, string userName)
        {
            bool isAccessible = false;

            if (share != null)
            {
                // Remote access must be on before anything else counts. For example, a public
                // share with RemoteAccess false is reported as not accessible, and CreateShare
                // then goes on to set access.
                if (share.RemoteAccess)
                {
                    if (share.PublicAccess)
                    {
                        isAccessible = true;
                    }
                    else
                    {
                        ShareAccess shareAccess = share.ShareAccess;
                        // Only a single ShareAccess entry is looked at. It must match userName and
                        // be exactly "RW", case-sensitive. An "RO" grant makes the share count as
                        // not accessible.
                        if (shareAccess != null && shareAccess.UserName == userName && shareAccess.Access == "RW")
                        {
                            isAccessible = true;
                        }
                    }
                }
            }

            return isAccessible;
        }

        //--------------------------------------------------
        // Internal helper methods - XML
        //

        /// <summary> Gets XML node's value.
        /// </summary>
        /// <param name="node">XML node to get value of.</param>
        /// <returns>String value.</returns>
        protected string GetXMLNodeValue(XmlNode node)
        {
            string result = string.Empty;
            // A missing node and an empty node both give "", so callers cannot tell them apart.
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                result = node.InnerText;
            }

            return result;
        }

        /// <summary> Gets XML node's value using XPATH to get to the node from XmlDoc.
        /// </summary>
        /// <param name="doc">XML document.</param>
        /// <param name="path">XPATH to node.</param>
        /// <returns>String value.</returns>
        protected string GetFieldData(XmlDocument doc, string path)
        {
            string result = string.Empty;
            if (doc != null)
            {
                // A document argument binds to this overload, since XmlDocument is more specific
                // than XmlNode. Plain nodes go to the XmlNode overload further down.
                result = GetXMLNodeValue(doc.SelectSingleNode(path));
            }

            return result;
        }

        /// <summary> Gets XML node's child's value.
        /// </summary>
        /// <param name="parentNode">Parent XML node.</param>
        /// <param name="childNode">Childe node.</param>
        /// <returns>String value.</returns>
        protected string GetChildFieldData(XmlNode parentNode, string childNode)
        {
            string result = string.Empty;
            if (parentNode != null)
            {
                result = GetXMLNodeValue(parentNode.SelectSingleNode(childNode));
            }

            return result;
        }

        //--------------------------------------------------
        // Internal helper methods
        //

        /// <summary> Returns an empty string if value is null.
        /// </summary>
        /// <param name="value">Value to get string of.</param>
        /// <returns>String value of object.</returns>
        protected static string GetString(string value)
        {
            // null, "" and whitespace-only input all end up as "". Other values are trimmed.
            if (!string.IsNullOrEmpty(value))
            {
                return value.Trim();
            }
            return string.Empty;
        }

        /// <summary> Encodes a plain text string to a Base64 encoded one.
        /// </summary>
        /// <param name="plainText">Text to encode.</param>
        /// <returns>Base64 encoded string.</returns>
        protected string EncodeToBase64(string plainText)
        {
            // Encoding.ASCII turns every non-ASCII character into '?', so such passwords are sent
            // changed.
            var plainTextBytes = Encoding.ASCII.GetBytes(plainText);
            string base64String = Convert.ToBase64String(plainTextBytes);
            return base64String;
        }

        /// <summary> Smartly set path so that /My Cloud/ => My Cloud by dropping leading and trailing slash vs. turning into empty string.
        /// </summary>
        /// <param name="path">Path to adjust.</param>
        /// <returns>Adjusted path.</returns>
        protected string SetPath(string path)
        {
            string adjustPath = path;
            // At most one leading and one trailing slash are removed. "/My Cloud/" becomes "My
            // Cloud", "/" becomes "", and "//a//" becomes "/a/". A null path throws
            // NullReferenceException.
            if (adjustPath.StartsWith("/"))
            {
                adjustPath = adjustPath.Substring(1, adjustPath.Length - 1);
            }
            if (adjustPath.EndsWith("/"))
            {
                adjustPath = adjustPath.Substring(0, adjustPath.Length - 1);
            }
            return adjustPath;
        }

        /// <summary> Adds the auth params as necessary to rest calls.
        /// </summary>
        /// <param name="param">rest call params.</param>
        /// <param name="forceAuth">Indicates that the logged in state should not be checked and should forcibly attach. Some calls which may succeed in a logged in state, but will fail using cookie must force auth.</param>
        /// <returns>The rest call param with auth params.</returns>
        protected string GetAuthParams(string param, bool forceAuth = false)
        {
            // Auth params are appended only when _authParams is set and not already in the string.
            // If UseCookies is off, or forceAuth is set, or the helper holds no cookies, the query
            // string carries device_user_id and device_user_auth_code. For example, with
            // UseCookies false, "file/a?mtime=5" becomes
            // "file/a?mtime=5&device_user_id=…&device_user_auth_code=…". A bare "logout" becomes
            // "logout?device_user_id=…". When _authParams is empty, the string comes back
            // unchanged and no login check runs.
            string ret = param;
            if (!string.IsNullOrEmpty(_authParams))
            {
                if (!ret.Contains(_authParams))
                {
                    // commands in rest/signedin folder require auth params always and login state i.e. Cookies are not used for those.
                    // All other commands, can be done without auth params when user is logged in and only cookies are needed.
                    if (!forceAuth && UseCookies)
                    {
                        CheckLogin();
                    }
                    // The Cookies == null test means that with UseCookies on, a failed or missing
                    // login still falls back to query-string credentials rather than sending the
                    // request unauthenticated.
                    if (forceAuth || !UseCookies || this._httpHelper.Cookies == null)
                    {
                        // "?" starts the query and "&" extends an existing one. This keeps the
                        // result a single well-formed query whether or not the caller already
                        // added parameters.
                        ret += (ret.Contains("?") ? "&" : "?") + _authParams;
                    }
                }
            }
            return ret;
        }

        /// <summary> Checks login.
        /// </summary>
        protected void CheckLogin()
        {
            // Login failure does not throw, so each later cookie-path call retries the login until
            // it succeeds.
            if (LoginSuccess)
            {
                return;
            }
            Login();
        }

        /// <summary> Gets users.
        /// </summary>
        /// <param name="param">Params for rest calls.</param>
        /// <returns>List of user names.</returns>
        protected Users GetUsers(string param)
        {
            // The list is always non-null and empty when there is no response or no user nodes.
            Users userNames = new Users();

            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param);

            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);
            if (doc != null)
            {
                // I think this will just be empty instead of "error_message".
                XmlNodeList nodes = doc.SelectNodes("/users/user");
                if (nodes != null)
                {
                    User userName;
                    foreach (XmlNode node in nodes)
                    {
                        userName = new User();
                        userName.UserId = GetFieldData(node, "user_id");
                        userName.UserName = GetFieldData(node, "username");
                        userName.FullName = GetFieldData(node, "fullname");
                        // Flags are true only for "true" (trimmed, any case). Anything else,
                        // including a missing node, is false.
                        userName.IsAdmin = IsTrue(GetFieldData(node, "is_admin"));
                        userName.IsPassword = IsTrue(GetFieldData(node, "is_password"));
                        userNames.Add(userName);
                    }
                }
            }
            return userNames;
        }

        /// <summary> Gets rename hostname request without executing request.
        /// </summary>
        /// <param name="userName">Web login user name.</param>
        /// <param name="password">Web login password.</param>
        /// <param name="newName">New device name.</param>
        /// <param name="newDescription">New device description.</param>
        /// <returns>HttpWebRequest for renaming the hostname of the device.</returns>
        protected HttpWebRequest GetRenameHostnameRequest(string userName, string password, string newName, string newDescription)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("owner", userName);
            string plainText = GetString(password);
            parameters.Add("pw", EncodeToBase64(plainText));
            parameters.Add("machine_name", newName);
            parameters.Add("machine_desc", newDescription);
            string param = string.Format("device_description?{0}", _httpHelper.GetParameters(parameters));
            param = GetAuthParams(param);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, param, "PUT");

            return request;
        }

        /// <summary> Gets field data.
        /// </summary>
        /// <param name="parentnode">Parent node.</param>
        /// <param name="path">Path to node.</param>
        /// <returns>String value of node.</returns>
        protected string GetFieldData(XmlNode parentnode, string path)
        {
            // Unlike the document overload, a null parentnode throws here. A missing child node
            // gives "".
            XmlNode node = parentnode.SelectSingleNode(path);
            if (node != null)
            {
                return node.InnerText;
            }
            return string.Empty;
        }

        /// <summary> Create a new byte array for passing to the Internet.
        /// </summary>
        /// <param name="boundary">Boundary.</param>
        /// <param name="headers">Headers.</param>
        /// <returns>Byte array.</returns>
        protected byte[] CreateHeader(string boundary, NameValueCollection headers)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("--");
            builder.Append(boundary);
            builder.Append("\r\n");
            // Lines end in CRLF, as multipart requires, whatever Environment.NewLine is (LF under
            // mono on Linux). For example, the result reads "--b\r\nContent-Disposition:
            // …\r\nContent-Type: application/octet-stream\r\n\r\n". The blank line separates the
            // part headers from the body.
            for (int i = 0; i < headers.AllKeys.Length; i++)
            {
                string key = headers.AllKeys[i];
                builder.Append(key);
                builder.Append(": ");
                builder.Append(headers[key]).Append("\r\n");
            }
            builder.Append("\r\n");

            return Encoding.UTF8.GetBytes(builder.ToString());
        }

        /// <summary> Ensures that the directory to the specified file exists.
        ///  If the directory does not exist, it will be created.
        /// </summary>
        /// <param name="path">Path containing a file and directory.</param>
        protected void EnsureDirectoryExists(string path)
        {
            try
            {
                // Only the directory before the last '/' is passed on: "a/b/c.txt" gives
                // CreateDirectory("a/b"). A path with no '/' does nothing. Errors are logged and
                // swallowed.
                int index = path.LastIndexOf("/");
                if (index > -1)
                {
                    string subPath = path.Substring(0, index);
                    CreateDirectory(subPath);
                }
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}.{1}", GetType().Name, MethodBase.GetCurrentMethod());
                LogString(ex.Message, location);
            }
        }

        /// <summary> Gets response for method CreateWD2goDeviceUser.
        /// </summary>
        /// <param name="request">HttpWebRequest for creating a new cloud device user.</param>
        /// <returns>CreateRemoteUserAccountResult value.</returns>
        protected virtual CreateRemoteUserAccountResult GetResponseForCreateWD2goDeviceUser(HttpWebRequest request)
        {
            XmlDocument doc = _httpHelper.GetResponseXmlDocument(request);

            // The base class returns NewAccountCreated whenever the request does not throw.
            // Subclasses override this to tell the other outcomes apart.
            return CreateRemoteUserAccountResult.NewAccountCreated;
        }
        
        //--------------------------------------------------
        // Error codes
        //

        /// <summary> Creates HResult
        /// </summary>
        /// <param name="severity">Status code.</param>
        /// <param name="facility">Int value of 7 (WIN32 error code).</param>
        /// <param name="code">Int error code.</param>
        /// <returns>Integer HResult.</returns>
        protected static int MakeHResult(uint severity, uint facility, int code)
        {
            // The severity bit goes to bit 31, the facility to bits 16–26 and code into the low
            // bits. Severity 1, facility 7 and code 2 give 0x80070002, which as int is
            // -2147024894. code is an int, so the expression widens to long before the cast. A
            // negative code would sign-extend over the upper bits, so code must lie in 0..0xFFFF
            // to keep the layout.
            return (int)((severity << 31) | (facility << 16) | code);
        }

        //--------------------------------------------------
        // Destructors
        //

        /// <summary> Destructor.
        /// </summary>
        ~Orion()
        {
            this.Dispose(false);
        }

        //--------------------------------------------------
        // IDisposable implementation
        //

        /// <summary> Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary> Dispose all the unmanaged resources of this class.
        /// </summary>
        /// <param name="isDisposing">Determine if the resources need to be disposed.
        /// True if the unmanaged resources were disposed; false if they are not.
        /// </param>
        protected void Dispose(bool isDisposing)
        {
            // The second and later calls do nothing. The same logout is attempted from Dispose()
            // and from the finalizer, since isDisposing is not checked.
            if (!this.isDisposed)
            {
                if (LoginSuccess)
                {
                    try
                    {
                        if (LogoutOnDispose)
                        {
                            // Any exception from Logout is caught below, so disposal never throws
                            // because of the network.
                            Logout();
                            LoginSuccess = false;
                        }
                    }
                    // Ignore all logout errors
                    catch (Exception) { }
                }
                this.isDisposed = true;
            }
        }
        private bool isDisposed;

        //--------------------------------------------------
        // Enums
        //

        /// <summary> CreateOrRenameUserResult is an enum that is returned by both CreateUser and UpdateUser.
        /// </summary>
        public enum CreateOrRenameUserResult
        {
            /// <summary> Successful.
            /// </summary>
            Successful,
            /// <summary> FailedBecauseUsernameAlreadyExists.
            /// </summary>
            FailedBecauseUsernameAlreadyExists,
            /// <summary> FailedBecauseUnknownError.
            /// </summary>
            FailedBecauseUnknownError,
        }

        /// <summary> CreateRemoteUserAccountResult used in method <see cref="CreateWD2goDeviceUser"/>.
        /// </summary>
        public enum CreateRemoteUserAccountResult
        {
            /// <summary> NewAccountCreated.
            /// </summary>
            NewAccountCreated,

            /// <summary> AccountAlreadyExists.
            /// </summary>
            AccountAlreadyExists,

            /// <summary> AccountCreationFailed.
            /// </summary>
            AccountCreationFailed,
        }
    }
}
