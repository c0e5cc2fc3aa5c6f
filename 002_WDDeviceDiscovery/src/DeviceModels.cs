using System;
using System.Collections.Generic;
using System.Linq;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// Tells the device models this application supports apart from other devices found on the
    /// network.
    /// </summary>
    public static class DeviceModels
    {
        #region Fields (1) 

        /// <summary>
        /// One instance of each supported DiscoverableDevice type, the source of the known model
        /// names.
        /// </summary>
        static readonly List<DiscoverableDevice> _KnownDeviceTypes = new List<DiscoverableDevice>()
        {
            new MyBookLive(), new MyBookLiveDuo(), new MyCloud(), new MyCloudWiFi(), new MyCloudEX4()
        };

        #endregion Fields 

        #region Methods (1) 

        // Public Methods (1) 

        /// <summary>
        /// True when modelName (a device's UPnP model name) is the ModelName of one of the
        /// supported device types. Matching ignores case; null or empty is never known.
        /// </summary>
        public static bool IsKnownDeviceModel(string modelName)
        {
            if (String.IsNullOrEmpty(modelName))
                return false;
            return _KnownDeviceTypes.Any((dt) => String.Compare(dt.ModelName, modelName, true) == 0);
        }

        #endregion Methods 
    }
}
