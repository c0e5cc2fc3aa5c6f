// Stands in for the device maker's DLNAInterface library (outside code that cannot be had):
// finds UPnP media servers by SSDP and reads their descriptions, written from the calls in
// StreamDlnaVideoTest.
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using Stubs;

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
            foreach (string location in SsdpSearch.Locations(new[] { MediaServerType }, SearchSeconds, (SearchSeconds + 1) * 1000, (client) => { }))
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

        #endregion
    }
}
