/*
 * Represents a software category as a string-backed value registered by uppercase name.
 * OperatingSystem and AntiVirus contain a space, so their text must be exactly "OPERATING SYSTEM"
 * or "ANTI VIRUS".
 */
using System;
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public struct SoftwareType
	{
		private string name;

		private static Dictionary<string, SoftwareType> nameMap = new Dictionary<string, SoftwareType>();

		public static SoftwareType Unknown = new SoftwareType("UNKNOWN");
		public static SoftwareType Firmware = new SoftwareType("FIRMWARE");
		public static SoftwareType OperatingSystem = new SoftwareType("OPERATING SYSTEM");
		public static SoftwareType AntiVirus = new SoftwareType("ANTI VIRUS");
		public static SoftwareType Application = new SoftwareType("APPLICATION");

		public SoftwareType(string name)
		{
			this.name = name;
			nameMap[name] = this;
		}

		public static implicit operator string(SoftwareType deviceType)
		{
			return deviceType.name;
		}

		public static implicit operator SoftwareType(string name)
		{
			// Any unregistered text throws KeyNotFoundException, so an unexpected value does not
			// fall back to Unknown.
			return nameMap[name];
		}

		public override string ToString()
		{
			return name;
		}
	}
}
