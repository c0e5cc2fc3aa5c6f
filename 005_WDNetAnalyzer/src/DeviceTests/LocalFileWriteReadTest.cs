/*
 * Runs the same write-read measurement on one file in the user's temp folder and stores it as
 * LocalFileWriteRead.
 */
using System.IO;

namespace WDNetAnalyzer.DeviceTests
{
  public class LocalFileWriteReadTest : FileWriteReadTestBase
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;
      this.TestInformation.ResultsSummary.LocalFileWriteRead = new WDNetAnalyzer.DeviceTests.Results.FileWriteRead();
      ResultsSummary = this.TestInformation.ResultsSummary.LocalFileWriteRead;
      string tempPath = Path.GetTempPath();
      FilePath = Path.Combine(tempPath, this.TestInformation.PerformanceFilename);
      TestName = "Local";
      FileCount = 1;
      MaxWriteChunkCount = int.MaxValue;
      // Uses the large-file chunk setting in kilobytes, so local and share runs use equal chunk
      // sizes.
      ChunkSize = this.TestInformation.PerformanceLargeFileChunkSize * 1024;
      Execute();
    }
  }
}
