using System;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// My Book Live Duo discoverable device.
    /// </summary>
    public class MyBookLiveDuo : DiscoverableDevice
    {
        /// <summary>
        /// The device model.
        /// </summary>
        public override eDeviceModels Model
        {
            // The My Book Live Duo model id. This class sets IsMyBookLiveDuo, not IsMyBookLive.
            get { return eDeviceModels.MyBookLiveDuo; }
        }


        /// <summary>
        /// Is it a My Book Live Duo device?
        /// </summary>
        public override bool IsMyBookLiveDuo
        {
            get { return true; }
        }

        /// <summary>
        /// Is it a My Book Live or a My Book Live Duo device?
        /// </summary>
        public override bool IsMyBookLiveOrMyBookLiveDuo
        {
            get { return true; }
        }

        /// <summary>
        /// Does the device require a firmware version.
        /// </summary>
        public override bool IsMinimumFirmwareVersionRequired
        {
            get { return true; }
        }

        /// <summary>
        /// The minimum firmware version required to be compatible with the app, if any.
        /// </summary>
        public override System.Version MinimumFirmwareVersionRequired
        {
            get
            {
                // Same minimum firmware version as My Book Live, created lazily and cached.
                if (this._MinimumFirmwareVersionRequired == null)
                {
                    this._MinimumFirmwareVersionRequired = new Version("2.32.0.0");
                }
                return this._MinimumFirmwareVersionRequired;
            }
        }

        /// <summary>
        /// Product name.
        /// </summary>
        public override string Name
        {
            get { return "My Book Live Duo"; }
        }

        /// <summary>
        /// Product Model Number.
        /// </summary>
        public override string ModelNumber
        {
            // Model number filter passed to the engines. It differs from My Book Live only in the
            // digit.
            get { return "AP2NC"; }
        }

        /// <summary>
        /// Product model name.
        /// </summary>
        public override string ModelName
        {
            get { return "MyBookLiveDuo"; }
        }

        /// <summary>
        /// Product UPnP disovery URI.
        /// </summary>
        public override string UPnPDisoveryUri
        {
            // The URN adds the model number as a suffix, which keeps UPnP discovery of the Duo
            // apart from My Book Live.
            get { return "urn:schemas-upnp-org:device:WdNAS-AP2NC:1"; }
        }

        /// <summary>
        /// The product short name.
        /// </summary>
        public override string ShortName
        {
            get { return "mbld"; }
        }

        /// <summary>
        /// The user manual URL.
        /// </summary>
        public override string UserManualURL
        {
            get { return "http://products.vendor.example/?type=um&id=wdfmb_liveduo"; }
        }

        /// <summary>
        /// The DALMEVIA support URL.
        /// </summary>
        public override string WDSupportURL
        {
            get { return "http://support.vendor.example/product/install.asp?groupid=903"; }
        }

        /// <summary>
        /// The privacy policy URL.
        /// </summary>
        public override string PrivacyPolicyURL
        {
            get { return "http://shop.vendor.example/?id=wdfmb_liveduo&type=privacypolicy"; }
        }

        /// <summary>
        /// The DALMEVIA Store URL.
        /// </summary>
        public override string WDStoreURL
        {
            get { return "http://shop.vendor.example/?id=wdfmb_liveduo&type=wdstore"; }
        }

    }
}
