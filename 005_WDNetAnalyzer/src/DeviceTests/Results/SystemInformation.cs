/*
 * Pass flag that SystemInformationTest sets after fetching the device's system information.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class SystemInformation
    {
        public bool Passed { get; set; }
    }
}
