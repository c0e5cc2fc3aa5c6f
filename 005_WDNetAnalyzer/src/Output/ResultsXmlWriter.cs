/*
 * Serializes a whole Scan.Results object to an XML file encoded as ISO-8859-1, creating the file
 * or overwriting an existing one.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using WDNetAnalyzer;

namespace WDNetAnalyzer.Output
{
    public class ResultsXmlWriter
    {
        protected string Filename
        {
            get;
            set;
        }
        public ResultsXmlWriter(string fileName)
        {
            Filename = fileName;
        }
        public void Write(Scan.Results scanResults)
        {
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            using (var fileStream = new FileStream(Filename, FileMode.Create))
            {
                using (XmlWriter writer = new XmlTextWriter(fileStream, encoding))
                {
                    // Mapping an empty prefix to the empty namespace stops XmlSerializer from
                    // adding its default xsi and xsd namespace declarations to the root element.
                    var namespaces = new XmlSerializerNamespaces();
                    namespaces.Add(string.Empty, string.Empty);
                    var serializer = new XmlSerializer(typeof(Scan.Results));
                    serializer.Serialize(writer, scanResults, namespaces);
                }
            }
        }
    }
}
