/*
 * Talks over HTTP to devices of the two UPnP types named on the class. Each request is built
 * through the base class's helper, and form-encoded bodies are written by AddRequestContent.
 * Renaming the host, setting automatic firmware installs and accepting the EULA are done here.
 * EULA acceptance is cached in an inherited flag, so later checks skip the network.
 * Account-creation replies are mapped from HTTP status codes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Xml.XPath;
using MiveTro.Concrete;
using MiveTro.Serializable;

namespace MiveTro
{
    /// <summary>
    /// These attributes tag the class with the two UPnP device type URNs it is declared for.
    /// </summary>
    [Orion("urn:schemas-upnp-org:device:WdNAS:1")]
    [Orion("urn:schemas-upnp-org:device:WdNAS-AP2NC:1")]
    public class OrionMBL : Orion
    {
        public OrionMBL(Uri uri, string deviceUserID = null, string deviceUserAuthCode = null)
            : base(uri, deviceUserID, deviceUserAuthCode)
        {
        }

        public OrionMBL(string ipAddress)
            : base(ipAddress)
        {

        }

        #region Operations
        public override void RenameHostname(string userName, string password, string newName, string newDescription)
        {
            HttpWebRequest request = GetRenameHostnameRequest(userName, password, newName, newDescription);

            // The name and description are escaped as form values, so an '&', '=' or '%' stays in
            // its field.
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("machine_name", newName);
            pairs.Add("machine_desc", newDescription);
            string postData = _httpHelper.GetParameters(pairs);
            AddRequestContent(request, postData);

            // The returned object is not used; the call is made to send the request and read the
            // reply.
            _httpHelper.GetResponseObject(request);
        }

        public override void SetAutoUpdateFirmware(bool enabled, string adminUserName, string adminPassword, string day, string hour)
        {
            // A null or empty password is sent as an empty pw value instead of being
            // Base64-encoded.
            string encodedPwd = string.IsNullOrEmpty(adminPassword) ? string.Empty : EncodeToBase64(adminPassword);

            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("owner", adminUserName);
            pairs.Add("pw", encodedPwd);
            
            // The owner and encoded password travel in the query string of a PUT, while the
            // settings go in the body.
            string path = string.Format("firmware_update_configuration?{0}", _httpHelper.GetParameters(pairs));
            path = GetAuthParams(path);
            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, path, "PUT");

            // Clearing the dictionary keeps the credential pairs out of the body.
            pairs.Clear();
            pairs.Add("auto_install", enabled ? "enable" : "disable");
            pairs.Add("auto_install_day", day);
            pairs.Add("auto_install_hour", hour);
            string requestData = _httpHelper.GetParameters(pairs);
            
            AddRequestContent(request, requestData);
            
            // The response is disposed at once, and success is judged only by the status code: any
            // code other than 200 throws.
            using (_httpHelper.GetResponse(request, true))
            {
            }
            if(_httpHelper.LastHttpStatusCode != HttpStatusCode.OK)
                throw new Exception(string.Format("Set auto firmware update to {0} - failed", enabled.ToString()));
        }

        public override void AcceptEULA()
        {
            // Skips the POST when acceptance is already known, either locally or from the device.
            if (IsEULAAccepted()) return;

            string api = @"eula_acceptance";
            api = GetAuthParams(api);
            
            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, api, "POST");
            string requestData = string.Format("accepted=yes");
            AddRequestContent(request, requestData);

            _httpHelper.GetResponseObject(request);
            // The flag is set only after the response call returns.
            _isEULAAAccepted = true;
        }

        protected bool IsEULAAccepted()
        {
            // Only a true result is cached; while the answer is no, each call asks the device
            // again.
            if (_isEULAAAccepted) return true;

            string api = @"eula_acceptance";
            api = GetAuthParams(api);

            HttpWebRequest request = _httpHelper.GetRequest(URLToUse, api, null);
            // 404 is passed as a tolerated status; if no EulaAcceptance object comes back, or its
            // value is not a yes, the method returns false.
            EulaAcceptance acceptance = _httpHelper.GetResponseObject(request, typeof (EulaAcceptance), new HttpStatusCode[] { HttpStatusCode.NotFound }) as EulaAcceptance;
            if (acceptance != null && IsYes(acceptance.Accepted))
            {
                _isEULAAAccepted = true;
            }

            return _isEULAAAccepted;
        }

        #endregion

        #region GetResponseXmlDocuments
        protected override CreateRemoteUserAccountResult GetResponseForCreateWD2goDeviceUser(HttpWebRequest request)
        {
            HttpStatusCode[] errors = { HttpStatusCode.Forbidden };
            _httpHelper.GetResponseXmlDocument(request, errors);

            // 403 is tolerated and means the account exists; of the rest, only 201 counts as
            // created, so a 200 reply maps to AccountCreationFailed.
            if (_httpHelper.LastHttpStatusCode == HttpStatusCode.Forbidden)
            {
                return CreateRemoteUserAccountResult.AccountAlreadyExists;

            }

            return _httpHelper.LastHttpStatusCode == HttpStatusCode.Created ? CreateRemoteUserAccountResult.NewAccountCreated : CreateRemoteUserAccountResult.AccountCreationFailed;
        }
        #endregion

        #region helpers

        protected static void AddRequestContent(HttpWebRequest request, string data)
        {
            // Content type and length are set before the stream is opened, since HttpWebRequest
            // rejects header changes once writing starts. The length is the UTF-8 byte count, so
            // "é" counts as 2.
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(data);
            request.ContentLength = postBytes.Length;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(postBytes, 0, postBytes.Length);
                stream.Close();
            }
        }

        #endregion
    }
}
