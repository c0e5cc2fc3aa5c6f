/*
 * Shared base for the evaluators that classify scanned devices. A subclass is built with the scan
 * results, stores its collections into the results summary, and then has Evaluate called once for
 * each device. The base owns two IP collections, the detection helpers that test a device's MAC
 * prefix and UPnP type strings, and a logger that is created on first use.
 */
using System;
using System.Collections.Generic;
using TelroRel;

namespace WDNetAnalyzer
{
    internal abstract class EvaluatorBase : IEvaluator
    {
        /// <summary>
        /// The Logger is created only on first access, so evaluators that never log never build
        /// one.
        /// </summary>
        protected TelroRel.Logger Logger
        {
            get
            {
                if (logger == null)
                {
                    logger = new Logger();
                }
                return logger;
            }
        }
        protected Scan.Results ScanResults
        {
            get;
            set;
        }
        protected Scan.IpAddressCollection IpAddressCollection
        {
            get;
            set;
        }
        protected Scan.IpAddressCollection IpAddressCollection2
        {
            get;
            set;
        }
        /// <summary>
        /// Both collections start as a one-item list holding the marker "BLANK", so a summary with
        /// no findings still lists something. Add drops the marker when it finds Count at 0.
        /// </summary>
        protected EvaluatorBase(Scan.Results scanResults)
        {
            ScanResults = scanResults;
            IpAddressCollection = new Scan.IpAddressCollection();
            IpAddressCollection.IpAddresses = new List<string>();
            IpAddressCollection.IpAddresses.Add("BLANK");
            IpAddressCollection2 = new Scan.IpAddressCollection();
            IpAddressCollection2.IpAddresses = new List<string>();
            IpAddressCollection2.IpAddresses.Add("BLANK");
        }
        public abstract void Evaluate(Scan.Device device);
        protected void Add(Scan.IpAddressCollection ipAddressCollection, Scan.IpAddress ipAddress)
        {
            if (ipAddressCollection.Count == 0)
            {
                ipAddressCollection.IpAddresses.Clear();
            }
            if (!ipAddressCollection.IpAddresses.Contains((string)ipAddress))
            {
                ipAddressCollection.Count++;
                ipAddressCollection.IpAddresses.Add((string)ipAddress);
            }
        }
        protected void Add(Scan.IpAddress ipAddress)
        {
            Add(IpAddressCollection, ipAddress);
        }
        protected void Add(Scan.Device device)
        {
            Add(device.IpAddress);
        }
        protected void Add2(Scan.IpAddress ipAddress)
        {
            Add(IpAddressCollection2, ipAddress);
        }
        protected void Add2(Scan.Device device)
        {
            Add2(device.IpAddress);
        }
        protected bool IsWdNasDevice(Scan.Device device)
        {
            return IsWdUpnpDetectedStorage(device) || IsWdRestDetectedStorage(device);
        }
        /// <summary>
        /// The device needs both the fixed MAC prefix and a UPnP record whose upper-cased Type
        /// contains ":WDNAS". The loop stops at the first match, and a device without UPnP data
        /// fails the test.
        /// </summary>
        protected bool IsWdUpnpDetectedStorage(Scan.Device device)
        {
            bool isWdUpnpDetectedStorage = false;
            if (IsWdMacAddress(device.MacAddress) && device.UpnpData != null)
            {
                foreach (Scan.UpnpData upnpData in device.UpnpData)
                {
                    string typeAllCaps = upnpData.Type.ToUpper();
                    if (typeAllCaps.Contains(":WDNAS"))
                    {
                        isWdUpnpDetectedStorage = true;
                        break;
                    }
                }
            }
            return isWdUpnpDetectedStorage;
        }
        /// <summary>
        /// Same test as IsWdUpnpDetectedStorage, but it looks for ":MEDIASERVER:". Because there is
        /// a colon on each side, the token must sit between two segments of the type string.
        /// </summary>
        protected bool IsWdUpnpDetectedMediaServer(Scan.Device device)
        {
            bool isWdUpnpDetectedServer = false;
            if (IsWdMacAddress(device.MacAddress) && device.UpnpData != null)
            {
                foreach (Scan.UpnpData upnpData in device.UpnpData)
                {
                    string typeAllCaps = upnpData.Type.ToUpper();
                    if (typeAllCaps.Contains(":MEDIASERVER:"))
                    {
                        isWdUpnpDetectedServer = true;
                        break;
                    }
                }
            }
            return isWdUpnpDetectedServer;
        }
        protected bool IsWdRestDetectedStorage(Scan.Device device)
        {
            bool isWdRestDetectedStorage = false;
            return isWdRestDetectedStorage;
        }
        /// <summary>
        /// Compares the first eight characters, three colon-separated octets, with a fixed prefix
        /// while ignoring case, so lower-case hex also matches. A dash-separated MAC does not
        /// match. A null or shorter string returns false before Substring could throw.
        /// </summary>
        protected bool IsWdMacAddress(Scan.MacAddress macAddress)
        {
            var macAddressStr = (string)macAddress;
            if (macAddressStr == null || macAddressStr.Length < 8)
            {
                return false;
            }
            var macOui = macAddressStr.Substring(0, 8);
            bool ignoreCase = true;
            bool isWdMacAddress = (String.Compare(macOui, "00:90:A9", ignoreCase) == 0);
            return isWdMacAddress;
        }
        private Logger logger;
    }
}
