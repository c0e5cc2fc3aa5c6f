/*
 * Main runs everything in one sequence and keeps one DeviceDiscovery object alive throughout. It
 * notes the Scan_*.xml logs already present, runs Scan, and picks this run's log by difference.
 * Analyze names the Results_ and Report_ files after that log. CreateTests fills ITestInformation
 * from the chosen device and the settings. RunDeviceTests gathers failures and offers their
 * resolvers, and Resolve may restart the discovery, so Stop is called only after the tests.
 * GetPath, GetBool and GetInt read appSettings afresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using MiveTro;
using TelroRel;
using WDDeviceDiscovery;
using WDNetAnalyzer.DeviceTests;
using WDNetAnalyzer.Output;

namespace WDNetAnalyzer
{
    /// <summary>
    /// The program's start: scans the network for the supported devices and writes the scan log,
    /// analyzes it into the results XML and the text report, then runs the device tests against the
    /// selected device (the first one found, or the IP address given as the first argument).
    /// Every setting comes from the appSettings of WDNetAnalyzer.exe.config.
    /// </summary>
    public class Program
    {
        #region Properties

        /// <summary>
        /// The NameValueCollection indexer returns null for a key that is missing, which the
        /// helpers below turn into defaults.
        /// </summary>
        protected static NameValueCollection Settings { get { return ConfigurationManager.AppSettings; } }

        #endregion

        #region Methods

        public static int Main(string[] args)
        {
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            // When ScanXmlPath is empty or missing, logs go under the application folder itself; a
            // rooted setting is used as is because Path.Combine keeps a rooted second path.
            string scanXmlPath = GetPath(appFolder, "ScanXmlPath", appFolder);
            string logFolder = Path.Combine(scanXmlPath, "logs");
            Logger logger = new Logger();
            Directory.CreateDirectory(logFolder);
            // Taken before the scan so that WaitForScanLogFile can tell the log of this run from
            // older ones; taking it later would let the new log hide among them.
            string[] earlierScans = Directory.GetFiles(logFolder, "Scan_*.xml");

            DeviceDiscovery deviceDiscovery = Scan(appFolder, logFolder, logger);
            Console.WriteLine("Devices found:");
            Console.Write(deviceDiscovery.AvailableDevicesAsString);

            string scanFile = WaitForScanLogFile(logFolder, earlierScans);
            Console.WriteLine("Scan log: " + scanFile);
            // A scan with no device reads back with no device list under mono; there is nothing
            // to analyze or test then.
            if (deviceDiscovery.AllDevices.Count == 0)
            {
                Console.WriteLine("No devices found.");
                return 1;
            }
            Analyze(scanFile);

            // With an argument, device is the found device whose IP equals the text exactly, or
            // null if none matches; the tests still run against the given address.
            WDUPnP.Device device = args.Length > 0
                ? deviceDiscovery.AllDevices.Find(d => d.IP == args[0])
                : deviceDiscovery.CurrentDevice;
            string ipAddress = args.Length > 0 ? args[0] : device.IP;

            // The tests run before Stop because a duplicate name resolver restarts this same
            // discovery to watch for the renamed device.
            RunDeviceTests(CreateTests(ipAddress, device, appFolder, scanXmlPath, logger), deviceDiscovery);
            deviceDiscovery.Stop();
            return 0;
        }

        /// <summary>
        /// Runs one discovery round with the engines the settings enable. The scan log is written
        /// by ScanLogGenerator when the round's end changes the device list, and here otherwise.
        /// </summary>
        public static DeviceDiscovery Scan(string appFolder, string logFolder, Logger logger)
        {
            // These are fresh instances of the same five types that DeviceModels lists as known
            // models.
            List<DiscoverableDevice> deviceTypes = new List<DiscoverableDevice>
            {
                new MyBookLive(), new MyBookLiveDuo(), new MyCloud(), new MyCloudWiFi(), new MyCloudEX4()
            };
            DeviceDiscovery deviceDiscovery = new DeviceDiscovery(deviceTypes, false);
            deviceDiscovery.Logger = logger;
            deviceDiscovery.EnhancedDiscoveryEngineEnabled = GetBool("EnhancedDiscoveryEngineEnabled");
            deviceDiscovery.WDUPnPDiscoveryEngineEnabled = GetBool("WDUPnPDiscoveryEngineEnabled");
            deviceDiscovery.PingRestDiscoveryEngineEnabled = GetBool("PingRestDiscoveryEngineEnabled");
            deviceDiscovery.InitializeEngines(appFolder, logFolder, GetBool("LogDiscoveryEvents"));

            // The generator and the Changed handler are both set up before Start, so no event of
            // the round is missed.
            ScanLogGenerator scanLogGenerator = new ScanLogGenerator(logFolder, deviceDiscovery);
            bool changedAtRoundEnd = false;
            // Only a Changed raised once IsScanning is false counts, and |= keeps the flag true
            // once set; changes raised during the scan leave it false.
            deviceDiscovery.Changed += (sender, e) => changedAtRoundEnd |= !deviceDiscovery.IsScanning;

            Console.WriteLine("Scanning with " + deviceDiscovery.DiscoveryEngineVersion);
            deviceDiscovery.Start();
            // Polls every 250 ms with no upper limit, so a round that never ends keeps the program
            // here.
            while (deviceDiscovery.IsScanning)
            {
                Thread.Sleep(250);
            }

            // Writing the log here when the round's end brought no change ensures that each run
            // leaves a new Scan_ file for WaitForScanLogFile to find.
            if (!changedAtRoundEnd)
            {
                scanLogGenerator.WriteScanLogFile(deviceDiscovery);
            }
            return deviceDiscovery;
        }

        /// <summary>
        /// Reads the scan log and writes the analyzed results and the text report beside it.
        /// </summary>
        public static ScanAnalyzer Analyze(string scanFile)
        {
            ScanAnalyzer scanAnalyzer = new ScanAnalyzer();
            scanAnalyzer.ReadScanResults(scanFile);

            string folder = Path.GetDirectoryName(scanFile);
            // Example: Scan_ABC.xml gives the stamp ABC, so the outputs are Results_ABC.xml and
            // Report_ABC.txt beside it; the Scan_ prefix is guaranteed by the search pattern that
            // found the file.
            string stamp = Path.GetFileNameWithoutExtension(scanFile).Substring("Scan_".Length);
            string resultsFile = Path.Combine(folder, "Results_" + stamp + ".xml");
            string reportFile = Path.Combine(folder, "Report_" + stamp + ".txt");
            new ResultsXmlWriter(resultsFile).Write(scanAnalyzer.ScanResults);
            new ScanLogWriter(reportFile).Write(scanAnalyzer.ScanResults);
            Console.WriteLine("Results: " + resultsFile);
            Console.WriteLine("Report: " + reportFile);
            Console.Write(File.ReadAllText(reportFile));
            return scanAnalyzer;
        }

        /// <summary>
        /// Every device test, in an order that feeds each one what it reads, with the test
        /// information filled from the device and the settings.
        /// </summary>
        public static Tests CreateTests(string ipAddress, WDUPnP.Device device, string appFolder, string scanXmlPath, Logger logger)
        {
            List<ITest> testList = new List<ITest>
            {
                Tests.SystemInformationTest, Tests.ConnectionTest, Tests.PingTest, Tests.DuplicateNameTest,
                Tests.EnumerateSharesTest, Tests.MapShareTest, Tests.FileCopyTest, Tests.StreamDlnaVideoTest,
                Tests.WD2GoAccessTest, Tests.LocalFileWriteReadTest, Tests.LargeFileWriteReadTest,
                Tests.SmallFileWriteReadTest, Tests.Cleanup
            };
            // Every test is enabled here whatever its IsEnabled was before.
            testList.ForEach(t => t.IsEnabled = true);

            Tests tests = new Tests(testList);
            ITestInformation info = tests.TestInformation;
            info.IpAddress = ipAddress;
            // device is null when the argument matched no found device; host name, serial number
            // and model are then left unset.
            if (device != null)
            {
                info.HostName = device.FriendlyName;
                info.SerialNumber = device.SerialNumber;
                info.DeviceModelName = device.ModelName;
            }
            info.AppFolder = appFolder;
            info.ScanXmlPath = scanXmlPath;
            info.Logger = logger;
            // Null when the setting is empty; otherwise the path is resolved against the
            // application folder.
            info.SampleVideoFilepath = GetPath(appFolder, "SampleVideoFilepath", null);
            info.SampleVideoTitle = Settings["SampleVideoTitle"];
            // The setting is a format string whose {0} becomes the device address; string.Format
            // throws when the setting is missing.
            info.PublicShareDirectory = string.Format(Settings["PublicShareDirectory"], ipAddress);
            info.TwonkyDlnaFolder1 = Settings["TwonkyDlnaFolder1"];
            info.TwonkyDlnaFolder2 = Settings["TwonkyDlnaFolder2"];
            info.AccessDlnaFolder1 = Settings["AccessDlnaFolder1"];
            info.AccessDlnaFolder2 = Settings["AccessDlnaFolder2"];
            info.MediaServerFinderTimeout = GetInt("MediaServerFinderTimeout");
            info.MediaServerIndexerTimeout = GetInt("MediaServerIndexerTimeout");
            info.ScanFileTimeout = GetInt("ScanFileTimeout");
            info.RenameDeviceTimeout = GetInt("RenameDeviceTimeout");
            info.AdminUserName = Settings["AdminUserName"];
            info.Password = Settings["Password"];
            info.PerformanceFilename = Settings["PerformanceFilename"];
            info.PerformanceLargeFileChunkSize = GetInt("PerformanceLargeFileChunkSize");
            info.PerformanceCopyMilliseconds = GetInt("PerformanceCopyMilliseconds");
            info.PerformanceSmallFileSize = GetInt("PerformanceSmallFileSize");
            info.PingCount = GetInt("PingCount");
            info.PingTimeout = GetInt("PingTimeout");
            info.PingBufferSize = GetInt("PingBufferSize");
            info.CanFragmentPing = GetBool("CanFragmentPing");
            info.Orion = Orion.Create(ipAddress);
            return tests;
        }

        /// <summary>
        /// Runs the prerequisites and the tests, printing each outcome, writes the performance
        /// summary, then offers the resolver of each failed test that carries one.
        /// </summary>
        public static void RunDeviceTests(Tests tests, DeviceDiscovery deviceDiscovery)
        {
            // Failures are gathered during the run and resolved only after every test and the
            // summary are done, so no prompt interrupts the tests.
            List<ITestFailure> failures = new List<ITestFailure>();
            tests.TestStartingEvent += test => Console.WriteLine("Starting " + test.GetType().Name);
            tests.TestPassedEvent += test => Console.WriteLine("Passed   " + test.GetType().Name);
            tests.TestFailedEvent += failure =>
            {
                failures.Add(failure);
                Console.WriteLine("Failed   " + failure.Test.GetType().Name + ": " + failure.Exception.Message);
            };

            tests.RunPrerequisites();
            tests.Execute();
            tests.WritePerformanceSummary();
            Console.WriteLine("Test summary written beside " + tests.TestInformation.Logger.LogFilePath);

            // Failures are handled in the order they were raised, skipping those whose test has no
            // resolver.
            foreach (ITestFailure failure in failures.Where(f => f.Test.Resolver != null))
            {
                Resolve(failure.Test.Resolver, deviceDiscovery);
            }
        }

        /// <summary>
        /// Asks on standard input before applying a resolver. The duplicate name resolver watches a
        /// running discovery for the renamed device.
        /// </summary>
        public static void Resolve(IResolver resolver, DeviceDiscovery deviceDiscovery)
        {
            // Null for any other resolver type, which gets the generic question and no discovery.
            DuplicateNameResolver duplicateNameResolver = resolver as DuplicateNameResolver;
            string question = duplicateNameResolver != null
                ? string.Format("Rename {0} to {1}? [y/N] ", duplicateNameResolver.OriginalHostName, duplicateNameResolver.SuggestedHostName)
                : "Apply " + resolver.GetType().Name + "? [y/N] ";
            Console.Write(question);
            string answer = Console.ReadLine();
            // ReadLine returns null at the end of input, which counts as no; otherwise any answer
            // starting with y or Y after trimming counts as yes, for example " yes".
            if (answer == null || !answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (duplicateNameResolver != null)
            {
                // The discovery is handed over and switched to continuous scanning before Resolve,
                // so the resolver can see the device reappear under its new name.
                duplicateNameResolver.DeviceDiscovery = deviceDiscovery;
                deviceDiscovery.ContinuousScanning = true;
                deviceDiscovery.Start();
            }
            resolver.Resolve();

            if (duplicateNameResolver != null)
            {
                // RenamedDevice is read only when TimedOut is false.
                Console.WriteLine(duplicateNameResolver.TimedOut
                    ? "Timed out waiting for the device under its new name."
                    : string.Format("Renamed device: {0} ({1})", duplicateNameResolver.RenamedDevice.FriendlyName, duplicateNameResolver.RenamedDevice.IP));
            }
        }

        /// <summary>
        /// The scan log this run wrote, waiting up to ScanFileTimeout seconds for it.
        /// </summary>
        protected static string WaitForScanLogFile(string logFolder, string[] earlierScans)
        {
            // The deadline is fixed once; with ScanFileTimeout 0 or missing, the do-while still
            // looks exactly once before throwing.
            DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(GetInt("ScanFileTimeout"));
            do
            {
                // Except drops every log that existed before the scan; among several new ones the
                // last in the order GetFiles returns is taken.
                string newest = Directory.GetFiles(logFolder, "Scan_*.xml").Except(earlierScans).LastOrDefault();
                if (newest != null)
                {
                    return newest;
                }
                Thread.Sleep(250);
            }
            while (DateTime.Now < timeout);
            // Nothing in Main catches this, so the run ends with the exception.
            throw new TimeoutException("No scan log written in " + logFolder);
        }

        protected static string GetPath(string appFolder, string key, string defaultPath)
        {
            string path = Settings[key];
            return string.IsNullOrEmpty(path) ? defaultPath : Path.Combine(appFolder, path);
        }

        protected static bool GetBool(string key)
        {
            // Accepts "true" or "false" in any case; a missing key gives false and any other text
            // throws FormatException.
            return Convert.ToBoolean(Settings[key]);
        }

        protected static int GetInt(string key)
        {
            // A missing key gives 0; text that is not a whole number throws FormatException.
            return Convert.ToInt32(Settings[key]);
        }

        #endregion
    }
}
