/*
 * Sends one ICMP echo request behind IPing and returns only its reply status, creating and
 * disposing a new Ping for each call.
 */
using System.Net.NetworkInformation;

namespace Network
{
    public interface IPing
    {
        IPStatus Send(string ipAddress, int timeout);
    }

    public class Ping : IPing
    {
        public IPStatus Send(string ipAddress, int timeout)
        {
            using (var ping = new System.Net.NetworkInformation.Ping())
            {
                // The timeout is in milliseconds; a host that doesn't answer in time gives
                // IPStatus.TimedOut.
                var reply = ping.Send(ipAddress, timeout);
                return reply.Status;
            }
        }
    }
}
