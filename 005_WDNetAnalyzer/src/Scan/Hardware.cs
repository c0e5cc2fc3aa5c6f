/*
 * Holds one hardware entry. HardwareType here is a plain string, not the HardwareType struct, so
 * any text is kept.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class Hardware
	{
		[XmlElement]
		public string HardwareType { get; set; }

		[XmlElement]
		public string HardwareDescription { get; set; }

		[XmlElement]
		public Vendor Vendor { get; set; }
	}
}
