/*
 * Holds the duplicate-name check outcome and the host name it recorded.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class DuplicateName
    {
        public bool Passed { get; set; }
        public string HostName { get; set; }
    }
}
