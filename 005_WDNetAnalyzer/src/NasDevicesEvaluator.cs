/*
 * Collects the IP address of every device that IsWdNasDevice accepts into the summary's NasDevices
 * list, adding each address once.
 */
namespace WDNetAnalyzer
{
    internal class NasDevicesEvaluator : EvaluatorBase
    {
        public NasDevicesEvaluator(Scan.Results scanResults) : base(scanResults)
        {
            ScanResults.SummaryScanData.NasDevices = IpAddressCollection;
        }
        public override void Evaluate(Scan.Device device)
        {
            if (IsWdNasDevice(device))
            {
                Add(device);
            }
        }
    }
}
