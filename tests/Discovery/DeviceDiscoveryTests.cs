/*
 * Unit tests that drive DeviceDiscovery with no network. A nested subclass exposes its protected
 * engine callbacks, and each test calls them in the order an engine would: devices found, removed,
 * then round end. Each test then checks AllDevices, AvailableDevices, CurrentDevice and the
 * IsSelected flags. Create builds a fresh instance for every test, so no list or selection state
 * carries from one test to the next.
 */
using System.Collections.Generic;
using System.Linq;
using WDDeviceDiscovery;
using Xunit;
using Device = WDUPnP.Device;
using P = WDDeviceDiscovery.DeviceDiscovery.Protocols;

namespace Tests.Discovery
{
    /// <summary>
    /// DeviceDiscovery's list rules, fed the way the engines feed it.
    /// </summary>
    public class DeviceDiscoveryTests
    {
        /// <summary>
        /// Opens the engine callbacks, which DeviceDiscovery keeps protected.
        /// </summary>
        class Rounds : DeviceDiscovery
        {
            public Rounds(List<DiscoverableDevice> types) : base(types, false)
            {
                // The Logger is assigned in the constructor, so it is in place before any test
                // calls a callback.
                Logger = new global::TelroRel.Logger();
            }

            /// <summary>
            /// These wrappers only forward to the protected base methods, so a test call reaches
            /// DeviceDiscovery just as an engine report would.
            /// </summary>
            public void Found(Device d, Protocols howFound) { OnDeviceAdded(d, howFound); }
            public void Removed(Device d) { OnDeviceRemoved(d); }
            public void RoundEnd() { OnDiscoveryFinished(); }
        }

        static Rounds Create()
        {
            // Only the MyBookLive entry has DeviceImagePath_Selected. The merge test expects that
            // image on a device whose ModelNumber is lower-case ap1nc, while MyBookLive's own
            // ModelNumber is AP1NC.
            return new Rounds(new List<DiscoverableDevice>() { new MyBookLive() { DeviceImagePath_Selected = "mbl.png" }, new MyCloud() });
        }

        /// <summary>
        /// udn defaults to an empty string, the value the PingRest engine test expects for a device
        /// found without UPnP.
        /// </summary>
        static Device Dev(string ip, string udn = "", string serial = null)
        {
            return new Device() { IP = ip, UDN = udn, SerialNumber = serial };
        }

        [Fact]
        public void ReportsOfOneIpMergeIntoOneDevice()
        {
            Rounds dd = Create();
            Device http = Dev("10.0.0.5");
            http.FriendlyName = "rest-name";
            http.RESTFailed = true;
            http.ModelNumber = "ap1nc";
            // One IP is reported three times, by HTTP, UPnP and HNAP, each with its own
            // FriendlyName. The assertions below require that the first object is kept, that all
            // three FoundBy flags and RESTFailed are set, and that the UPnP name wins.
            dd.Found(http, P.HTTP);
            dd.Found(new Device() { IP = "10.0.0.5", FriendlyName = "upnp-name" }, P.UPnP);
            dd.Found(new Device() { IP = "10.0.0.5", FriendlyName = "hnap-name" }, P.HNAP);
            dd.RoundEnd();

            Device d = Assert.Single(dd.AllDevices);
            Assert.Same(http, d);
            Assert.True(d.FoundByHTTP && d.FoundByUPnP && d.FoundByHNAP && d.RESTFailed);
            Assert.Equal("upnp-name", d.FriendlyName);
            Assert.Equal("mbl.png", d.DeviceImagePath_Selected);
        }

        [Fact]
        public void FirstDeviceIsSelectedAndRemovingItSelectsTheLowestIp()
        {
            Rounds dd = Create();
            Device a = Dev("10.0.0.10", "uuid:a");
            Device b = Dev("10.0.0.20", "uuid:b");
            Device c = Dev("10.0.0.9", "uuid:c");
            dd.Found(a, P.UPnP);
            dd.Found(b, P.UPnP);
            dd.Found(c, P.UPnP);
            // The first device added becomes current even though c has the lowest IP; later
            // additions leave the selection alone.
            Assert.Same(a, dd.CurrentDevice);
            Assert.True(a.IsSelected);

            // WDUPnP reports a removal with its own object for the device.
            dd.Removed(Dev("10.0.0.10", "uuid:a"));
            // The removal used a new object with the same IP and UDN, so it is matched by value,
            // not by reference. The new selection is the lowest remaining IP.
            Assert.Same(c, dd.CurrentDevice);
            Assert.True(c.IsSelected);
            Assert.Equal(2, dd.AllDevices.Count);

            dd.SelectDevice(b);
            Assert.False(c.IsSelected);
            Assert.True(b.IsSelected);
            Assert.Equal(new[] { "10.0.0.9", "10.0.0.20" }, dd.AvailableDevices.Select(d => d.IP));
        }

        [Fact]
        public void FindDeviceMatchesTheSerialNumber()
        {
            Rounds dd = Create();
            Device b = Dev("10.0.0.2", "", "S2");
            dd.Found(Dev("10.0.0.1", "", "S1"), P.UPnP);
            dd.Found(b, P.HTTP);
            // The lookup is by serial number, whichever protocol found the device, and returns
            // null when nothing matches.
            Assert.Same(b, dd.FindDevice("S2"));
            Assert.Null(dd.FindDevice("S3"));
        }

        [Fact]
        public void RoundEndKeepsThisRoundsDevicesOncePerIp()
        {
            Rounds dd = Create();
            dd.Found(Dev("10.0.0.1"), P.UPnP);
            dd.Found(Dev("10.0.0.2"), P.UPnP);
            dd.RoundEnd();
            Assert.Equal(2, dd.AllDevices.Count);

            // Next round only 10.0.0.2 answers, by two protocols.
            Device b2 = Dev("10.0.0.2");
            dd.Found(b2, P.HTTP);
            dd.Found(Dev("10.0.0.2"), P.UPnP);
            int changed = 0;
            // changed is incremented on each notification after this point; each of the two
            // RoundEnd calls below is expected to raise exactly one.
            dd.SubscribeToDiscoveryEvents(this, (s, e) => changed++);
            dd.RoundEnd();
            Assert.Same(b2, Assert.Single(dd.AllDevices));
            Assert.Equal(1, changed);
            // The selected 10.0.0.1 is gone, so the remaining device is selected.
            Assert.Same(b2, dd.CurrentDevice);
            Assert.True(b2.IsSelected);

            // A round that finds nothing empties the list and the selection.
            dd.RoundEnd();
            Assert.Empty(dd.AllDevices);
            Assert.Null(dd.CurrentDevice);
            Assert.Equal(2, changed);
        }
    }
}
