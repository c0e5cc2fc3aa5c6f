/*
 * Lists devices that pass IsWdNasDevice and carry UPnP data. Their addresses go once each into the
 * NasRestFail_UpnpOk collection, which the constructor registers in the summary.
 */
namespace WDNetAnalyzer
{
    internal class NasRestFail_UpnpOkEvaluator : EvaluatorBase
    {
        public NasRestFail_UpnpOkEvaluator(Scan.Results scanResults)
            : base(scanResults)
        {
            ScanResults.SummaryScanData.NasRestFail_UpnpOk = IpAddressCollection;
        }
        public override void Evaluate(Scan.Device device)
        {
            if (IsWdNasDevice(device) && device.UpnpData != null)
            {
                Add(device);
            }
        }
    }
}
