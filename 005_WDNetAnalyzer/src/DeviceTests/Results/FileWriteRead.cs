/*
 * One write/read timing run. XmlElement renames the speed properties to WriteSpeedMBs and
 * ReadSpeedMBs under XmlSerializer, and PerformanceAnalyzer compares the large-file speeds with
 * 40.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.DeviceTests.Results
{
    public class FileWriteRead
    {
        public string FilePath { get; set; }
        public int FileCount { get; set; }
        public int ChunkSize { get; set; }
        public int ChunkCount { get; set; }
        public long WriteMilliseconds { get; set; }

        [XmlElement(ElementName = "WriteSpeedMBs")]
        public double WriteSpeed { get; set; }
        public long ReadMilliseconds { get; set; }

        [XmlElement(ElementName = "ReadSpeedMBs")]
        public double ReadSpeed { get; set; }
    }
}
