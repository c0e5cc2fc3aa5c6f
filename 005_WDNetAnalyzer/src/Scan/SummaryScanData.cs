/*
 * Groups scanned device addresses into named lists, each an IpAddressCollection under its own
 * element. The element names cover UPnP and NAS devices, NAS devices whose REST and UPnP results
 * disagree, NAS devices missing UPnP file or media services, duplicated names, multiple addresses,
 * and WD devices found. The lists are assigned from outside; UpnpDevicesEvaluator, for instance,
 * sets UpnpDevices when it is constructed.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class SummaryScanData
	{
		[XmlElement("UPnPDevices")]
		public IpAddressCollection UpnpDevices { get; set; }

		[XmlElement("NASDevices")]
		public IpAddressCollection NasDevices { get; set; }

		[XmlElement("NASRestOk_UPnPFail")]
		public IpAddressCollection NasRestOk_UpnpFail { get; set; }

		[XmlElement("NASRestFail_UPnPOk")]
		public IpAddressCollection NasRestFail_UpnpOk { get; set; }

		[XmlElement("NASUPnPNoFileService")]
		public IpAddressCollection NasUpnpNoFileService { get; set; }

		[XmlElement("NASUPnPNoMediaService")]
		public IpAddressCollection NasUpnpNoMediaService { get; set; }

		[XmlElement("NASNameDuplicated")]
		public IpAddressCollection NasNameDuplicated { get; set; }

		[XmlElement("NonNASNameDuplicated")]
		public IpAddressCollection NonNasNameDuplicated { get; set; }

		[XmlElement("NASMultipleIPs")]
		public IpAddressCollection NasMultipleIps { get; set; }

		[XmlElement("NonNASMultipleIPs")]
		public IpAddressCollection NonNasMultipleIps { get; set; }

		[XmlElement("WDDevicesFound")]
		public IpAddressCollection WdDevicesFound { get; set; }
	}
}
