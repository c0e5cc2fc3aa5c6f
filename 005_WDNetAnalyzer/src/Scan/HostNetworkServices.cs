/*
 * Holds one string per host network service. Each maps to a lowercase element such as dnscache or
 * ssdpsrv, and the text is kept without conversion.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class HostNetworkServices
	{
		[XmlElement("dnscache")]
		public string DnsCache { get; set; }

		[XmlElement("fdrespub")]
		public string FdresPub { get; set; }

		[XmlElement("ssdpsrv")]
		public string SsdpSrv { get; set; }

		[XmlElement("upnphost")]
		public string UpnpHost { get; set; }

		[XmlElement("snmp")]
		public string Snmp { get; set; }

		[XmlElement("dhcp")]
		public string Dhcp { get; set; }

		[XmlElement("lmhosts")]
		public string LmHosts { get; set; }
	}
}
