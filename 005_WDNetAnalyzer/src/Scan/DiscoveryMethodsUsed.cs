/*
 * Records the outcome of each discovery technique used in a scan as a ServiceState string element.
 * Converting any text other than "Not Used", "Failed" or "Success" to ServiceState throws
 * KeyNotFoundException.
 */
using System.Xml.Serialization;
using System.Net.NetworkInformation;


namespace WDNetAnalyzer.Scan
{
	public class DiscoveryMethodsUsed
	{
		[XmlElement(typeof(string))]
		public ServiceState Local { get; set; }

		[XmlElement("ARP", typeof(string))]
		public ServiceState Arp { get; set; }

		[XmlElement("UPnP", typeof(string))]
		public ServiceState Upnp { get; set; }

		[XmlElement("NetBIOS", typeof(string))]
		public ServiceState NetBios { get; set; }

		[XmlElement("HNAP", typeof(string))]
		public ServiceState Hnap { get; set; }
		
		[XmlElement("REST", typeof(string))]
		public ServiceState Rest { get; set; }
	}
}
