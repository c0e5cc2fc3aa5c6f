/*
 * Configures the shared write/read routine from FileWriteReadTestBase for small files and runs it.
 * Results go to a fresh SmallFileWriteRead, each file holds one chunk of PerformanceSmallFileSize
 * bytes, and FileCount is set to int.MaxValue.
 */
using System.IO;
using WDNetAnalyzer.DeviceTests.Results;

namespace WDNetAnalyzer.DeviceTests
{
    public class SmallFileWriteReadTest : FileWriteReadTestBase
    {
        public override void Execute(ITestInformation testInformation)
        {
            this.TestInformation = testInformation as TestInformation;

            this.TestInformation.ResultsSummary.SmallFileWriteRead = new FileWriteRead();
            this.ResultsSummary = this.TestInformation.ResultsSummary.SmallFileWriteRead;

            FilePath = Path.Combine(this.TestInformation.PublicShareDirectory, this.TestInformation.PerformanceFilename);
            TestName = "Small";
            FileCount = int.MaxValue;
            MaxWriteChunkCount = 1;
            ChunkSize = this.TestInformation.PerformanceSmallFileSize;

            // The parameterless Execute reads the fields set above, so they must be assigned
            // before this call.
            Execute();
        }
    }
}
