/*
 * Models device categories as a string-backed struct with a fixed set of static instances. Each
 * constructor call registers its name in a shared lookup, so implicit conversions work in both
 * directions between DeviceType and its display text. Scan classes declare DeviceType properties
 * as string XML elements and rely on these conversions.
 */
using System;
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public struct DeviceType
	{
		/// <summary>
		/// Display text, which may contain spaces. A default(DeviceType) leaves it null, so
		/// converting that value to string yields null.
		/// </summary>
		private string name;

		/// <summary>
		/// Every constructed DeviceType registers its name here, so the string-to-DeviceType
		/// conversion only finds names that were constructed first.
		/// </summary>
		private static Dictionary<string, DeviceType> nameMap = new Dictionary<string, DeviceType>();

		/// <summary>
		/// These initializers run after nameMap because static fields initialize in textual order.
		/// If nameMap were moved below them, each constructor call here would fail on a null
		/// dictionary.
		/// </summary>
		public static DeviceType Unknown = new DeviceType("Unknown");
		public static DeviceType Computer = new DeviceType("Computer");
		public static DeviceType Server = new DeviceType("Server");
		public static DeviceType Printer = new DeviceType("Printer");
		public static DeviceType PrintServer = new DeviceType("PrintServer");
		public static DeviceType Adapter = new DeviceType("Adapter");
		public static DeviceType Gateway = new DeviceType("Gateway");
		public static DeviceType GatewayWireless = new DeviceType("GatewayWireless");
		public static DeviceType AccessPointWireless = new DeviceType("Wireless Access Point");
		public static DeviceType NetworkDevice = new DeviceType("Network Device");
		public static DeviceType NetworkDrive = new DeviceType("Network Drive");
		public static DeviceType NetworkBridge = new DeviceType("Network Bridge");
		public static DeviceType Internet = new DeviceType("Internet");
		public static DeviceType Camera = new DeviceType("Camera");
		public static DeviceType DVR = new DeviceType("DVR");
		public static DeviceType MediaServer = new DeviceType("Media Server");
		public static DeviceType MediaRenderer = new DeviceType("Media Renderer");
		public static DeviceType MediaAdapter = new DeviceType("Media Adapter");
		public static DeviceType DigitalJukebox = new DeviceType("Digital Jukebox");
		public static DeviceType PhotoFrame = new DeviceType("Photo Frame");
		public static DeviceType PDA = new DeviceType("PDA");
		public static DeviceType GameConsole = new DeviceType("Game Console");
		public static DeviceType VOIP = new DeviceType("VOIP");
		public static DeviceType Modem = new DeviceType("Moem");
		public static DeviceType MassStorage = new DeviceType("MassStorage");
		public static DeviceType WdUnknown = new DeviceType("Western Digital Unknown Device");
		public static DeviceType WirelessGateway = new DeviceType("WirelessGateway");

		/// <summary>
		/// Registration uses the exact text, so a later DeviceType built with the same name
		/// replaces the earlier entry in nameMap.
		/// </summary>
		public DeviceType(string name)
		{
			this.name = name;
			nameMap[name] = this;
		}

		public static implicit operator string(DeviceType deviceType)
		{
			return deviceType.name;
		}

		/// <summary>
		/// Gives Unknown for any name not registered, including text from a file that is empty or
		/// differs in case or spelling.
		/// </summary>
		public static implicit operator DeviceType(string name)
		{
			DeviceType deviceType;
			// The match is exact and case-sensitive: "Media Server" gives MediaServer, but "media
			// server" gives Unknown. A null name makes TryGetValue throw ArgumentNullException.
			if (!nameMap.TryGetValue(name, out deviceType))
			{
				deviceType = Unknown;
			}
			return deviceType;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
