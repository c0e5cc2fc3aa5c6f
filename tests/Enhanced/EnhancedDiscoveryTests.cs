using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WDDeviceDiscovery;
using Xunit;

namespace Tests.Enhanced
{
    /// <summary>
    /// The Enhanced Discovery Engine through DeviceDiscovery, with the native engine stand-in
    /// (libApiWrapper.so) searching a fake SSDP responder on 127.0.0.1. Only one
    /// EnhancedDiscoveryEngine may exist per process, so the tests share one DeviceDiscovery and
    /// each runs a round of its own.
    /// </summary>
    public class EnhancedDiscoveryTests : IClassFixture<EnhancedDiscoveryTests.Fixture>
    {
        #region Fixture

        const int SsdpPort = 19015;
        const string MyCloudUrn = "urn:schemas-wd-com:device:WdNAS-DEV_0064:1";

        /// <summary>
        /// Runs one round at a time: DeviceDiscovery calls Start again when a round ends through
        /// OnDiscoveryFinished (ContinuousScanning); that call only clears Running.
        /// </summary>
        public class Rounds : DeviceDiscovery
        {
            public volatile bool Running;

            public Rounds(List<DiscoverableDevice> deviceTypes) : base(deviceTypes, true)
            {
            }

            public override void Start()
            {
                if (Running)
                {
                    Running = false;
                    return;
                }
                Running = true;
                base.Start();
            }
        }

        /// <summary>
        /// The shared DeviceDiscovery and a fake SSDP responder, which answers each M-SEARCH for
        /// My Cloud's URN once from every address in Answers, naming the protocol in X-PROTOCOL
        /// when one is given.
        /// </summary>
        public class Fixture : IDisposable
        {
            readonly UdpClient _ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, SsdpPort));

            public volatile KeyValuePair<string, string>[] Answers = new KeyValuePair<string, string>[0];
            public Rounds Discovery;

            public Fixture()
            {
                new Thread(Respond) { IsBackground = true }.Start();
                Environment.SetEnvironmentVariable("SSDP_ADDRESS", "127.0.0.1:" + SsdpPort);
                Discovery = new Rounds(new List<DiscoverableDevice>() { new MyBookLive(), new MyBookLiveDuo(), new MyCloud(), new MyCloudWiFi(), new MyCloudEX4() });
                Discovery.Logger = new global::TelroRel.Logger();
                Discovery.EnhancedDiscoveryEngineEnabled = true;
                Discovery.InitializeEngines(Path.GetTempPath(), Path.GetTempPath(), false);
            }

            void Respond()
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint searcher = null;
                        string search = Encoding.ASCII.GetString(_ssdp.Receive(ref searcher));
                        if (!search.StartsWith("M-SEARCH") || !search.Contains("\r\nST: " + MyCloudUrn + "\r\n"))
                            continue;
                        foreach (var answer in Answers)
                        {
                            string reply = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nLOCATION: http://" + answer.Key + ":80/upnp/nas.xml\r\nST: " + MyCloudUrn + "\r\nUSN: uuid:nas-" + answer.Key + "::" + MyCloudUrn + "\r\n" + (answer.Value == null ? "" : "X-PROTOCOL: " + answer.Value + "\r\n") + "\r\n";
                            byte[] bytes = Encoding.ASCII.GetBytes(reply);
                            using (var device = new UdpClient(new IPEndPoint(IPAddress.Parse(answer.Key), 0)))
                            {
                                device.Send(bytes, bytes.Length, searcher);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The socket was closed.
                }
            }

            public void Dispose()
            {
                Discovery.Stop();
                _ssdp.Close();
            }
        }

        readonly Fixture _fixture;

        public EnhancedDiscoveryTests(Fixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Starts the discovery, waits until the round has ended through OnDiscoveryFinished and
        /// returns the devices that round left.
        /// </summary>
        List<WDUPnP.Device> RunRound(params KeyValuePair<string, string>[] answers)
        {
            _fixture.Answers = answers;
            Rounds dd = _fixture.Discovery;
            dd.Start();
            Assert.True(SpinWait.SpinUntil(() => !dd.Running, 15000), "the round did not end through OnDiscoveryFinished");
            return dd.AvailableDevices.ToList();
        }

        #endregion

        #region Tests

        /// <summary>
        /// The engine reads the device's description at LOCATION and its REST system information
        /// from the stand-in device on 127.0.0.61.
        /// </summary>
        [Fact]
        public void StartFindsTheDeviceThroughTheNativeEngine()
        {
            string shareRoot = Path.Combine(Path.GetTempPath(), "ede-" + Guid.NewGuid().ToString("N"));
            using (global::StandIn.StandInDevice nas = new global::StandIn.StandInDevice("127.0.0.61", SsdpPort + 1, shareRoot, "data", "WDMyCloud", "Nas61"))
            {
                nas.Start();
                List<WDUPnP.Device> devices = RunRound(new KeyValuePair<string, string>("127.0.0.61", null));

                WDUPnP.Device device = Assert.Single(devices);
                Assert.Equal("127.0.0.61", device.IP);
                Assert.True(device.FoundByUPnP);
                Assert.Equal("sq", device.ModelNumber);
                Assert.Equal("uuid:nas-127.0.0.61", device.UDN);
                Assert.Equal(MyCloudUrn, device.Type);
                Assert.Equal("http://127.0.0.61:80/upnp/nas.xml", device.DocumentURL);
                Assert.Equal(new[] { "Nas61", nas.SerialNumber, nas.ModelDescription, nas.MacAddress, nas.BaseUrl + "/" },
                    new[] { device.FriendlyName, device.SerialNumber, device.ModelDescription, device.MacAddress, device.PresentationURL });
                Assert.False(string.IsNullOrEmpty(device.Manufacturer));
                Assert.False(device.RESTFailed);
                Assert.Equal("EDE 1.0.0.0", _fixture.Discovery.DiscoveryEngineVersion);
            }
            Directory.Delete(shareRoot, true);
        }

        [Fact]
        public void NativeProtocolMapsToHowTheDeviceWasFound()
        {
            List<WDUPnP.Device> devices = RunRound(
                new KeyValuePair<string, string>("127.0.0.62", "upnp"),
                new KeyValuePair<string, string>("127.0.0.63", "REST"),
                new KeyValuePair<string, string>("127.0.0.64", "HNAP"),
                new KeyValuePair<string, string>("127.0.0.65", "LLTD"));

            Func<string, string> found = ip =>
            {
                WDUPnP.Device d = devices.Single(x => x.IP == ip);
                return (d.FoundByUPnP ? "UPnP" : "") + (d.FoundByHTTP ? "HTTP" : "") + (d.FoundByHNAP ? "HNAP" : "");
            };
            Assert.Equal(4, devices.Count);
            Assert.True(devices.All(d => d.RESTFailed));
            Assert.Equal("UPnP", found("127.0.0.62"));
            Assert.Equal("HTTP", found("127.0.0.63"));
            Assert.Equal("HNAP", found("127.0.0.64"));
            Assert.Equal("", found("127.0.0.65"));
        }

        #endregion
    }
}
