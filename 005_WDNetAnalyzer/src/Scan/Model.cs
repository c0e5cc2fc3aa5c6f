/*
 * Holds a device model's details. Every field, Capacity included, is a plain string, so nothing
 * here is parsed numerically, and the PresentationURL element maps to PresentationUrl.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class Model
	{
		[XmlElement]
		public string ModelName { get; set; }

		[XmlElement]
		public string ModelNumber { get; set; }

		[XmlElement]
		public string Description { get; set; }

		[XmlElement]
		public string SerialNumber { get; set; }

		[XmlElement]
		public string Revision { get; set; }

		[XmlElement("PresentationURL")]
		public string PresentationUrl { get; set; }

		[XmlElement]
		public string Capacity { get; set; }
	}
}
