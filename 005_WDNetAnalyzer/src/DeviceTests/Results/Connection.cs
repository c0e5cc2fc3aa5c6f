/*
 * Client network adapter details; PerformanceAnalyzer checks Speed and NetworkType, and PingTest
 * pings GatewayIpAddress as the router.
 */
using System.Net.NetworkInformation;

namespace WDNetAnalyzer.DeviceTests.Results
{
    public class Connection
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public NetworkInterfaceType NetworkType { get; set; }
        public long Speed { get; set; }
        public OperationalStatus OperationalStatus { get; set; }
        public string GatewayIpAddress { get; set; }
    }
}
