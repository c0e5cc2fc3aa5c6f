using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Network
{
    /// <summary>
    /// The host's network adapters as System.Net.NetworkInformation reports them, and the IPv4
    /// address checks made against them.
    /// </summary>
    public static class NetworkInterfaces
    {
        /// <summary>
        /// Every network interface of the host, loopback and adapters without an address included.
        /// </summary>
        public static List<EthernetAdapter> GetEthernetAdaptors()
        {
            List<EthernetAdapter> adapters = new List<EthernetAdapter>();

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = networkInterface.GetIPProperties();

                EthernetAdapter adapter = new EthernetAdapter();
                adapter.Description = networkInterface.Description;
                adapter.Name = networkInterface.Name;
                adapter.MACAddress = string.Join(":", networkInterface.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));

                // GetIPv4Properties throws for an interface without IPv4.
                adapter.DHCPEnabled = networkInterface.Supports(NetworkInterfaceComponent.IPv4) && properties.GetIPv4Properties().IsDhcpEnabled;

                adapter.IPAddresses = new List<string>();
                adapter.SubnetMasks = new List<string>();
                foreach (UnicastIPAddressInformation unicastAddress in properties.UnicastAddresses)
                {
                    adapter.IPAddresses.Add(unicastAddress.Address.ToString());
                    adapter.SubnetMasks.Add(unicastAddress.IPv4Mask.ToString());
                }

                adapter.Gateways = properties.GatewayAddresses
                    .OrderBy(gateway => gateway.Address.AddressFamily != AddressFamily.InterNetwork)
                    .Select(gateway => gateway.Address.ToString())
                    .ToList();

                // The platform tells neither the SSID nor the wireless name as such; for a
                // wireless adapter its description and link speed stand for name and rate.
                adapter.WirelessName = string.Empty;
                adapter.WirelessSSID = string.Empty;
                adapter.WirelessXferRate = string.Empty;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    adapter.WirelessName = networkInterface.Description;
                    adapter.WirelessXferRate = (networkInterface.Speed / 1000000) + " Mbps";
                }

                adapters.Add(adapter);
            }

            return adapters;
        }

        /// <summary>
        /// True for IPv4 address text; false for IPv6, null or anything that does not parse.
        /// </summary>
        public static bool IsIPv4(string ipAddress)
        {
            IPAddress address;
            return IPAddress.TryParse(ipAddress, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// True when the device's IPv4 address lies in the subnet of the host adapter holding
        /// adapterIp, by that adapter's mask. False when adapterIp is null (an adapter without
        /// IPv4), when either text is not IPv4, or when no adapter of the host holds adapterIp.
        /// </summary>
        public static bool OnSameSubnet(string deviceIp, string adapterIp)
        {
            if (!IsIPv4(deviceIp) || !IsIPv4(adapterIp))
            {
                return false;
            }

            string subnetMask = FindSubnetMask(adapterIp);
            if (subnetMask == null)
            {
                return false;
            }

            byte[] device = IPAddress.Parse(deviceIp).GetAddressBytes();
            byte[] adapter = IPAddress.Parse(adapterIp).GetAddressBytes();
            byte[] mask = IPAddress.Parse(subnetMask).GetAddressBytes();

            for (int i = 0; i < mask.Length; i++)
            {
                if ((device[i] & mask[i]) != (adapter[i] & mask[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private static string FindSubnetMask(string adapterIp)
        {
            foreach (EthernetAdapter adapter in GetEthernetAdaptors())
            {
                int index = adapter.IPAddresses.IndexOf(adapterIp);
                if (index >= 0)
                {
                    return adapter.SubnetMasks[index];
                }
            }

            return null;
        }
    }
}
