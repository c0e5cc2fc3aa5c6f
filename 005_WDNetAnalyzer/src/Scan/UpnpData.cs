/*
 * Holds a device description gathered over UPnP; most fields are strings, and the URL fields use
 * capitalized element names. IpAddress passes through without validation, and a MappedDeviceType
 * name that was never registered becomes DeviceType.Unknown. UpnpDevicesEvaluator counts a device
 * only when its UpnpData array has at least one entry.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class UpnpData
	{
		[XmlElement]
		public string Description { get; set; }

		[XmlElement]
		public string FriendlyName { get; set; }

		[XmlElement]
		public string ManufacturerName { get; set; }
		
		[XmlElement("ManufacturerURL")]
		public string ManufacturerUrl { get; set; }

		[XmlElement]
		public string ModelName { get; set; }
		
		[XmlElement]
		public string ModelNumber { get; set; }
		
		[XmlElement("ModelURL")]
		public string ModelUrl { get; set; }

		[XmlElement("PresentationURL")]
		public string PresentationUrl { get; set; }

		[XmlElement]
		public string ProductCode { get; set; }

		[XmlElement]
		public string SerialNumber { get; set; }

		[XmlElement]
		public string Type { get; set; }

		[XmlElement]
		public string UniqueDeviceName { get; set; }

		[XmlElement("IPAddress", typeof(string))]
		public IpAddress IpAddress { get; set; }

		[XmlElement(typeof(string))]
		public DeviceType MappedDeviceType { get; set; }

		[XmlElement]
		public string HostName { get; set; }
	}
}
