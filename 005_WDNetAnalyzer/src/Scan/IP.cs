/*
 * Holds an adapter's address and subnet mask; the address is written as an IPAddress string
 * element.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class IP
	{
		[XmlElement("IPAddress", typeof(string))]
		public IpAddress IpAddress { get; set; }

		[XmlElement]
		public string SubnetMask { get; set; }
	}
}
