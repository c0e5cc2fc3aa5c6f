/*
 * Fails when another scanned device uses the same host name as the device under test. On a clash
 * it builds a DuplicateNameResolver, lets it choose a free name, stores it in Resolver and then
 * throws, so the caller can act on that rename. Otherwise the result is marked as passed.
 */
using System;
using WDNetAnalyzer.Scan;

namespace WDNetAnalyzer.DeviceTests
{
  public class DuplicateNameTest : BaseTest
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;
      this.TestInformation.ResultsSummary.DuplicateName = new Results.DuplicateName();
      this.TestInformation.ResultsSummary.DuplicateName.HostName = this.TestInformation.HostName;

      GetScanResults();

      bool duplicateName = ScanForDuplicateName();
      if (duplicateName)
      {
        DuplicateNameResolver duplicateNameResolver = CreateDuplicateNameResolver();
        duplicateNameResolver.DetermineSuggestedHostName();
        // Resolver is set before the throw, so it is still available after the failure.
        this.Resolver = duplicateNameResolver;

        string message = String.Format("Duplicate name found for {0} ({1}).", this.TestInformation.HostName, this.TestInformation.IpAddress);
        LogErrorAndThrow(message);
      }

      string testMessage = String.Format("Duplicate name test passed for {0} ({1}).", this.TestInformation.HostName, this.TestInformation.IpAddress);
      LogInformation(testMessage);
      this.TestInformation.ResultsSummary.DuplicateName.Passed = true;
    }

    public static bool IsDuplicateName(Scan.Results scanResults, string ipAddress, string name)
    {
      bool duplicateName = false;
      // The device's own entry, identified by its IP address, is skipped. Host names are compared
      // ignoring case, and an empty device list returns false.
      foreach (Scan.Device device in scanResults.Devices)
      {
        if ((string)device.IpAddress != ipAddress)
        {
          int compare = String.Compare(device.HostName, name, true);
          if (compare == 0)
          {
            duplicateName = true;
            break;
          }
        }
      }
      return duplicateName;
    }

    protected Scan.Results ScanResults { get { return this.TestInformation.ScanResults; } }

    protected bool ScanForDuplicateName()
    {
      bool duplicateName = IsDuplicateName(ScanResults, this.TestInformation.IpAddress, this.TestInformation.HostName);
      return duplicateName;
    }

    protected virtual DuplicateNameResolver CreateDuplicateNameResolver()
    {
      return new DuplicateNameResolver(this.TestInformation);
    }
  }
}
