/*
 * Describes the scanning host: its identity, model, vendor, services, software, hardware,
 * adapters, attached devices and UPnP data. Arrays marked XmlElement are written as repeated
 * sibling elements with no wrapper, so the adapters appear as consecutive Adapter elements.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class HostDevice
	{
		[XmlElement(typeof(string))]
		public DeviceType DeviceType { get; set; }

		[XmlElement("hostname")]
		public string HostName { get; set; }

		[XmlElement("netbios")]
		public string NetBios { get; set; }

		[XmlElement]
		public Model Model { get; set; }

		[XmlElement]
		public Vendor Vendor { get; set; }

		[XmlElement]
		public HostNetworkServices HostNetworkServices { get; set; }

		[XmlElement]
		public Software[] Software { get; set; }

		[XmlElement]
		public Hardware[] Hardware { get; set; }

		[XmlElement("Adapter")]
		public Adapter[] Adapters { get; set; }

		[XmlElement]
		public HostAttachedDevices HostAttachedDevices { get; set; }

		[XmlElement("UPnPData")]
		public UpnpData[] UpnpData { get; set; }
	}
}
