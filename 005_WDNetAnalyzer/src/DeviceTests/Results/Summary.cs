/*
 * Gathers each test's result object. TestInformation creates this with every property null, and
 * tests such as MapShareTest and PingTest assign a new object to their own property in Execute.
 * The three FileWriteRead slots keep the large, small and local runs apart.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class Summary
    {
        public SystemInformation SystemInformation { get; set; }
        public FileCopy FileCopy { get; set; }
        public EnumerateShares EnumerateShares { get; set; }
        public MapShare MapShare { get; set; }
        public StreamDlnaVideo StreamDlnaVideo { get; set; }
        public DuplicateName DuplicateName { get; set; }
        public Wd2GoAccess Wd2GoAccess { get; set; }

        public FileWriteRead LargeFileWriteRead { get; set; }
        public FileWriteRead SmallFileWriteRead { get; set; }
        public FileWriteRead LocalFileWriteRead { get; set; }
        public Ping Ping { get; set; }
        public Connection Connection { get; set; }

        public Performance Performance { get; set; }
    }
}
