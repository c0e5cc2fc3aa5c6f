/*
 * Holds one network adapter as found in scan results, with element names such as MACAddr and
 * DHCPEnabled mapped to renamed properties.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class Adapter
	{
		[XmlElement]
		public string Description { get; set; }

		[XmlElement]
		public string Name { get; set; }

		[XmlElement("MACAddr")]
		public string MacAddr { get; set; }

		/// <summary>
		/// Declared as a string element; YesNo converts implicitly both to and from "YES"/"NO"
		/// text.
		/// </summary>
		[XmlElement("DHCPEnabled", typeof(string))]
		public YesNo DhcpEnabled { get; set; }

		[XmlElement]
		public IP IP { get; set; }

		[XmlElement]
		public string Gateway { get; set; }

		[XmlElement]
		public AdapterWireless AdapterWireless { get; set; }
	}
}
