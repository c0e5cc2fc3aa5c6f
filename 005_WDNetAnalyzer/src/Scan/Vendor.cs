/*
 * Holds vendor contact details as plain strings; VendorID and URL use their property names as
 * element names.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class Vendor
	{
		[XmlElement]
		public string VendorName { get; set; }

		[XmlElement]
		public string VendorID { get; set; }

		[XmlElement]
		public string Email { get; set; }

		[XmlElement]
		public string Phone { get; set; }

		[XmlElement]
		public string URL { get; set; }
	}
}
