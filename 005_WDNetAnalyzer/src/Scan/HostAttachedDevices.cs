/*
 * Wraps devices attached to the host, each written as a repeated Device element.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public class HostAttachedDevices
	{
		[XmlElement("Device")]
		public Device[] Devices { get; set; }
	}
}
