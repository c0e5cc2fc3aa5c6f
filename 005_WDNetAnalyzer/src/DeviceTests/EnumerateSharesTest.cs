/*
 * Lists the disk shares exposed by the device at the configured IP address, then logs them and
 * records them in the summary. Any error code from the enumeration fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WDUtilities;

namespace WDNetAnalyzer.DeviceTests
{
  public class EnumerateSharesTest : BaseTest
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;
      this.TestInformation.ResultsSummary.EnumerateShares = new Results.EnumerateShares();

      List<string> publicShares = new List<string>();
      NetworkAPI.ErrorCodes errorCode = EnumDiskShares(testInformation.IpAddress, ref publicShares);
      if (errorCode == NetworkAPI.ErrorCodes.NO_ERROR)
      {
        StringBuilder message = new StringBuilder();
        message.Append(@"Enumerate public shares test succeeded on \\" + testInformation.IpAddress + @"\. Shares=");
        // The separator starts empty and becomes a comma after the first share, so shares Public
        // and Media log as Shares=Public, Media.
        string seperator = String.Empty;
        foreach (string share in publicShares)
        {
          message.Append(seperator + share);
          seperator = ", ";
        }
        LogInformation(message.ToString());
        this.TestInformation.ResultsSummary.EnumerateShares.Passed = true;
        this.TestInformation.ResultsSummary.EnumerateShares.Shares.AddRange(publicShares);
      }
      else
      {
        string message = String.Format(@"Enumerate public shares test failed. error = {0}", errorCode);
        LogErrorAndThrow(message);
      }
    }

    /// <summary>
    /// Wraps the out parameter as ref so a subclass can override it. The list passed in is
    /// replaced, not added to.
    /// </summary>
    protected virtual NetworkAPI.ErrorCodes EnumDiskShares(string server, ref List<string> shareList)
    {
      return NetworkAPI.EnumNetDiskShares(server, out shareList);
    }
  }
}
