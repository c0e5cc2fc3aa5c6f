/*
 * Checks that Dns reports exactly the adapters' IPv4 addresses, minus loopback. Both lists are
 * sorted first, so only their contents count, not their order.
 */
using System.Linq;
using System.Net;
using Network;
using Xunit;

namespace Tests.Network
{
    public class DnsTests
    {
        [Fact]
        public void HostAddressesAreTheAdaptersIPv4AddressesWithoutLoopback()
        {
            var expected = NetworkInterfaces.GetEthernetAdaptors().SelectMany(a => a.IPAddresses)
                .Where(ip => NetworkInterfaces.IsIPv4(ip) && !IPAddress.IsLoopback(IPAddress.Parse(ip)));

            var hostAddresses = new global::Network.Dns().GetHostIPAddresses();

            Assert.Equal(expected.OrderBy(ip => ip), hostAddresses.OrderBy(ip => ip));
        }
    }
}
