/*
 * Runs the write-read measurement on one file on the public share, with no chunk limit, so only
 * the write time budget ends writing.
 */
using System.IO;

namespace WDNetAnalyzer.DeviceTests
{
  public class LargeFileWriteReadTest : FileWriteReadTestBase
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;
      this.TestInformation.ResultsSummary.LargeFileWriteRead = new WDNetAnalyzer.DeviceTests.Results.FileWriteRead();
      ResultsSummary = this.TestInformation.ResultsSummary.LargeFileWriteRead;
      FilePath = Path.Combine(this.TestInformation.PublicShareDirectory, this.TestInformation.PerformanceFilename);
      TestName = "Large";
      FileCount = 1;
      MaxWriteChunkCount = int.MaxValue;
      // PerformanceLargeFileChunkSize is in kilobytes, so 64 gives 65,536-byte chunks.
      ChunkSize = this.TestInformation.PerformanceLargeFileChunkSize * 1024;
      Execute();
    }
  }
}
