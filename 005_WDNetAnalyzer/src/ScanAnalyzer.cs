using System.Xml.Serialization;

namespace WDNetAnalyzer
{
    /// <summary>
    /// Loads the scan XML, replaces any stored summary with a new one, and runs every evaluator
    /// over every device in file order.
    /// </summary>
    public class ScanAnalyzer
    {
        public Scan.Results ScanResults
        {
            get;
            protected set;
        }
        public void ReadScanResults(string xmlFilename)
        {
            ScanResults = Scan.Results.FromXmlFile(xmlFilename);
            // A new summary must exist before the evaluators are built, because each constructor
            // stores its collections into it. No evaluator finds the DALMEVIA devices, so that
            // list is kept from the scan.
            ScanResults.SummaryScanData = new Scan.SummaryScanData { WdDevicesFound = ScanResults.SummaryScanData.WdDevicesFound };
            IEvaluator[] evaluators = new IEvaluator[] {
                new UpnpDevicesEvaluator(ScanResults),
                new NasDevicesEvaluator(ScanResults),
                new NasRestOk_UpnpFailEvaluator(ScanResults),
                new NasRestFail_UpnpOkEvaluator(ScanResults),
                new NasUpnpNoFileServiceEvaluator(ScanResults),
                new NasUpnpNoMediaServiceEvaluator(ScanResults),
                new NameDuplicatedEvaluator(ScanResults),
                new MultipleIpsEvaluator(ScanResults),
            };
            // The evaluators that look for duplicates keep state across devices, so the order of
            // devices in the file affects which address is stored first for a name or MAC.
            foreach (Scan.Device device in ScanResults.Devices)
            {
                foreach (IEvaluator evaluator in evaluators)
                {
                    evaluator.Evaluate(device);
                }
            }
        }
    }
}
