/*
 * Holds one software entry. SoftwareType and SoftwareStatus are written as strings and read back
 * through lookups that throw on unregistered text. Date and UpTime are unsigned integers.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class Software
	{
		[XmlElement(typeof(string))]
		public SoftwareType SoftwareType { get; set; }

		[XmlElement(typeof(string))]
		public SoftwareStatus SoftwareStatus { get; set; }

		[XmlElement]
		public string Description { get; set; }

		[XmlElement]
		public string Version { get; set; }

		[XmlElement]
		public string Locale { get; set; }

		[XmlElement]
		public uint Date { get; set; }

		[XmlElement]
		public uint UpTime { get; set; }

		[XmlElement]
		public Vendor Vendor { get; set; }
	}
}
