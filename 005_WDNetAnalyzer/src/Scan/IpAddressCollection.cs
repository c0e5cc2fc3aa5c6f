/*
 * Lists addresses as repeated IP elements. Count is stored as its own element and is not computed
 * from the list.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public class IpAddressCollection
	{
		[XmlElement]
		public int Count { get; set; }
		[XmlElement("IP")]
		public List<string> IpAddresses { get; set; }
	}
}
