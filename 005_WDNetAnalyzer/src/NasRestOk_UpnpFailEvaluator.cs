/*
 * Registers an IP collection as the summary's NasRestOk_UpnpFail list. The collection starts with
 * only the base class's placeholder entry.
 */
namespace WDNetAnalyzer
{
    internal class NasRestOk_UpnpFailEvaluator : EvaluatorBase
    {
        public NasRestOk_UpnpFailEvaluator(Scan.Results scanResults)
            : base(scanResults)
        {
            ScanResults.SummaryScanData.NasRestOk_UpnpFail = IpAddressCollection;
        }
        public override void Evaluate(Scan.Device device)
        {
        }
    }
}
