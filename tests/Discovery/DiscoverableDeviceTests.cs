/*
 * Checks the fixed description that each DiscoverableDevice model supplies and the URLs it builds
 * from settable parts. The table test puts each model's properties in one object array, so a
 * mismatch shows the whole row at once. The link test first reads the defaults, then sets
 * OLCServer and CultureName and reads the derived URLs again.
 */
using System;
using WDDeviceDiscovery;
using Xunit;

namespace Tests.Discovery
{
    public class DiscoverableDeviceTests
    {
        [Fact]
        public void EachModelNamesItsProductUrnShortNameAndFirmwareMinimum()
        {
            // Columns: instance, enum, display name, model number, model name, UPnP type, short
            // name, and the minimum firmware as a string. The last column is null for MyCloud and
            // MyCloudWiFi, which report that no minimum is required.
            var expected = new object[][]
            {
                new object[] { new MyBookLive(), eDeviceModels.MyBookLive, "My Book Live", "AP1NC", "MyBookLive", "urn:schemas-upnp-org:device:WdNAS:1", "mbl", "2.32.0.0" },
                new object[] { new MyBookLiveDuo(), eDeviceModels.MyBookLiveDuo, "My Book Live Duo", "AP2NC", "MyBookLiveDuo", "urn:schemas-upnp-org:device:WdNAS-AP2NC:1", "mbld", "2.32.0.0" },
                new object[] { new MyCloud(), eDeviceModels.MyCloud, "DALMEVIA My Cloud", "sq", "WDMyCloud", "urn:schemas-wd-com:device:WdNAS-DEV_0064:1", "mc", null },
                new object[] { new MyCloudWiFi(), eDeviceModels.MyCloudWiFi, "My Cloud WiFi", "sqwifi", "WDMyCloudWiFi", "urn:schemas-wd-com:device:WdNAS-DEV_0067:1", "mcw", null },
                new object[] { new MyCloudEX4(), eDeviceModels.MyCloudEX4, "My Cloud EX4", "LT4A", "WDMyCloudEX4", "urn:schemas-wd-com:device:WdNAS-DEV_0083:1", "mcp4", "1.0.0.0" },
            };

            foreach (object[] row in expected)
            {
                var device = (DiscoverableDevice)row[0];
                // Built in the same shape as the expected row so Assert.Equal compares it element
                // by element. The first element is the same instance as row[0], so it always
                // matches.
                var actual = new object[] { device, device.Model, device.Name, device.ModelNumber, device.ModelName, device.UPnPDisoveryUri, device.ShortName,
                                            device.IsMinimumFirmwareVersionRequired ? device.MinimumFirmwareVersionRequired.ToString() : null };
                Assert.Equal(row, actual);
                // The flag must be true for exactly the two My Book Live models and false for the
                // other three.
                Assert.Equal(device.Model == eDeviceModels.MyBookLive || device.Model == eDeviceModels.MyBookLiveDuo, device.IsMyBookLiveOrMyBookLiveDuo);
            }
            Assert.Equal(new Version("0.0.0.0"), new MyCloud().MinimumFirmwareVersionRequired);
        }

        [Fact]
        public void LinksAreBuiltFromOlcServerShortNameAndCultureName()
        {
            var device = new MyCloudEX4();
            // With no OLCServer or CultureName set, the defaults give setup.example and en-US.
            Assert.Equal("http://setup.example/?mod=product&device=mcp4&language=en-US", device.OnlineLearningCenterURL);

            device.OLCServer = "http://olc.test";
            device.CultureName = "de-DE";
            Assert.Equal("http://olc.test/?mod=product&device=mcp4&language=de-DE", device.OnlineLearningCenterURL);
            Assert.Equal("http://olc.test/?mod=download&device=mcp4&language=de-DE", device.WDSoftwareURL);
            Assert.Equal(device.WDSoftwareURL, device.DownloadWDSoftwareURL);
            // UploadContent is the only link here without a language parameter, so a change to
            // CultureName does not alter it.
            Assert.Equal("http://olc.test/?mod=faqs&faq=uploadMedia&device=mcp4", device.UploadContent);
            Assert.Equal("http://olc.test/?mod=faqs&faq=backItUp&device=mcp4&language=de-DE", device.BackUpMyFilesURL);
            Assert.Equal("http://olc.test/?mod=faqs&faq=accessContent&device=mcp4&language=de-DE", device.AccessMobileURL);
        }
    }
}
