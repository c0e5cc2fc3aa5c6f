/*
 * Filled by MapShareTest: ShareFolder first, MappedDrive and Passed only on success.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class MapShare
    {
        public bool Passed { get; set; }

        public string MappedDrive { get; set; }

        public string ShareFolder { get; set; }
    }
}
