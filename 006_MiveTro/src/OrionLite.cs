/*
 * OrionLite fetches a device's system information over plain HTTP from a fixed REST path and turns
 * the XML reply into a SystemInformation object. GetSystemInformation builds the URL, DoWebRequest
 * reports status, failure flag and body through out parameters, and GetResponseAsSystemInformation
 * deserializes the body with a DataContractSerializer. Failures at any stage give null rather than
 * an exception, and progress goes to the optional Logger.
 */
using System;
using System.Linq;
using TelroRel;
using System.Net;
using System.IO;
using System.Xml;
using MiveTro.Serializable;
using System.Runtime.Serialization;

namespace MiveTro
{
    /// <summary>
    /// Implementation of IOrion that queries the device's REST API directly for information.
    /// </summary>
    public class OrionLite : IOrion, IDisposable
    {
        /// <summary>
        /// The address is stored as given, with no check, and is only used when a request is made.
        /// </summary>
        public OrionLite(string deviceIpAddress)
        {
            DeviceIPAddress = deviceIpAddress;
        }

        /// <summary>
        /// Gets or sets the rest call timeout.
        /// </summary>
        public int Timeout { get; set; }

        public string DeviceIPAddress { get; set; }
        /// <summary>
        /// See IOrion.
        /// </summary>
        /// <returns>Null on error</returns>
        public Serializable.SystemInformation GetSystemInformation()
        {
            SystemInformation sysInfo = null;
            System.Net.HttpStatusCode status = System.Net.HttpStatusCode.Unused;
            bool exception = false;
            string response = "";

            Log("MiveTro.OrionaLite.GetSystemInformation", DeviceIPAddress);

            // The empty catch below also swallows deserialization errors, so malformed or
            // unexpected XML returns null instead of throwing.
            try
            {
                string url = "http://" + DeviceIPAddress + "/api/1.0/rest/system_information";
                DoWebRequest(url, out status, out exception, out response);
                if (!exception)
                {
                    if (status == HttpStatusCode.OK || status == HttpStatusCode.Unused)
                    {
                        sysInfo = GetResponseAsSystemInformation(response);
                        if (sysInfo == null)
                            Log("MiveTro.OrionaLite.GetSystemInformation", "Returned null, device at " + DeviceIPAddress + " is probably not a known Globex type.");
                        else
                            Log("MiveTro.OrionaLite.GetSystemInformation", DeviceIPAddress + " " + sysInfo.ModelNumber + " " + sysInfo.ModelName);
                    }
                }
            }
            catch
            { }

            return sysInfo;
        }

        /// <summary>
        /// See IDisposable.
        /// </summary>
        public void Dispose()
        { }

        MiveTro.Serializable.SystemInformation GetResponseAsSystemInformation(string response)
        {
            MiveTro.Serializable.SystemInformation sysInfo = null;

            // Replies without this element return null without any parsing attempt.
            if (response.Contains("<system_information>"))
            {
                using (StringReader strReader = new StringReader(response))
                {
                    // With DTDs prohibited and no resolver, a document type declaration makes the
                    // reader throw, which GetSystemInformation's catch turns into a null result.
                    using (XmlTextReader xmlReader = new XmlTextReader(strReader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                    {
                        // The root element must match SystemInformation's data contract name and
                        // namespace, otherwise ReadObject throws and the caller returns null.
                        DataContractSerializer serializer = new DataContractSerializer(typeof(MiveTro.Serializable.SystemInformation));
                        sysInfo = serializer.ReadObject(xmlReader) as MiveTro.Serializable.SystemInformation;
                        xmlReader.Close();
                        strReader.Close();
                    }
                }
            }

            return sysInfo;
        }

        /// <summary>
        /// This method never throws. On any failure, exception is set, status stays Unused and
        /// response stays empty.
        /// </summary>
        void DoWebRequest(string url, out System.Net.HttpStatusCode status, out bool exception, out string response)
        {
            status = HttpStatusCode.Unused;
            exception = false;
            response = string.Empty;
            HttpWebRequest req = null;
            HttpWebResponse resp = null;

            try
            {
                Uri uri = new Uri(url);
                req = (HttpWebRequest)HttpWebRequest.Create(uri);
                // HttpWebRequest.Timeout is in milliseconds, and zero or a negative value keeps
                // its default of 100000.
                if (Timeout > 0)
                    req.Timeout = Timeout;
                // GetResponse throws a WebException for error statuses such as 404 or 500, so
                // those end in the catch with status still Unused.
                resp = (HttpWebResponse)req.GetResponse();
                status = resp.StatusCode;
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    response = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch
            {
                exception = true;
            }
            finally
            {
                // Closing the response frees the connection even when reading the body failed.
                if (resp != null)
                    resp.Close();
            }
        }

        void Log(string location, string message)
        {
            // With no Logger set, messages are silently dropped.
            if (Logger != null)
                Logger.Log(location, message);
        }

        public Logger Logger { get; set; }
    }
}
