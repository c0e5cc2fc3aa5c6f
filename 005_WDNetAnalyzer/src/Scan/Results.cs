/*
 * Represents the root WdNetScanResults element, with static helpers that load and save it. Both
 * directions build their serializer through MakeSerializerWithoutException and use ISO-8859-1
 * text, so a file written by ToXmlFile can be read back with FromXmlFile.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace WDNetAnalyzer.Scan
{
	[XmlRoot("WdNetScanResults")]
	public class Results
	{
		public static Results Create()
		{
			return new Results();
		}

		/// <summary>
		/// The constructor is private, so outside code gets instances only through Create or
		/// FromXmlFile.
		/// </summary>
		private Results()
		{
		}

		public static Results FromXmlFile(string xmlFilePath)
		{
			Results results;
			Encoding defaultEncoding = Encoding.GetEncoding("ISO-8859-1");
			XmlSerializer serializer = MakeSerializerWithoutException(typeof(Results));

			// FileMode.Open requires an existing file, so a missing path throws
			// FileNotFoundException before any parsing starts.
			using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
			using (TextReader textReader = new StreamReader(fileStream, defaultEncoding))
			{
				results = serializer.Deserialize(textReader) as Results;
			}
			
			return results;
		}

		public static void ToXmlFile(Results results, string xmlFilePath)
		{
			string xmlPath = Path.GetDirectoryName(xmlFilePath);

			// A bare file name has an empty directory part, so nothing is created and the file is
			// written to the current directory.
			if (!String.IsNullOrEmpty(xmlPath) && !Directory.Exists(xmlPath))
			{
				Directory.CreateDirectory(xmlPath);
			}

			Encoding defaultEncoding = Encoding.GetEncoding("ISO-8859-1");
			XmlSerializer serializer = MakeSerializerWithoutException(typeof(Results));
			// FileMode.Create overwrites an existing file. Characters outside Latin-1 cannot be
			// encoded and are replaced by the encoder's fallback.
			using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Create))
			using (TextWriter textWriter = new StreamWriter(fileStream, defaultEncoding))
			{
				serializer.Serialize(textWriter, results);
			}
		}

		/// <summary>
		/// FromTypes returns serializers in the same order as the types given, so index 0 belongs
		/// to the single type passed.
		/// </summary>
		private static XmlSerializer MakeSerializerWithoutException(Type type)
		{
			//go here http://msdn.microsoft.com/en-us/library/62table6%28v=VS.100%29.aspx for more info

			return XmlSerializer.FromTypes(new Type[] { type })[0];
		}

		[XmlElement(typeof(string))]
		public YesNo ScanAborted { get; set; }

		[XmlElement]
		public SummaryScanData SummaryScanData { get; set; }

		[XmlElement]
		public HostDevice HostDevice { get; set; }

		[XmlElement("Device")]
		public Device[] Devices { get; set; }
	}
}
