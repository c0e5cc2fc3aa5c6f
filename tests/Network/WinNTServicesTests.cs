/*
 * Checks that asking for services gives one entry per name, in the order given, and that each
 * reads "Unknown" when the service controller cannot run.
 */
using System.Collections.Generic;
using System.Linq;
using Network;
using Xunit;

namespace Tests.Network
{
    public class WinNTServicesTests
    {
        [Fact]
        public void EveryRequestedServiceComesBackReadingUnknownUnderMono()
        {
            var names = new List<string> { "dhcp", "dnscache", "fdrespub", "lmhosts", "snmp", "ssdpsrv", "upnphost" };

            List<NetworkService> services = WinNTServices.GetInterestedServices(names);

            // This compares sequences, so the names must come back in the order they were passed.
            Assert.Equal(names, services.Select(s => s.Name));
            // ServiceController throws NotImplementedException under mono.
            Assert.All(services, s => Assert.Equal("Unknown", s.Status));
        }
    }
}
