/*
 * Turns connection and large-file results into recommendation strings in
 * ResultsSummary.Performance: each missed threshold adds one line, and a single "performing as
 * expected" line is added only when none did. Connection and LargeFileWriteRead must already be
 * filled before Analyze runs.
 */
namespace WDNetAnalyzer.DeviceTests
{
    public class PerformanceAnalyzer
    {
        public void Analyze(TestInformation testInformation)
        {
            // Performance Analysis
            testInformation.ResultsSummary.Performance = new WDNetAnalyzer.DeviceTests.Results.Performance();

            // Both conditions must hold, so a slow link on a non-gigabit type adds this line and
            // the speed line below; e.g. Speed 100000000 adds two lines.
            if (testInformation.ResultsSummary.Connection.NetworkType != System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet &&
                testInformation.ResultsSummary.Connection.Speed < 1000000000)
            {
                testInformation.ResultsSummary.Performance.Recommendations.Add("Client PC is not connected via Gigabit Ethernet.");
            }
            if (testInformation.ResultsSummary.Connection.Speed < 1000000000)
            {
                string reason = string.Format("Reported connection speed {0}", testInformation.ResultsSummary.Connection.Speed);
                testInformation.ResultsSummary.Performance.Recommendations.Add(reason);
            }
            // Thresholds are strict: exactly 40.0 MB/s adds no line.
            if (testInformation.ResultsSummary.LargeFileWriteRead.WriteSpeed < 40.0)
            {
                string reason = string.Format("Write speed is {0} MB/s", testInformation.ResultsSummary.LargeFileWriteRead.WriteSpeed);
                testInformation.ResultsSummary.Performance.Recommendations.Add(reason);
            }
            if (testInformation.ResultsSummary.LargeFileWriteRead.ReadSpeed < 40.0)
            {
                string reason = string.Format("Read speed is {0} MB/s", testInformation.ResultsSummary.LargeFileWriteRead.ReadSpeed);
                testInformation.ResultsSummary.Performance.Recommendations.Add(reason);
            }

            if (testInformation.ResultsSummary.Performance.Recommendations.Count == 0)
            {
                testInformation.ResultsSummary.Performance.Recommendations.Add("NAS device performing as expected.");
            }
        }
    }
}
