using System.Net;
using System.Net.NetworkInformation;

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
    }
}
