/*
 * Collects devices that carry UPnP data and exposes that collection as the summary's UpnpDevices
 * list.
 */
using WDNetAnalyzer.Scan;

namespace WDNetAnalyzer
{
	class UpnpDevicesEvaluator : EvaluatorBase
	{
		public UpnpDevicesEvaluator(Results scanResults) :
			base(scanResults)
		{
			// ScanResults.SummaryScanData must already be set, or this assignment throws
			// NullReferenceException.
			ScanResults.SummaryScanData.UpnpDevices = IpAddressCollection;
		}

		public override void Evaluate(Device device)
		{
			if (device.UpnpData != null && device.UpnpData.Length > 0)
			{
				Add(device);
			}
		}
	}
}
