/*
 * Represents a software entry's status as a string-backed value with six uppercase instances, from
 * Unknown to Disabled. Each is registered in nameMap by its constructor, so text can be turned
 * back into the matching instance.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public struct SoftwareStatus
	{
		private string name;

		private static Dictionary<string, SoftwareStatus> nameMap = new Dictionary<string, SoftwareStatus>();

		public static SoftwareStatus Unknown = new SoftwareStatus("UNKNOWN");
		public static SoftwareStatus Installed = new SoftwareStatus("INSTALLED");
		public static SoftwareStatus Running = new SoftwareStatus("RUNNING");
		public static SoftwareStatus Stopped = new SoftwareStatus("STOPPED");
		public static SoftwareStatus Enabled = new SoftwareStatus("ENABLED");
		public static SoftwareStatus Disabled = new SoftwareStatus("DISABLED");

		public SoftwareStatus(string name)
		{
			this.name = name;
			nameMap[name] = this;
		}

		public static implicit operator string(SoftwareStatus deviceType)
		{
			return deviceType.name;
		}

		public static implicit operator SoftwareStatus(string name)
		{
			// The lookup is case-sensitive and has no fallback: "RUNNING" gives Running, but
			// "Running" or an unlisted status throws KeyNotFoundException instead of returning
			// Unknown.
			return nameMap[name];
		}

		public override string ToString()
		{
			return name;
		}
	}
}
