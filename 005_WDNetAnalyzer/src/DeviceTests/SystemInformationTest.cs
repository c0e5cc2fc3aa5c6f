using WDNetAnalyzer.DeviceTests.Results;

namespace WDNetAnalyzer.DeviceTests
{
    /// <summary>
    /// Fetches device system information. The test passes whenever that fetch does not throw.
    /// </summary>
    public class SystemInformationTest : BaseTest
    {
        public override void Execute(ITestInformation testInformation)
        {
            this.TestInformation = testInformation as TestInformation;

            this.TestInformation.ResultsSummary.SystemInformation = new SystemInformation();

            // Lots of stuff, this actually gets the serial number we need for summary results
            GetSystemInfo();

            // No checks for now, host name has already been enumerated, this just gets to specific fields
            this.TestInformation.ResultsSummary.SystemInformation.Passed = true;
        }

        protected virtual void GetSystemInfo()
        {
            this.TestInformation.Orion.GetSystemInformation();
        }
    }
}
