// Stands in for the device maker's PingRest library (PingRest.dll), which cannot be had.
// Own code written from what its caller, WDDeviceDiscovery's PingRestDiscoveryEngine, uses: ping
// sweep, then the REST system_information request that MiveTro's OrionLite makes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MiveTro;
using MiveTro.Serializable;

namespace PingRest
{
    /// <summary>
    /// Finds devices by pinging every address of the host's IPv4 subnets (or the addresses named in
    /// the PingRestAddresses setting) and asking each address that answers for its REST system
    /// information. Devices whose model number is in the list are reported with DeviceAdded.
    /// </summary>
    public class PingRestDeviceDiscovery
    {
        #region Fields (6) 

        const int PingTimeoutMs = 1000;
        const int MaxParallelProbes = 64;
        /// <summary>
        /// Subnets with a shorter mask than this are not swept.
        /// </summary>
        const int MinPrefixLength = 16;

        List<string> _ModelNumbers;
        TelroRel.Logger _Logger;
        /// <summary>
        /// Raised by Stop. A Refresh that sees it change probes no more addresses and reports
        /// nothing more.
        /// </summary>
        int _StopCount;

        #endregion Fields 

        #region Constructors (1) 

        /// <param name="modelNumbers">Model numbers to report (matched ignoring case).</param>
        /// <param name="logger">The logger instance. Null if not used.</param>
        public PingRestDeviceDiscovery(List<string> modelNumbers, TelroRel.Logger logger)
        {
            _ModelNumbers = modelNumbers ?? new List<string>();
            _Logger = logger;
        }

        #endregion Constructors 

        #region Delegates and Events (2) 

        // Events (1) 

        public event DeviceAddedEventHandler DeviceAdded;

        // Delegates (1) 

        public delegate void DeviceAddedEventHandler(Device device);

        #endregion Delegates and Events 

        #region Methods (6) 

        // Public Methods (2) 

        /// <summary>
        /// Runs one sweep and returns when it is over.
        /// </summary>
        /// <param name="restTimeoutMs">Timeout of each REST request, in milliseconds.</param>
        public void Refresh(int restTimeoutMs)
        {
            int stopCount = _StopCount;
            List<string> addresses = GetAddresses();
            Log("PingRest::Refresh", addresses.Count + " addresses, REST timeout " + restTimeoutMs + " ms");

            Parallel.ForEach(addresses, new ParallelOptions() { MaxDegreeOfParallelism = MaxParallelProbes }, (address, loop) =>
            {
                if (_StopCount != stopCount)
                {
                    loop.Stop();
                    return;
                }
                Device device = Probe(address, restTimeoutMs);
                if (device != null && _StopCount == stopCount && DeviceAdded != null)
                    DeviceAdded(device);
            });
        }

        /// <summary>
        /// Ends the sweep that is running; it reports nothing more.
        /// </summary>
        public void Stop()
        {
            Interlocked.Increment(ref _StopCount);
        }

        // Private Methods (4) 

        /// <summary>
        /// Pings address and, if it answers, reads its system information. Returns the device when
        /// its model number is in the list, else null.
        /// </summary>
        Device Probe(string address, int restTimeoutMs)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    if (ping.Send(address, PingTimeoutMs).Status != IPStatus.Success)
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }

            SystemInformation sysInfo;
            using (OrionLite orion = new OrionLite(address) { Logger = _Logger, Timeout = restTimeoutMs })
            {
                sysInfo = orion.GetSystemInformation();
            }
            if (sysInfo == null || !_ModelNumbers.Any((m) => String.Compare(m, sysInfo.ModelNumber, true) == 0))
                return null;

            Log("PingRest::Probe", address + " " + sysInfo.ModelNumber + " " + sysInfo.HostName);
            return new Device()
            {
                IPAddress = address,
                HostName = sysInfo.HostName,
                SerialNumber = sysInfo.SerialNumber,
                RESTFailed = false,
                ModelDescription = sysInfo.ModelDescription,
                Manufacturer = sysInfo.Manufacturer,
                ModelNumber = sysInfo.ModelNumber,
                Type = "",
                MacAddress = sysInfo.MacAddress,
            };
        }

        /// <summary>
        /// The addresses in the PingRestAddresses setting (comma-separated), or when it is empty
        /// every host address of the host's IPv4 subnets (loopback excluded).
        /// </summary>
        static List<string> GetAddresses()
        {
            string setting = ConfigurationManager.AppSettings["PingRestAddresses"];
            if (!String.IsNullOrWhiteSpace(setting))
                return setting.Split(',').Select((a) => a.Trim()).Where((a) => a.Length > 0).Distinct().ToList();

            List<string> addresses = new List<string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation ua in nic.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork || ua.IPv4Mask == null)
                        continue;
                    foreach (string a in SubnetHosts(ua.Address, ua.IPv4Mask))
                    {
                        if (!addresses.Contains(a))
                            addresses.Add(a);
                    }
                }
            }
            return addresses;
        }

        /// <summary>
        /// Every host address of the subnet of address (network and broadcast addresses left out).
        /// </summary>
        static List<string> SubnetHosts(IPAddress address, IPAddress mask)
        {
            List<string> hosts = new List<string>();
            uint ip = ToUInt(address);
            uint m = ToUInt(mask);
            int prefix = 0;
            for (uint bit = 0x80000000; bit != 0 && (m & bit) != 0; bit >>= 1)
                prefix++;
            if (prefix < MinPrefixLength || prefix > 30)
                return hosts;

            uint network = ip & m;
            uint broadcast = network | ~m;
            for (uint h = network + 1; h < broadcast; h++)
            {
                hosts.Add(new IPAddress(new byte[] { (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h }).ToString());
            }
            return hosts;
        }

        static uint ToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        void Log(string location, string message)
        {
            if (_Logger != null)
                _Logger.Log(location, message);
        }

        #endregion Methods 
    }
}
