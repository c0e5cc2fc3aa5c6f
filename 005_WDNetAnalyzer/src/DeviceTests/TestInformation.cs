/*
 * Carries settings and shared state through the device tests. The constructor creates an empty
 * Summary, and each test casts its ITestInformation back to this class to read settings and write
 * results.
 */
using WDNetAnalyzer.DeviceTests.Results;
using TelroRel;
using MiveTro;

namespace WDNetAnalyzer.DeviceTests
{
    public class TestInformation : ITestInformation
    {
        public TestInformation()
        {
            ResultsSummary = new Summary();
        }

        public Summary ResultsSummary { get; set; }
        public string IpAddress { get; set; }
        public string HostName { get; set; }
        public string SerialNumber { get; set; }
        public string SampleVideoFilepath { get; set; }
        public string DestinationFilename { get; set; }
        /// <summary>
        /// Internal setters limit writes to this assembly; MapShareTest sets ShareWasMapped and
        /// MappedDrive this way.
        /// </summary>
        public string DestinationFilepath { get; internal set; }
        public string DestinationFilepath2 { get; internal set; }
        public string PublicShareDirectory { get; set; }
        public string TwonkyDlnaFolder1 { get; set; }
        public string TwonkyDlnaFolder2 { get; set; }
        public string AccessDlnaFolder1 { get; set; }
        public string AccessDlnaFolder2 { get; set; }
        public string SampleVideoTitle { get; set; }
        /// <summary>
        /// Passed to Task.Wait(int), so it is in milliseconds.
        /// </summary>
        public int MediaServerFinderTimeout { get; set; }
        /// <summary>
        /// Number of one-second polls GetMediaFileUri makes for each folder layout.
        /// </summary>
        public int MediaServerIndexerTimeout { get; set; }
        public int ScanFileTimeout { get; set; }
        public int RenameDeviceTimeout { get; set; }
        public bool ShareWasMapped { get; internal set; }
        public string MappedDrive { get; internal set; }
        public string ScanXmlPath { get; set; }
        public string AuthenticationCode { get; set; }
        public string DeviceModelName { get; set; }
        public string AppFolder { get; set; }
        public Logger Logger { get; set; }
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public Orion Orion { get; set; }
        public string PerformanceFilename { get; set; }
        public int PerformanceLargeFileChunkSize { get; set; }
        public int PerformanceCopyMilliseconds { get; set; }
        /// <summary>
        /// Used as the single chunk size for each small file.
        /// </summary>
        public int PerformanceSmallFileSize { get; set; }
        public WDNetAnalyzer.Scan.Results ScanResults { get; set; }
        /// <summary>
        /// Pings sent to each target, each followed by a 100 ms pause.
        /// </summary>
        public int PingCount { get; set; }
        /// <summary>
        /// Passed to Ping.Send as the reply timeout in milliseconds.
        /// </summary>
        public int PingTimeout { get; set; }
        /// <summary>
        /// Payload bytes per ping; also the byte count in the throughput figure.
        /// </summary>
        public int PingBufferSize { get; set; }
        /// <summary>
        /// Inverted into PingOptions.DontFragment.
        /// </summary>
        public bool CanFragmentPing { get; set; }
    }
}
