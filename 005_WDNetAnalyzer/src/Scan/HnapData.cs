/*
 * Holds device details reported over HNAP. SoftwareType and MappedDeviceType are written as string
 * elements, but their conversions differ. Unregistered software-type text throws
 * KeyNotFoundException, while an unregistered device type becomes DeviceType.Unknown.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class HnapData
	{
		[XmlElement]
		public string Type { get; set; }

		[XmlElement]
		public string DeviceName { get; set; }

		[XmlElement("URL")]
		public string Url { get; set; }

		[XmlElement]
		public string VendorName { get; set; }

		[XmlElement]
		public string ManufacturerName { get; set; }

		[XmlElement]
		public string ModelName { get; set; }
		
		[XmlElement]
		public string ModelDescription { get; set; }

		[XmlElement(typeof(string))]
		public SoftwareType SoftwareType { get; set; }

		[XmlElement]
		public string FirmwareVersion { get; set; }

		[XmlElement(typeof(string))]
		public DeviceType MappedDeviceType { get; set; }

		[XmlElement]
		public string Extension { get; set; }
	}
}
