/*
 * Records devices that have UPnP data and pass the REST storage test but whose UPnP types lack the
 * ":WDNAS" storage marker. Each address goes once into the summary's NasUpnpNoFileService list.
 */
namespace WDNetAnalyzer
{
    internal class NasUpnpNoFileServiceEvaluator : EvaluatorBase
    {
        public NasUpnpNoFileServiceEvaluator(Scan.Results scanResults)
            : base(scanResults)
        {
            ScanResults.SummaryScanData.NasUpnpNoFileService = IpAddressCollection;
        }
        public override void Evaluate(Scan.Device device)
        {
            if (device.UpnpData != null && IsWdRestDetectedStorage(device) && !IsWdUpnpDetectedStorage(device))
            {
                Add(device);
            }
        }
    }
}
