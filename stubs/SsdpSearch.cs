// Part of the stand-ins for the device maker's WDUPnP and DLNAInterface libraries (stubs/WDUPnP,
// stubs/DLNAInterface), which both compile this file in: the SSDP search that each of them makes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    /// <summary>
    /// One SSDP search round: an M-SEARCH for each search target to the SsdpAddress setting
    /// ("host:port", default the standard multicast group 239.255.255.250:1900), then the distinct
    /// LOCATION headers of the replies that arrive within the window.
    /// </summary>
    internal static class SsdpSearch
    {
        #region Fields

        const string DefaultSsdpAddress = "239.255.255.250:1900";

        #endregion

        #region Methods

        /// <summary>
        /// Sends the M-SEARCH and returns the distinct LOCATION values of the replies. Closing the
        /// socket handed to opened ends the window early with what was collected.
        /// </summary>
        public static List<string> Locations(IEnumerable<string> searchTargets, int mx, int windowMs, Action<UdpClient> opened)
        {
            List<string> locations = new List<string>();
            string ssdpAddress = ConfigurationManager.AppSettings["SsdpAddress"];
            if (String.IsNullOrEmpty(ssdpAddress))
                ssdpAddress = DefaultSsdpAddress;
            IPEndPoint target = ParseEndPoint(ssdpAddress);

            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            opened(client);
            try
            {
                foreach (string st in searchTargets)
                {
                    string request = "M-SEARCH * HTTP/1.1\r\n" +
                                     "HOST: " + ssdpAddress + "\r\n" +
                                     "MAN: \"ssdp:discover\"\r\n" +
                                     "MX: " + mx + "\r\n" +
                                     "ST: " + st + "\r\n\r\n";
                    byte[] bytes = Encoding.ASCII.GetBytes(request);
                    client.Send(bytes, bytes.Length, target);
                }

                DateTime end = DateTime.UtcNow.AddMilliseconds(windowMs);
                while (true)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !client.Client.Poll(left * 1000, SelectMode.SelectRead))
                        break;
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string reply = Encoding.ASCII.GetString(client.Receive(ref from));
                    string location = GetHeader(reply, "LOCATION");
                    if (!String.IsNullOrEmpty(location) && !locations.Contains(location))
                        locations.Add(location);
                }
            }
            catch (SocketException)
            {
                // A reply that cannot be read ends the window with what was collected.
            }
            catch (ObjectDisposedException)
            {
                // The caller closed the socket.
            }
            finally
            {
                client.Close();
            }
            return locations;
        }

        /// <summary>
        /// Value of an HTTP-style header in an SSDP reply (name ignores case), or null.
        /// </summary>
        static string GetHeader(string message, string name)
        {
            foreach (string line in message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && String.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// "host:port" to an end point; the host may be an IP address or a name.
        /// </summary>
        static IPEndPoint ParseEndPoint(string hostAndPort)
        {
            int colon = hostAndPort.LastIndexOf(':');
            string host = hostAndPort.Substring(0, colon);
            int port = Int32.Parse(hostAndPort.Substring(colon + 1));
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
                address = System.Net.Dns.GetHostAddresses(host).First((a) => a.AddressFamily == AddressFamily.InterNetwork);
            return new IPEndPoint(address, port);
        }

        #endregion
    }
}
