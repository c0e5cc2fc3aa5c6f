using System;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// My Cloud EX4 discoverable device.
    /// </summary>
    public class MyCloudEX4 : DiscoverableDevice
    {

        #region Product

        /// <summary>
        /// The device model.
        /// </summary>
        public override eDeviceModels Model
        {
            get { return eDeviceModels.MyCloudEX4; }
        }

        /// <summary>
        /// Is it a My Cloud EX4 device?
        /// </summary>
        public override bool IsMyCloudEX4
        {
            get { return true; }
        }

        /// <summary>
        /// Does the device require a firmware version.
        /// </summary>
        public override bool IsMinimumFirmwareVersionRequired
        {
            // This model requires a minimum firmware version, so the check applies.
            get { return true; }
        }

        /// <summary>
        /// The minimum firmware version required to be compatible with the app, if any.
        /// </summary>
        public override System.Version MinimumFirmwareVersionRequired
        {
            get
            {
                // Created lazily and cached in the base class field.
                if(this._MinimumFirmwareVersionRequired == null)
                {
                    this._MinimumFirmwareVersionRequired = new Version("1.0.0.0");
                }
                return this._MinimumFirmwareVersionRequired;
            }
        }

        /// <summary>
        /// Product name.
        /// </summary>
        public override string Name
        {
            get { return "My Cloud EX4"; }
        }

        /// <summary>
        /// Product Model Number.
        /// </summary>
        public override string ModelNumber
        {
            // Model number filter passed to the engines.
            get { return "LT4A"; }
        }


        /// <summary>
        /// Product model name.
        /// </summary>
        public override string ModelName
        {
            get { return "WDMyCloudEX4"; }
        }

        /// <summary>
        /// Product UPnP disovery URI.
        /// </summary>
        public override string UPnPDisoveryUri
        {
            get { return "urn:schemas-wd-com:device:WdNAS-DEV_0083:1"; }
        }

        /// <summary>
        /// The product short name.
        /// </summary>
        public override string ShortName
        {
            get { return "mcp4"; }
        }

        /// <summary>
        /// The user manual URL.
        /// </summary>
        public override string UserManualURL
        {
            get { return "http://products.vendor.example/?id=wdfmycloud_ex4&type=um"; }
        }

        /// <summary>
        /// The DALMEVIA support URL.
        /// </summary>
        public override string WDSupportURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloudex4&type=support"; }
        }

        /// <summary>
        /// The product privacy policy URL.
        /// </summary>
        public override string PrivacyPolicyURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloudex4&type=privacypolicy"; }
        }


        /// <summary>
        /// The product Store URL.
        /// </summary>
        public override string WDStoreURL
        {
            get { return "http://shop.vendor.example/?id=wdfmycloudex4&type=wdstore"; }
        }

        #endregion
    }
}
