namespace WDDeviceDiscovery
{
    /// <summary>
    /// My Cloud WiFi discoverable device.
    /// </summary>
    public class MyCloudWiFi : DiscoverableDevice
    {

        #region Product

        /// <summary>
        /// The device model.
        /// </summary>
        public override eDeviceModels Model
        {
            get { return eDeviceModels.MyCloudWiFi; }
        }

        /// <summary>
        /// Is it a My Cloud WiFi device?
        /// </summary>
        public override bool IsMyCloudWiFi
        {
            get { return true; }
        }

        /// <summary>
        /// Does the device require a firmware version.
        /// </summary>
        public override bool IsMinimumFirmwareVersionRequired
        {
            // No firmware gate applies to this model.
            get { return false; }
        }

        /// <summary>
        /// Product name.
        /// </summary>
        public override string Name
        {
            get { return "My Cloud WiFi"; }
        }

        /// <summary>
        /// Product Model Number.
        /// </summary>
        public override string ModelNumber
        {
            // Model number filter passed to the engines.
            get { return "sqwifi"; }
        }


        /// <summary>
        /// Product model name.
        /// </summary>
        public override string ModelName
        {
            get { return "WDMyCloudWiFi"; }
        }

        /// <summary>
        /// Product UPnP disovery URI.
        /// </summary>
        public override string UPnPDisoveryUri
        {
            // UPnP device type URN used to filter discovery results.
            get { return "urn:schemas-wd-com:device:WdNAS-DEV_0067:1"; }
        }

        /// <summary>
        /// The product short name.
        /// </summary>
        public override string ShortName
        {
            get { return "mcw"; }
        }

        /// <summary>
        /// The user manual URL.
        /// </summary>
        public override string UserManualURL
        {
            get { return "http://products.vendor.example/?id=wdfmycloudwifif&type=um"; }
        }

        /// <summary>
        /// The DALMEVIA support URL.
        /// </summary>
        public override string WDSupportURL
        {
            get { return "http://support.vendor.example/?id=wdfmycloudwifi&type=support"; }
        }

        /// <summary>
        /// The product privacy policy URL.
        /// </summary>
        public override string PrivacyPolicyURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloudwifi&type=privacypolicy"; }
        }


        /// <summary>
        /// The product Store URL.
        /// </summary>
        public override string WDStoreURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloudwifi&type=wdstore"; }
        }

        #endregion
    }
}
