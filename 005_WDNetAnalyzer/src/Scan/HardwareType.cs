/*
 * Represents a hardware category as a string-backed value with three uppercase instances, each
 * registered in nameMap by its constructor for reverse lookup.
 */
using System;
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public struct HardwareType
	{
		private string name;

		private static Dictionary<string, HardwareType> nameMap = new Dictionary<string, HardwareType>();

		public static HardwareType Unknown = new HardwareType("UNKNOWN");
		public static HardwareType Processor = new HardwareType("PROCESSOR");
		public static HardwareType Memory = new HardwareType("MEMORY");

		public HardwareType(string name)
		{
			this.name = name;
			nameMap[name] = this;
		}

		public static implicit operator string(HardwareType deviceType)
		{
			return deviceType.name;
		}

		public static implicit operator HardwareType(string name)
		{
			// Uses a plain indexer: "PROCESSOR" gives Processor. "processor" or any unregistered
			// text throws KeyNotFoundException, and null throws ArgumentNullException.
			return nameMap[name];
		}

		public override string ToString()
		{
			return name;
		}
	}
}
