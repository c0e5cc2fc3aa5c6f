/*
 * Finds which local network interface reaches the device and records its details. The device is
 * found in the scan results by IP address, and its FoundOnNic name selects an adapter on the
 * scanned host device. That adapter's description is then matched against the interfaces the
 * machine reports. A missing link at any step fails the test. On success, the interface name,
 * description, type, speed and status, and the adapter's gateway, go into the connection summary.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace WDNetAnalyzer.DeviceTests
{
  public class ConnectionTest : BaseTest
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;
      // Created before any lookup, so the summary has a Connection entry even when the test fails.
      this.TestInformation.ResultsSummary.Connection = new Results.Connection();

      GetScanResults();
      Scan.Device device = FindScanDevice();
      if (device == null)
      {
        LogErrorAndThrow("Unable to find adapter in scan results: " + this.TestInformation.IpAddress);
      }

      Scan.Adapter nicAdapter = FindNicAdapter(device);
      if (nicAdapter == null)
      {
        LogErrorAndThrow("Unable to find NIC Adapter in scan results:" + device.FoundOnNic);
      }

      NetworkInterface nic = FindNicInterface(nicAdapter);
      if (nic == null)
      {
        LogErrorAndThrow("NIC Adapter not found in Network Interfaces: " + device.FoundOnNic);
      }

      string message = String.Format("Network Type = {0}, Speed = {1}", nic.NetworkInterfaceType, nic.Speed);
      LogInformation(message);

      this.TestInformation.ResultsSummary.Connection.Name = nic.Name;
      this.TestInformation.ResultsSummary.Connection.Description = nic.Description;
      this.TestInformation.ResultsSummary.Connection.NetworkType = nic.NetworkInterfaceType;
      this.TestInformation.ResultsSummary.Connection.Speed = nic.Speed;
      this.TestInformation.ResultsSummary.Connection.OperationalStatus = nic.OperationalStatus;
      this.TestInformation.ResultsSummary.Connection.GatewayIpAddress = nicAdapter.Gateway;
    }

    protected Scan.Device FindScanDevice()
    {
      // Takes the first device whose IP string equals the configured address exactly. If none
      // matches, the result is null.
      Scan.Device device = this.TestInformation.ScanResults.Devices.FirstOrDefault(d => (string)d.IpAddress == this.TestInformation.IpAddress);
      return device;
    }

    protected Scan.Adapter FindNicAdapter(Scan.Device device)
    {
      Scan.Adapter nicAdapter = this.TestInformation.ScanResults.HostDevice.Adapters.FirstOrDefault(a => a.Name == device.FoundOnNic);
      return nicAdapter;
    }

    protected NetworkInterface FindNicInterface(Scan.Adapter nicAdapter)
    {
      NetworkInterface[] interfaces = GetAllNetworkInterfaces();
      // Matching is by Description, using an exact, case-sensitive string comparison.
      NetworkInterface nic = interfaces.FirstOrDefault(a => a.Description == nicAdapter.Description);
      return nic;
    }

    protected virtual NetworkInterface[] GetAllNetworkInterfaces()
    {
      NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
      return interfaces;
    }
  }
}
