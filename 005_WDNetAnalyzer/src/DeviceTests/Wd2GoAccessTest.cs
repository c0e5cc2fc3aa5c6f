/*
 * Asks testInformation.Orion whether the device has internet access for a fixed service key, logs
 * the answer and stores it as Passed in a fresh results entry.
 */
using WDNetAnalyzer.DeviceTests.Results;

namespace WDNetAnalyzer.DeviceTests
{
    public class Wd2GoAccessTest : BaseTest
    {
        public override void Execute(ITestInformation testInformation)
        {
            TestInformation = testInformation as TestInformation;

            TestInformation.ResultsSummary.Wd2GoAccess = new Results.Wd2GoAccess();

            bool internetAvailable = testInformation.Orion.GetInternetAccess(@"wd2go");

            this.LogInformation("WD2Go Internet Access Connectivity result: " + internetAvailable.ToString());

            TestInformation.ResultsSummary.Wd2GoAccess.Passed = internetAvailable;

            // Passed is recorded before throwing, so the summary keeps the failure.
            if (false == internetAvailable)
            {
                throw new System.Exception("WD2Go Internet Access Connectivity failed");
            }
        }
    }
}
