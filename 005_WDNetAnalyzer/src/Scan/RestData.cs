/*
 * Holds the health and identity data a device reports over REST. The four health properties
 * convert through HealthType: empty text becomes Unknown, "good" or "bad" is accepted in any case,
 * and other text throws KeyNotFoundException. MappedDeviceType falls back to Unknown for
 * unregistered names, and MacAddress text passes through unchanged.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class RestData
	{
		[XmlElement(typeof(string))]
		public DeviceStatus Status { get; set; }

		[XmlElement(typeof(string))]
		public HealthType Temperature { get; set; }

		[XmlElement(typeof(string))]
		public HealthType Smart { get; set; }

		[XmlElement(typeof(string))]
		public HealthType Volume { get; set; }

		[XmlElement(typeof(string))]
		public HealthType FreeSpace { get; set; }

		[XmlElement]
		public string Manufacturer { get; set; }

		[XmlElement]
		public string ManufacturerUrl { get; set; }

		[XmlElement]
		public string ModelDescription { get; set; }

		[XmlElement]
		public string ModelName { get; set; }

		[XmlElement]
		public string ModelUrl { get; set; }

		[XmlElement]
		public string ModelNumber { get; set; }

		[XmlElement]
		public string Capacity { get; set; }

		[XmlElement]
		public string SerialNumber { get; set; }

		[XmlElement(typeof(string))]
		public MacAddress MacAddress { get; set; }

		[XmlElement(typeof(string))]
		public DeviceType MappedDeviceType { get; set; }
	}
}
