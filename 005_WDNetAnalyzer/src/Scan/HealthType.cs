/*
 * Represents a health reading as a string-backed value with Unknown, Good and Bad instances, and
 * converts text case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public struct HealthType
	{
		private string name;

		private static Dictionary<string, HealthType> nameMap = new Dictionary<string, HealthType>();

		public static HealthType Unknown = new HealthType("Unknown");
		public static HealthType Good = new HealthType("good");
		public static HealthType Bad = new HealthType("bad");

		public HealthType(string name)
		{
			this.name = name;
			// Keys are stored in lowercase while name keeps its original case, so Good converts
			// back to "good" and Unknown to "Unknown".
			nameMap[name.ToLower()] = this;
		}

		public static implicit operator string(HealthType healthType)
		{
			return healthType.name;
		}

		public static implicit operator HealthType(string name)
		{
			// Null or empty text stays Unknown. Otherwise "GOOD" matches Good through its
			// lowercase key, and unregistered text such as "fair" throws KeyNotFoundException.
			HealthType healthType = Unknown;

			if (!String.IsNullOrEmpty(name))
			{
				string lowerName = name.ToLower();
				healthType = nameMap[lowerName];
			}

			return healthType;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
