// Stands in for the device maker's WDUPnP library (WDUPnP.dll), which cannot be had.
// Own code written from what its callers in WDDeviceDiscovery and WDNetAnalyzer use.
using System;
using System.Collections.Generic;
using System.Net;

namespace WDUPnP
{
    /// <summary>
    /// One device found on the network, as filled by the UPnP search or by the other discovery
    /// engines. Two devices are equal when they have the same IP address and the same UDN.
    /// </summary>
    public class Device
    {
        #region Properties (28) 

        // Network (4) 

        public string IP { get; set; }
        public string UDN { get; set; }
        public string PresentationURLUsingIPAddress { get; set; }
        public string MacAddress { get; set; }

        // Helpers (3) 

        public string FriendlyName { get; set; }
        public string SerialNumber { get; set; }
        public bool RESTFailed { get; set; }

        // Standard, from the UPnP device description (9) 

        public string Type { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerURL { get; set; }
        public string ModelDescription { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string ModelURL { get; set; }
        public string PresentationURL { get; set; }
        /// <summary>
        /// The URL of the device description the device was read from.
        /// </summary>
        public string DocumentURL { get; set; }

        // Source (4) 

        public bool FoundByUPnP { get; set; }
        public bool FoundByHTTP { get; set; }
        public bool FoundByHNAP { get; set; }
        public bool FoundByARP { get; set; }

        // User interface (5) 

        public bool IsSelected { get; set; }
        public string DeviceImagePath_Selected { get; set; }
        public string DeviceImagePath_NotSelected { get; set; }
        public string DeviceImagePath_Pressed { get; set; }
        public string DeviceImagePath_Rollover { get; set; }

        // Static (2) 

        /// <summary>
        /// Orders devices by IP address, numerically for IPv4 (10.0.0.9 before 10.0.0.10).
        /// </summary>
        public static IComparer<Device> ComparerIpAddress
        {
            get { return _ComparerIpAddress; }
        }

        /// <summary>
        /// Treats two devices as the same when their IP addresses are the same.
        /// </summary>
        public static IEqualityComparer<Device> EqualserIpAddress
        {
            get { return _EqualserIpAddress; }
        }

        #endregion Properties 

        #region Fields (2) 

        static readonly IComparer<Device> _ComparerIpAddress = new IpAddressComparer();
        static readonly IEqualityComparer<Device> _EqualserIpAddress = new IpAddressEqualser();

        #endregion Fields 

        #region Methods (4) 

        // Public Methods (3) 

        /// <summary>
        /// Returns a copy of the device, or null for a null device.
        /// </summary>
        public static Device Clone(Device device)
        {
            if (device == null)
                return null;
            return (Device)device.MemberwiseClone();
        }

        /// <summary>
        /// Same IP address and same UDN (both ignoring case; a null UDN counts as empty).
        /// </summary>
        public override bool Equals(object obj)
        {
            Device other = obj as Device;
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return String.Equals(IP, other.IP, StringComparison.OrdinalIgnoreCase)
                && String.Equals(UDN ?? "", other.UDN ?? "", StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (IP ?? "").ToLowerInvariant().GetHashCode() ^ (UDN ?? "").ToLowerInvariant().GetHashCode();
        }

        // Private Methods (1) 

        /// <summary>
        /// Sort key of an IP address: the address bytes for a parsable address, else null.
        /// </summary>
        static byte[] IpKey(string ip)
        {
            IPAddress address;
            if (ip != null && IPAddress.TryParse(ip, out address))
                return address.GetAddressBytes();
            return null;
        }

        #endregion Methods 

        #region Comparers (2) 

        /// <summary>
        /// Parsable addresses sort by their bytes (shorter IPv4 before IPv6); text that is not an
        /// address sorts after them, by ordinal string order.
        /// </summary>
        class IpAddressComparer : IComparer<Device>
        {
            public int Compare(Device x, Device y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;

                byte[] kx = IpKey(x.IP);
                byte[] ky = IpKey(y.IP);
                if (kx == null || ky == null)
                {
                    if (kx != null)
                        return -1;
                    if (ky != null)
                        return 1;
                    return String.CompareOrdinal(x.IP, y.IP);
                }

                if (kx.Length != ky.Length)
                    return kx.Length.CompareTo(ky.Length);
                for (int i = 0; i < kx.Length; i++)
                {
                    if (kx[i] != ky[i])
                        return kx[i].CompareTo(ky[i]);
                }
                return 0;
            }
        }

        class IpAddressEqualser : IEqualityComparer<Device>
        {
            public bool Equals(Device x, Device y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                return String.Equals(x.IP, y.IP, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(Device device)
            {
                return device == null || device.IP == null ? 0 : device.IP.ToLowerInvariant().GetHashCode();
            }
        }

        #endregion Comparers 
    }
}
