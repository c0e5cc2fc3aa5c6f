/*
 * Checks NetworkInterfaces against the machine's loopback adapter: the address and mask lists line
 * up by index, IsIPv4 accepts only IPv4 text, and OnSameSubnet goes by the adapter's own mask.
 */
using Network;
using Xunit;

namespace Tests.Network
{
    public class NetworkInterfacesTests
    {
        [Fact]
        public void LoopbackAdapterHasItsMaskAtTheIndexOfItsAddress()
        {
            var loopback = NetworkInterfaces.GetEthernetAdaptors().Find(a => a.IPAddresses.Contains("127.0.0.1"));

            // SubnetMasks runs parallel to IPAddresses, so an address's mask sits at the same
            // index as the address.
            Assert.Equal("255.0.0.0", loopback.SubnetMasks[loopback.IPAddresses.IndexOf("127.0.0.1")]);
        }

        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("::1", false)]
        [InlineData("not an ip", false)]
        [InlineData(null, false)]
        public void IsIPv4(string ip, bool expected)
        {
            // Null is expected to give false rather than throw.
            Assert.Equal(expected, NetworkInterfaces.IsIPv4(ip));
        }

        // The adapter's own mask decides: loopback is 127.0.0.0/8, wider than a /24 guess.
        // 198.51.100.7 is documentation text only and is never contacted.
        [Theory]
        [InlineData("127.1.2.3", "127.0.0.1", true)]
        [InlineData("198.51.100.7", "127.0.0.1", false)]
        [InlineData("127.0.0.1", null, false)]
        [InlineData("not an ip", "127.0.0.1", false)]
        public void OnSameSubnet(string deviceIp, string adapterIp, bool expected)
        {
            // A null adapter address or unparsable device text both give false.
            Assert.Equal(expected, NetworkInterfaces.OnSameSubnet(deviceIp, adapterIp));
        }
    }
}
