/*
 * File copy results for two directions, ToDetails and FromDetails, both created by the
 * constructor; Details records pass, whether contents were compared, and both paths.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class FileCopy
    {
        public FileCopy()
        {
            ToDetails = new Details();
            FromDetails = new Details();
        }
        public Details ToDetails { get; set; }
        public Details FromDetails { get; set; }

        public class Details
        {
            public bool Passed { get; set; }
            public bool Compared { get; set; }
            public string Source { get; set; }
            public string Destination { get; set; }
        }
    }
}
