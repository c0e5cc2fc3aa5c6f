/*
 * Holds an adapter's wireless details; the SSID and XferRate elements map to renamed properties.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class AdapterWireless
	{
		[XmlElement]
		public string WirelessName { get; set; }

		[XmlElement("SSID")]
		public string Ssid { get; set; }

		[XmlElement("XferRate")]
		public string TransferRate { get; set; }
	}
}
