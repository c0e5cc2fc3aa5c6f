/*
 * Represents a device status as a named value that can be looked up from text without regard to
 * case. Each constructor call registers the instance under its lower-cased name. The implicit
 * conversion from string looks the name up there and falls back to Unknown.
 */
using System;
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
    public struct DeviceStatus
    {
        /// <summary>
        /// This must stay declared before the predefined statuses. Static initializers run in text
        /// order, and each of those constructors writes into this map.
        /// </summary>
        private static Dictionary<string,DeviceStatus> nameMap = new Dictionary<string,DeviceStatus>();
        public static DeviceStatus Unknown = new DeviceStatus("Unknown");
        public static DeviceStatus Initializing = new DeviceStatus("initializing");
        public static DeviceStatus Ready = new DeviceStatus("ready");
        private string name;
        public DeviceStatus(string name)
        {
            this.name = name;
            nameMap[name.ToLower()] = this;
        }
        public static implicit operator string(DeviceStatus deviceStatus)
        {
            return deviceStatus.name;
        }
        /// <summary>
        /// Example: "READY" and "ready" both give Ready. Null, empty or an unregistered name such
        /// as "busy" gives Unknown.
        /// </summary>
        public static implicit operator DeviceStatus(string name)
        {
            DeviceStatus status = Unknown;
            if (!string.IsNullOrEmpty(name))
            {
                var nameLower = name.ToLower();
                DeviceStatus foundStatus;
                if (nameMap.TryGetValue(nameLower, out foundStatus))
                {
                    status = foundStatus;
                }
            }
            return status;
        }
        public override string ToString()
        {
            return name;
        }
    }
}
