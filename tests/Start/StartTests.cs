/*
 * Runs the program's start path against a device served on 127.0.0.1. It scans, analyzes the scan
 * file, then builds and runs the device tests, checking what each step writes to the log folder
 * and the summary. Each test has its own temp folder; the constructor starts the device, and
 * Dispose stops it and deletes the folder. StartResultsTests covers two steps that need no device:
 * reading device types from a scan file and working out ping throughput.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using WDDeviceDiscovery;
using WDNetAnalyzer;
using WDNetAnalyzer.DeviceTests;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The program's start as WDNetAnalyzer.Program.Main joins it, against the stand-in device on 127.0.0.1
    /// (SSDP and PingRest addresses from Tests.dll.config).
    /// </summary>
    public class StartTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        readonly StandInDevice _device;

        public StartTests()
        {
            // 1900 is the standard SSDP port, the one discovery sends to.
            _device = new StandInDevice("127.0.0.1", 1900, "/tmp/wdnas-tests/shares", "data", "WDMyCloud", "StartNas");
            _device.Start();
        }

        public void Dispose()
        {
            _device.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ScanAnalyzeAndTest_ReportTheStandInDeviceAndWriteTheSummary()
        {
            string logFolder = Path.Combine(_folder, "logs");
            var logger = new global::TelroRel.Logger(global::TelroRel.LogType.TXT, "Tests", "Start", "start.txt", logFolder);
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;

            DeviceDiscovery discovery = WDNetAnalyzer.Program.Scan(appFolder, logFolder, logger);
            // Single fails unless the scan wrote exactly one Scan_ file.
            string scanFile = Directory.GetFiles(logFolder, "Scan_*.xml").Single();
            ScanAnalyzer analyzer = WDNetAnalyzer.Program.Analyze(scanFile);

            Assert.Equal("127.0.0.1", discovery.CurrentDevice.IP);
            Assert.Contains(analyzer.ScanResults.Devices, d => (string)d.IpAddress == "127.0.0.1" && d.HostName == "StartNas");
            // The report and results files share the scan file's name. For example, Scan_X.xml
            // gives Report_X.txt and Results_X.xml.
            Assert.Contains("127.0.0.1", File.ReadAllText(scanFile.Replace("Scan_", "Report_").Replace(".xml", ".txt")));
            Assert.True(File.Exists(scanFile.Replace("Scan_", "Results_")));

            WDNetAnalyzer.DeviceTests.Tests tests = WDNetAnalyzer.Program.CreateTests("127.0.0.1", discovery.CurrentDevice, appFolder, _folder, logger);
            WDNetAnalyzer.Program.RunDeviceTests(tests, discovery);
            // Discovery keeps running while the device tests run, and is stopped only afterwards.
            discovery.Stop();

            var summary = ((TestInformation)tests.TestInformation).ResultsSummary;
            Assert.True(summary.SystemInformation.Passed);
            Assert.True(summary.DuplicateName.Passed);
            Assert.True(summary.FileCopy.ToDetails.Compared);
            // Each run writes exactly one Tests_ file.
            Assert.Single(Directory.GetFiles(logFolder, "Tests_*.xml"));
        }
    }

    /// <summary>
    /// Steps of the start that read or compute without a device: the scan file and the ping results.
    /// </summary>
    public class StartResultsTests
    {
        [Fact]
        public void ScanFileWithAnEmptyOrUnregisteredDeviceTypeReadsItAsUnknown()
        {
            string scanFile = Path.GetTempFileName();
            // The first device's type is not a registered one and the second's is empty. Both are
            // expected to read as Unknown.
            File.WriteAllText(scanFile, "<WdNetScanResults><Device><DeviceType>network drive</DeviceType></Device><Device><DeviceType /></Device></WdNetScanResults>");

            var devices = WDNetAnalyzer.Scan.Results.FromXmlFile(scanFile).Devices;
            File.Delete(scanFile);

            Assert.Equal(new[] { "Unknown", "Unknown" }, devices.Select(d => (string)d.DeviceType));
        }

        [Fact]
        public void PingThroughputComesFromTheRoundTripTimes()
        {
            var data = new WDNetAnalyzer.DeviceTests.Results.Ping.Data();

            new TimedPing().LogTwoRepliesOf500Milliseconds(data);

            Assert.Equal(2.0, data.AverageRoundTripSpeed);
        }

        /// <summary>
        /// PingTest logging two replies of 1 MB that took 500 ms each.
        /// </summary>
        class TimedPing : PingTest
        {
            public void LogTwoRepliesOf500Milliseconds(WDNetAnalyzer.DeviceTests.Results.Ping.Data data)
            {
                TestInformation = new TestInformation { Logger = new global::TelroRel.Logger(global::TelroRel.LogType.NULL) };
                // Two pings of 1024*1024 bytes, 1000 ms in all, so 500 ms each. The test expects
                // these to give an average of 2.0.
                Data = new byte[1024 * 1024];
                PingCount = SuccessCount = 2;
                TotalMilliseconds = 1000;
                LogResults("127.0.0.1", data);
            }
        }
    }
}
