/*
 * Integration tests that run the real discovery engines against FakeNas, a local SSDP and HTTP
 * responder. The DeviceDiscovery is set up as the program sets it up: all five model types, a
 * logger, the chosen engines enabled, then InitializeEngines. RunRound starts one round, polls
 * IsScanning for up to 30 seconds, then waits a little longer so round-end processing can finish
 * before the assertions read the list. A round run after the FakeNas is disposed gets no answers,
 * which is how the tests check that devices are dropped. PingRest tests repeat rounds up to three
 * times, because an early round can miss the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WDDeviceDiscovery;
using Xunit;

namespace Tests.Discovery
{
    /// <summary>
    /// The discovery engines against the fake NAS on this machine, through DeviceDiscovery as the
    /// program sets it up.
    /// </summary>
    public class DiscoveryEngineTests
    {
        /// <summary>
        /// All five models are included, so FakeNas's WdNAS type is among the types searched for.
        /// </summary>
        static List<DiscoverableDevice> FiveTypes()
        {
            return new List<DiscoverableDevice>() { new MyBookLive(), new MyBookLiveDuo(), new MyCloud(), new MyCloudWiFi(), new MyCloudEX4() };
        }

        static DeviceDiscovery Create(bool upnp, bool pingRest)
        {
            DeviceDiscovery dd = new DeviceDiscovery(FiveTypes(), false)
            {
                Logger = new global::TelroRel.Logger(),
                WDUPnPDiscoveryEngineEnabled = upnp,
                PingRestDiscoveryEngineEnabled = pingRest,
            };
            // This runs inside Create, so every test has initialized engines before its first
            // Start.
            dd.InitializeEngines(Path.GetTempPath(), Path.GetTempPath(), false);
            return dd;
        }

        /// <summary>
        /// One round: Start, then wait until no engine is scanning and the round end has run.
        /// </summary>
        static void RunRound(DeviceDiscovery dd)
        {
            dd.Start();
            Stopwatch watch = Stopwatch.StartNew();
            // Polling every 50 ms with a 30-second cap means a round that never ends fails the
            // assertion below instead of blocking the test run.
            while (dd.IsScanning && watch.ElapsedMilliseconds < 30000)
                Thread.Sleep(50);
            Assert.False(dd.IsScanning, "round did not end");
            // IsScanning can turn false before the round end has updated the device list; this
            // pause gives that processing time to finish.
            Thread.Sleep(300);
        }

        [Fact]
        public void BothEnginesFindTheDeviceOnceSelectItAndDropItWhenItStopsAnswering()
        {
            // The working directory is process-wide, so the finally block restores it even when an
            // assertion fails.
            string cwd = Environment.CurrentDirectory;
            try
            {
                // The engines read their libraries' versions from files; run from another folder.
                Environment.CurrentDirectory = Path.GetTempPath();
                DeviceDiscovery dd = Create(true, true);
                string ip;
                // The fake NAS is disposed right after the first round, so the second RunRound
                // finds nothing.
                using (FakeNas nas = new FakeNas())
                {
                    ip = nas.Ip;
                    RunRound(dd);
                }

                WDUPnP.Device device = Assert.Single(dd.AllDevices);
                Assert.Equal(ip, device.IP);
                Assert.True(device.FoundByUPnP);
                Assert.True(device.FoundByHTTP);
                Assert.Same(device, dd.CurrentDevice);
                Assert.True(device.IsSelected);
                // With both engines enabled, the version string names WDUPnP first and PingRest
                // second, each with a four-part version.
                Assert.Matches(@"^WDUPnP \d+\.\d+\.\d+\.\d+, PingRest \d+\.\d+\.\d+\.\d+$", dd.DiscoveryEngineVersion);

                RunRound(dd);
                Assert.Empty(dd.AllDevices);
                Assert.Null(dd.CurrentDevice);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void UPnPEngineMapsTheDescriptionOfIncludedTypesOnly()
        {
            DeviceDiscovery dd = Create(true, false);
            using (FakeNas nas = new FakeNas())
            {
                RunRound(dd);
                // FakeNas also announces a MediaServer location; Single shows it was left out and
                // that the UPnP and HTTP reports merged into one device.
                WDUPnP.Device d = Assert.Single(dd.AllDevices);
                Assert.Equal(nas.Ip, d.IP);
                Assert.Equal(FakeNas.Name, d.FriendlyName);
                Assert.Equal("MyBookLive", d.ModelName);
                Assert.Equal("AP1NC", d.ModelNumber);
                Assert.Equal(FakeNas.Serial, d.SerialNumber);
                Assert.Equal(FakeNas.Udn, d.UDN);
                Assert.Equal(FakeNas.UPnPType, d.Type);
                Assert.Equal("Contoso Drives", d.Manufacturer);
                Assert.Equal("http://vendor.example", d.ManufacturerURL);
                Assert.Equal("http://vendor.example/model", d.ModelURL);
                Assert.Equal("/UI/", d.PresentationURL);
                // The test expects FoundByHTTP to be true even though only the UPnP engine is
                // enabled.
                Assert.True(d.FoundByUPnP && d.FoundByHTTP && !d.RESTFailed);
                Assert.True(DeviceModels.IsKnownDeviceModel(d.ModelName));
            }
        }

        [Fact]
        public void PingRestRoundEndsWhenRefreshThrows()
        {
            DeviceDiscovery dd = Create(false, true);
            // A subscriber that fails while the round runs makes the engine's Refresh throw.
            dd.SubscribeToDiscoveryEvents(this, (s, e) => { if (dd.IsScanning) throw new InvalidOperationException(); });
            using (FakeNas nas = new FakeNas())
            {
                // The loop stops as soon as a device appears. Single then shows that rounds kept
                // ending and finding the device even though the subscriber threw during them.
                for (int round = 0; round < 3 && dd.AllDevices.Count == 0; round++)
                    RunRound(dd);
                Assert.Single(dd.AllDevices);
            }
        }

        [Fact]
        public void PingRestEngineMapsTheSystemInformation()
        {
            DeviceDiscovery dd = Create(false, true);
            using (FakeNas nas = new FakeNas())
            {
                // The engine's REST timeout starts at 100 ms and grows each round.
                for (int round = 0; round < 3 && dd.AllDevices.Count == 0; round++)
                    RunRound(dd);
                WDUPnP.Device d = Assert.Single(dd.AllDevices);
                Assert.Equal(nas.Ip, d.IP);
                Assert.Equal(FakeNas.Name, d.FriendlyName);
                Assert.Equal(FakeNas.Serial, d.SerialNumber);
                Assert.Equal("AP1NC", d.ModelNumber);
                Assert.Equal("Contoso Drives", d.Manufacturer);
                Assert.Equal(FakeNas.Mac, d.MacAddress);
                Assert.Equal("", d.UDN);
                Assert.Equal("http://" + nas.Ip, d.PresentationURL);
                Assert.Equal("http://" + nas.Ip, d.DocumentURL);
                Assert.True(d.FoundByHTTP && !d.FoundByUPnP && !d.RESTFailed);
            }
        }
    }
}
