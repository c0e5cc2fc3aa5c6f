// Stands in for the device maker's DLNAInterface library (outside code that cannot be had):
// finds UPnP media servers by SSDP and reads their descriptions, written from the calls in
// StreamDlnaVideoTest.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace DLNAInterface
{
    /// <summary>
    /// A UPnP media server found on the network. As an ITreeNode its title is the friendly name and
    /// its children are those of its ContentDirectory root.
    /// </summary>
    public class MediaServer : ITreeNode
    {
        #region Fields

        private const string MediaServerType = "urn:schemas-upnp-org:device:MediaServer:1";

        private const string DeviceNamespace = "urn:schemas-upnp-org:device-1-0";

        private const string DefaultSsdpAddress = "239.255.255.250:1900";

        /// <summary>
        /// MX of the search; answers are collected for one second longer.
        /// </summary>
        private const int SearchSeconds = 2;

        private const int DescriptionTimeout = 10000;

        private string _Title;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a server from its description.
        /// </summary>
        /// <param name="title">The device's friendlyName.</param>
        /// <param name="ipAddress">The host of the description's LOCATION.</param>
        /// <param name="contentDirectory">The root container of its ContentDirectory.</param>
        protected MediaServer(string title, string ipAddress, ITreeNode contentDirectory)
        {
            _Title = title;
            IpAddress = ipAddress;
            ContentDirectory = contentDirectory;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The host of the server's description URL.
        /// </summary>
        public string IpAddress { get; private set; }

        /// <summary>
        /// The root container (object ID "0") of the server's ContentDirectory.
        /// </summary>
        public ITreeNode ContentDirectory { get; private set; }

        #endregion

        #region ITreeNode

        string ITreeNode.Title
        {
            get { return _Title; }
        }

        List<ITreeNode> ITreeNode.Subdirectories
        {
            get { return ContentDirectory.Subdirectories; }
        }

        List<MediaItem> ITreeNode.MediaItems
        {
            get { return ContentDirectory.MediaItems; }
        }

        #endregion

        #region Enumeration

        /// <summary>
        /// Sends an SSDP search for media servers to the SsdpAddress setting ("host:port", default
        /// the standard multicast group), waits for the answers and reads each server's
        /// description. Blocks for about three seconds.
        /// </summary>
        /// <returns>The servers that answered, one per description URL.</returns>
        public static List<MediaServer> EnumerateAll()
        {
            List<MediaServer> result = new List<MediaServer>();
            foreach (string location in Search())
            {
                MediaServer mediaServer = null;
                try
                {
                    mediaServer = FromDescription(new Uri(location));
                }
                catch (Exception)
                {
                    // A server whose description cannot be read is left out.
                }
                if (mediaServer != null)
                {
                    result.Add(mediaServer);
                }
            }
            return result;
        }

        /// <summary>
        /// Sends the M-SEARCH and returns the distinct LOCATION headers of the answers.
        /// </summary>
        private static List<string> Search()
        {
            string ssdpAddress = ConfigurationManager.AppSettings["SsdpAddress"];
            if (string.IsNullOrEmpty(ssdpAddress))
            {
                ssdpAddress = DefaultSsdpAddress;
            }
            int colon = ssdpAddress.LastIndexOf(':');
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ssdpAddress.Substring(0, colon)), int.Parse(ssdpAddress.Substring(colon + 1)));

            string request = "M-SEARCH * HTTP/1.1\r\n" +
                "HOST: " + ssdpAddress + "\r\n" +
                "MAN: \"ssdp:discover\"\r\n" +
                "MX: " + SearchSeconds + "\r\n" +
                "ST: " + MediaServerType + "\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(request);

            List<string> locations = new List<string>();
            using (UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                udpClient.Send(bytes, bytes.Length, endPoint);

                DateTime end = DateTime.Now.AddSeconds(SearchSeconds + 1);
                while (DateTime.Now < end)
                {
                    udpClient.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    IPEndPoint remote = null;
                    byte[] answer;
                    try
                    {
                        answer = udpClient.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        break;
                    }

                    string location = GetHeader(Encoding.ASCII.GetString(answer), "LOCATION");
                    if (!string.IsNullOrEmpty(location) && !locations.Contains(location))
                    {
                        locations.Add(location);
                    }
                }
            }
            return locations;
        }

        /// <summary>
        /// Reads a device description and builds the media server it describes, or returns null
        /// when it has no MediaServer device with a ContentDirectory service.
        /// </summary>
        private static MediaServer FromDescription(Uri location)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(location);
            request.Timeout = DescriptionTimeout;
            XmlDocument description = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            {
                description.Load(response.GetResponseStream());
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(description.NameTable);
            ns.AddNamespace("d", DeviceNamespace);

            Uri baseUrl = location;
            XmlNode urlBase = description.SelectSingleNode("/d:root/d:URLBase", ns);
            if (urlBase != null && !string.IsNullOrEmpty(urlBase.InnerText.Trim()))
            {
                baseUrl = new Uri(urlBase.InnerText.Trim());
            }

            foreach (XmlNode device in description.SelectNodes("//d:device", ns))
            {
                XmlNode deviceType = device.SelectSingleNode("d:deviceType", ns);
                if (deviceType == null || !deviceType.InnerText.Trim().StartsWith("urn:schemas-upnp-org:device:MediaServer:"))
                {
                    continue;
                }

                foreach (XmlNode service in device.SelectNodes("d:serviceList/d:service", ns))
                {
                    string serviceType = service.SelectSingleNode("d:serviceType", ns).InnerText.Trim();
                    if (serviceType.StartsWith("urn:schemas-upnp-org:service:ContentDirectory:"))
                    {
                        Uri controlUrl = new Uri(baseUrl, service.SelectSingleNode("d:controlURL", ns).InnerText.Trim());
                        string title = device.SelectSingleNode("d:friendlyName", ns).InnerText.Trim();
                        return new MediaServer(title, location.Host, new MediaContainer(controlUrl, serviceType, "0", title));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The value of a header in an SSDP answer (case-insensitive name), or null.
        /// </summary>
        private static string GetHeader(string message, string name)
        {
            foreach (string line in message.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Compare(line.Substring(0, colon).Trim(), name, true) == 0)
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            return null;
        }

        #endregion
    }
}
