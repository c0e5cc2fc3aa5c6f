/*
 * Describes one discovered network device for XML serialization. It holds the addressing, naming,
 * the adapter it was found on, model and vendor details, the discovery methods used, and any
 * software, REST, UPnP and HNAP records. The evaluators and the report writer read these
 * properties, and the report writer checks the record arrays for null before use.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
    public class Device
    {
        /// <summary>
        /// Element names are given explicitly so the XML keeps lower-case names such as macAddress
        /// while the property keeps its own type. The typeof(string) argument declares the element
        /// as a string.
        /// </summary>
        [XmlElement("macAddress", typeof(string))]
        public MacAddress MacAddress
        {
            get;
            set;
        }
        [XmlElement("ipAddress", typeof(string))]
        public IpAddress IpAddress
        {
            get;
            set;
        }
        [XmlElement("ipSubnetMask", typeof(string))]
        public IpAddress IpSubnetMask
        {
            get;
            set;
        }
        [XmlElement(typeof(string))]
        public DeviceType DeviceType
        {
            get;
            set;
        }
        [XmlElement("hostname")]
        public string HostName
        {
            get;
            set;
        }
        [XmlElement("netbios")]
        public string NetBios
        {
            get;
            set;
        }
        [XmlElement("FoundOnNIC")]
        public string FoundOnNic
        {
            get;
            set;
        }
        [XmlElement()]
        public Model Model
        {
            get;
            set;
        }
        [XmlElement()]
        public Vendor Vendor
        {
            get;
            set;
        }
        [XmlElement()]
        public DiscoveryMethodsUsed DiscoveryMethodsUsed
        {
            get;
            set;
        }
        [XmlElement()]
        public Software[] Software
        {
            get;
            set;
        }
        /// <summary>
        /// With XmlElement on an array, each record is a repeated RESTData sibling with no wrapper
        /// element. UPnPData and HNAPData below work the same way.
        /// </summary>
        [XmlElement("RESTData")]
        public RestData[] RestData
        {
            get;
            set;
        }
        [XmlElement("UPnPData")]
        public UpnpData[] UpnpData
        {
            get;
            set;
        }
        [XmlElement("HNAPData")]
        public HnapData[] HnapData
        {
            get;
            set;
        }
    }
}
