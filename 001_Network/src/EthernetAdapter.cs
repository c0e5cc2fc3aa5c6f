using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// One network adapter of the host as the scan log records it. IPAddresses and SubnetMasks
    /// line up by index; the wireless fields stay empty where the platform does not tell them.
    /// </summary>
    public class EthernetAdapter
    {
        #region Properties

        /// <summary>
        /// Same text as NetworkInterface.Description, so the adapter can be found again by it.
        /// </summary>
        public string Description { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Hex bytes joined by colons, for example 02:FC:00:00:00:01; empty when there is none.
        /// </summary>
        public string MACAddress { get; set; }

        public bool DHCPEnabled { get; set; }

        /// <summary>
        /// Every unicast address, IPv4 and IPv6, as text.
        /// </summary>
        public List<string> IPAddresses { get; set; }

        /// <summary>
        /// The IPv4 mask of the address at the same index in IPAddresses (0.0.0.0 for IPv6).
        /// </summary>
        public List<string> SubnetMasks { get; set; }

        /// <summary>
        /// Gateway addresses as text, IPv4 ones first.
        /// </summary>
        public List<string> Gateways { get; set; }

        public string WirelessName { get; set; }

        public string WirelessSSID { get; set; }

        public string WirelessXferRate { get; set; }

        #endregion
    }
}
