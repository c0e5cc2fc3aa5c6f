namespace WDDeviceDiscovery
{
    /// <summary>
    /// My Cloud discoverable device.
    /// </summary>
    public class MyCloud : DiscoverableDevice
    {

        #region Product

        /// <summary>
        /// The device model.
        /// </summary>
        public override eDeviceModels Model
        {
            get { return eDeviceModels.MyCloud; }
        }

        /// <summary>
        /// Is it a My Cloud device?
        /// </summary>
        public override bool IsMyCloud
        {
            get { return true; }
        }

        /// <summary>
        /// Does the device require a firmware version.
        /// </summary>
        public override bool IsMinimumFirmwareVersionRequired
        {
            // No firmware gate applies to this model, so MinimumFirmwareVersionRequired is not
            // overridden here.
            get { return false; }
        }

        /// <summary>
        /// Product name.
        /// </summary>
        public override string Name
        {
            get { return "DALMEVIA My Cloud"; }
        }

        /// <summary>
        /// Product Model Number.
        /// </summary>
        public override string ModelNumber
        {
            // Model number filter passed to the engines.
            get { return "sq"; }
        }


        /// <summary>
        /// Product model name.
        /// </summary>
        public override string ModelName
        {
            get { return "WDMyCloud"; }
        }

        /// <summary>
        /// Product UPnP disovery URI.
        /// </summary>
        public override string UPnPDisoveryUri
        {
            // Uses the schemas-wd-com domain, unlike the My Book Live URNs, which use
            // schemas-upnp-org.
            get { return "urn:schemas-wd-com:device:WdNAS-DEV_0064:1"; }
        }

        /// <summary>
        /// The product short name.
        /// </summary>
        public override string ShortName
        {
            get { return "mc"; }
        }

        /// <summary>
        /// The user manual URL.
        /// </summary>
        public override string UserManualURL
        {
            get { return "http://products.vendor.example/?id=wdfmycloud&type=um"; }
        }

        /// <summary>
        /// The DALMEVIA support URL.
        /// </summary>
        public override string WDSupportURL
        {
            get { return "http://products.vendor.example/?id=wdfmycloud&type=support"; }
        }

        /// <summary>
        /// The product privacy policy URL.
        /// </summary>
        public override string PrivacyPolicyURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloud&type=privacypolicy"; }
        }


        /// <summary>
        /// The product Store URL.
        /// </summary>
        public override string WDStoreURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloud&type=wdstore"; }
        }

        #endregion
    }
}
