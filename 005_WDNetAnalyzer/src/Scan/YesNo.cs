/*
 * Wraps a boolean that is stored in XML as the text YES or NO.
 */
using System.Xml.Serialization;

namespace WDNetAnalyzer.Scan
{
	public struct YesNo
	{
		public const string YES = "YES";
		public const string NO = "NO";

		private bool value;

		public YesNo(string yesNo)
		{
			// Only the exact text "YES" gives true; "yes", "Y", empty and null all give false.
			// Converting back to string always yields YES or NO.
			value = (yesNo == YES);
		}

		public YesNo(bool yesNo)
		{
			value = yesNo;
		}

		public static implicit operator bool (YesNo yesNo)
		{
			return yesNo.value;
		}

		public static implicit operator string (YesNo yesNo)
		{
			return (yesNo) ? YES : NO;
		}

		public static implicit operator YesNo (string yesNo)
		{
			return new YesNo(yesNo);
		}

		public static implicit operator YesNo (bool yesNo)
		{
			return new YesNo(yesNo);
		}
	}
}
