/*
 * Records devices that the UPnP storage test accepts but whose UPnP types lack a ":MEDIASERVER:"
 * entry. Each address goes once into the summary's NasUpnpNoMediaService list.
 */
namespace WDNetAnalyzer
{
    internal class NasUpnpNoMediaServiceEvaluator : EvaluatorBase
    {
        public NasUpnpNoMediaServiceEvaluator(Scan.Results scanResults)
            : base(scanResults)
        {
            ScanResults.SummaryScanData.NasUpnpNoMediaService = IpAddressCollection;
        }
        public override void Evaluate(Scan.Device device)
        {
            if (device.UpnpData != null && IsWdUpnpDetectedStorage(device) &&
                !IsWdUpnpDetectedMediaServer(device))
            {
                Add(device);
            }
        }
    }
}
