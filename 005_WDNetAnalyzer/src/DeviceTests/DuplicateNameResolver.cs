/*
 * Renames a device whose host name clashes with another device on the network.
 * DetermineSuggestedHostName must run first to pick a free name from the scan results. Resolve
 * then starts the rename on a background task and polls device discovery until the device, found
 * by serial number, reports that name or the timeout passes. It sets RenamedDevice or TimedOut
 * accordingly. Cancelling the token afterwards only stops a rename that has not yet reached the
 * rename call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using WDDeviceDiscovery;
using MiveTro.Serializable;
using WDUPnP;

namespace WDNetAnalyzer.DeviceTests
{
  public class DuplicateNameResolver : IResolver
  {
    public DuplicateNameResolver(TestInformation testInformation)
    {
      this.TestInformation = testInformation;
    }

    public void Resolve()
    {
      CancellationTokenSource tokenSource = new CancellationTokenSource();
      Task task = Task.Factory.StartNew(() => RenameDevice(tokenSource.Token));
      // DeviceDiscovery must already be set. Polling runs on this thread while the rename runs on
      // the task.
      WaitForRenamedDevice();
      tokenSource.Cancel();
    }

    public string OriginalHostName { get { return this.TestInformation.HostName; } }

    public string SuggestedHostName { get; set; }

    public Device RenamedDevice { get; set; }

    public DeviceDiscovery DeviceDiscovery { get; set; }

    public bool TimedOut { get; protected set; }

    public void DetermineSuggestedHostName()
    {
      // Tries suffixes 2, 3, 4 and so on, and stops only at a name that no other scanned device
      // uses. Names are kept to 15 characters. With host name ABCDEFGHIJKLMNO, suffix 2 gives
      // ABCDEFGHIJKLMN2 and suffix 10 gives ABCDEFGHIJKLM10, while a short name such as NAS gives
      // NAS2.
      for (int indexer = 2; ; indexer++)
      {
        string indexerString = indexer.ToString();

        int substringLength = Math.Min(this.TestInformation.HostName.Length, 15 - indexerString.Length);
        string tempHostName = this.TestInformation.HostName.Substring(0, substringLength);
        string testHostname = String.Format("{0}{1}", tempHostName, indexerString);

        bool duplicateName = IsDuplicateName(testHostname);
        if (!duplicateName)
        {
          SuggestedHostName = testHostname;
          break;
        }
      }
    }

    public bool IsDuplicateName(string name)
    {
      bool duplicateName = DuplicateNameTest.IsDuplicateName(this.TestInformation.ScanResults, this.TestInformation.IpAddress, name);
      return duplicateName;
    }

    protected TestInformation TestInformation { get; set; }

    protected Scan.Results ScanResults { get; set; }

    protected CancellationToken CancellationToken { get; set; }

    protected void RenameDevice(CancellationToken cancellationToken)
    {
      Rename(SuggestedHostName, cancellationToken);
    }

    protected void WaitForRenamedDevice()
    {
      DateTime renameDeviceTimeout = DateTime.Now + TimeSpan.FromSeconds(this.TestInformation.RenameDeviceTimeout);
      while (DateTime.Now <= renameDeviceTimeout)
      {
        Device device = DeviceDiscovery.FindDevice(this.TestInformation.SerialNumber);
        // The friendly name is compared ignoring case. A device not yet visible yields null, and
        // the loop waits 250 ms and retries.
        if (device != null && 0 == String.Compare(device.FriendlyName, SuggestedHostName, true))
        {
          RenamedDevice = device;
          return;
        }
        System.Threading.Thread.Sleep(250);
      }
      TimedOut = true;
    }

    protected virtual void Rename(string newName, CancellationToken cancellationToken)
    {
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }
      DeviceDescription originalDevice = this.TestInformation.Orion.GetDeviceDescription(this.TestInformation.AdminUserName, this.TestInformation.Password);
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }
      // The rename call is skipped when the trimmed current machine name already equals the new
      // name, ignoring case. A WebException from the rename is logged and not rethrown.
      string originalDeviceName = originalDevice.MachineName.Trim();
      bool ignoreCase = true;
      int compare = String.Compare(originalDeviceName, newName, ignoreCase);
      if (compare != 0)
      {
        try
        {
          this.TestInformation.Orion.RenameHostname(this.TestInformation.AdminUserName, this.TestInformation.Password, newName, originalDevice.MachineDescription);
        }
        catch (System.Net.WebException ex)
        {
          this.TestInformation.Logger.LogError("Rename", "Exception during renaming to: " + newName, ex, 0);
        }
      }
    }
  }
}
