/*
 * Holds only whether the Wd2Go access check passed.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class Wd2GoAccess
    {
        public bool Passed { get; set; }
    }
}
