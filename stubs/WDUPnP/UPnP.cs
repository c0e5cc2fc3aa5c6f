// Stands in for the device maker's WDUPnP library (WDUPnP.dll), which cannot be had.
// Own code written from what its callers in WDDeviceDiscovery use: an SSDP search, then the UPnP
// device description of each responder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Stubs;

namespace WDUPnP
{
    /// <summary>
    /// UPnP device search. Each Refresh is one round: an SSDP M-SEARCH to the address in the
    /// SsdpAddress setting (default 239.255.255.250:1900), a short window for the replies, then the
    /// device description at each reply's LOCATION. Devices of the included types are reported with
    /// DeviceAdded, devices of the previous round that are gone with DeviceRemoved, and the end of
    /// the round with DiscoveryFinished.
    /// </summary>
    public class UPnP
    {
        #region Fields (7) 

        /// <summary>
        /// How long replies are collected after the search is sent (the search asks for MX 1).
        /// </summary>
        const int SearchWindowMs = 1500;
        const int DescriptionTimeoutMs = 3000;

        readonly object _RoundLock = new object();
        readonly object _ClientLock = new object();
        UdpClient _Client;
        /// <summary>
        /// Raised by Stop. A round that sees it change ends without raising any more events.
        /// </summary>
        int _StopCount;
        List<Device> _PreviousDevices = new List<Device>();

        #endregion Fields 

        #region Constructors (1) 

        public UPnP()
        {
        }

        #endregion Constructors 

        #region Delegates and Events (5) 

        // Events (3) 

        public event DeviceEventHandler DeviceAdded;
        public event DeviceEventHandler DeviceRemoved;
        public event DiscoveryFinishedEventHandler DiscoveryFinished;

        // Delegates (2) 

        public delegate void DeviceEventHandler(Device device);
        public delegate void DiscoveryFinishedEventHandler();

        #endregion Delegates and Events 

        #region Properties (1) 

        /// <summary>
        /// Device type URNs to report (exact match). Null or empty reports every type.
        /// </summary>
        public List<string> IncludeDeviceTypes { get; set; }

        #endregion Properties 

        #region Methods (8) 

        // Public Methods (2) 

        /// <summary>
        /// Runs one search round.
        /// </summary>
        /// <param name="searchAll">True searches with ssdp:all; false sends one search per included device type.</param>
        /// <param name="runAsync">True runs the round on a pool thread and returns at once; false returns when the round is over.</param>
        public void Refresh(bool searchAll, bool runAsync)
        {
            int stopCount = _StopCount;
            if (runAsync)
                ThreadPool.QueueUserWorkItem((state) => RunRound(searchAll, stopCount));
            else
                RunRound(searchAll, stopCount);
        }

        /// <summary>
        /// Ends the round that is running, which then raises no more events.
        /// </summary>
        public void Stop()
        {
            Interlocked.Increment(ref _StopCount);
            lock (_ClientLock)
            {
                if (_Client != null)
                    _Client.Close();
            }
        }

        // Private Methods (6) 

        void RunRound(bool searchAll, int stopCount)
        {
            lock (_RoundLock)
            {
                List<Device> found = new List<Device>();
                foreach (string location in Search(searchAll))
                {
                    foreach (Device device in ReadDescription(location))
                    {
                        if (_StopCount != stopCount)
                            return;
                        if (found.Contains(device))
                            continue;
                        found.Add(device);
                        if (DeviceAdded != null)
                            DeviceAdded(device);
                    }
                }
                if (_StopCount != stopCount)
                    return;

                List<Device> gone = _PreviousDevices.Where((d) => !found.Contains(d)).ToList();
                _PreviousDevices = found;
                foreach (Device device in gone)
                {
                    if (DeviceRemoved != null)
                        DeviceRemoved(device);
                }

                if (DiscoveryFinished != null)
                    DiscoveryFinished();
            }
        }

        /// <summary>
        /// Sends the M-SEARCH (ssdp:all, or each included type) and returns the distinct LOCATION
        /// values of the replies; Stop closes the socket and so ends the window.
        /// </summary>
        List<string> Search(bool searchAll)
        {
            List<string> searchTargets = new List<string>();
            if (searchAll || IncludeDeviceTypes == null || IncludeDeviceTypes.Count == 0)
                searchTargets.Add("ssdp:all");
            else
                searchTargets.AddRange(IncludeDeviceTypes.Distinct());

            try
            {
                return SsdpSearch.Locations(searchTargets, 1, SearchWindowMs, (client) => { lock (_ClientLock) _Client = client; });
            }
            finally
            {
                lock (_ClientLock)
                    _Client = null;
            }
        }

        /// <summary>
        /// Reads the device description at location and returns its devices (the root device and
        /// any embedded ones) whose type is included. An unreadable description gives none.
        /// </summary>
        List<Device> ReadDescription(string location)
        {
            List<Device> devices = new List<Device>();
            try
            {
                Uri uri = new Uri(location);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = DescriptionTimeoutMs;
                request.ReadWriteTimeout = DescriptionTimeoutMs;
                XmlDocument doc = new XmlDocument() { XmlResolver = null };
                using (WebResponse response = request.GetResponse())
                using (XmlReader reader = XmlReader.Create(response.GetResponseStream(), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    doc.Load(reader);
                }

                foreach (XmlNode node in doc.SelectNodes("//*[local-name()='device']"))
                {
                    string type = ChildText(node, "deviceType");
                    if (IncludeDeviceTypes != null && IncludeDeviceTypes.Count > 0 && !IncludeDeviceTypes.Contains(type))
                        continue;

                    Device device = new Device();
                    device.IP = uri.Host;
                    device.UDN = ChildText(node, "UDN");
                    device.PresentationURLUsingIPAddress = "http://" + uri.Host;
                    device.FriendlyName = ChildText(node, "friendlyName");
                    device.SerialNumber = ChildText(node, "serialNumber");
                    device.Type = type;
                    device.Manufacturer = ChildText(node, "manufacturer");
                    device.ManufacturerURL = ChildText(node, "manufacturerURL");
                    device.ModelDescription = ChildText(node, "modelDescription");
                    device.ModelName = ChildText(node, "modelName");
                    device.ModelNumber = ChildText(node, "modelNumber");
                    device.ModelURL = ChildText(node, "modelURL");
                    device.PresentationURL = ChildText(node, "presentationURL");
                    device.DocumentURL = location;
                    device.MacAddress = "";
                    device.FoundByUPnP = true;
                    devices.Add(device);
                }
            }
            catch (Exception)
            {
                // Not reachable or not a device description: the responder is left out.
            }
            return devices;
        }

        /// <summary>
        /// Text of the direct child element with that local name, or an empty string.
        /// </summary>
        static string ChildText(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == name)
                    return child.InnerText.Trim();
            }
            return "";
        }

        #endregion Methods 
    }
}
