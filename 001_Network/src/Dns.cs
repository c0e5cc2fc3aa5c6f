using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Network
{
    /// <summary>
    /// Lets callers swap the system name lookup for a test double; the class below only forwards
    /// each call to System.Net.Dns.
    /// </summary>
    public interface IDns
    {
        string GetHostName();
        IPHostEntry GetHostEntry(string hostNameOrAddress);

        /// <summary>
        /// The host's own IPv4 addresses as text, without loopback, so that they compare with the
        /// IPs of discovered devices.
        /// </summary>
        List<string> GetHostIPAddresses();
    }

    public class Dns : IDns
    {
        public string GetHostName()
        {
            return System.Net.Dns.GetHostName();
        }
        
        public IPHostEntry GetHostEntry(string hostNameOrAddress)
        {
            return System.Net.Dns.GetHostEntry(hostNameOrAddress);
        }

        public List<string> GetHostIPAddresses()
        {
            // Loopback is left out: a device answering on this machine is reached there, but it
            // is not the host itself.
            return System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName())
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                .Select(address => address.ToString())
                .ToList();
        }
    }
}
