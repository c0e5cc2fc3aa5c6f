using System;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// My Book Live device.
    /// </summary>
    public class MyBookLive : DiscoverableDevice
    {
        /// <summary>
        /// The device model.
        /// </summary>
        public override eDeviceModels Model
        {
            // The My Book Live model id, used by the shared device list.
            get { return eDeviceModels.MyBookLive; }
        }

        /// <summary>
        /// Is it a My Book Live device?
        /// </summary>
        public override bool IsMyBookLive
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
            // Unlike My Cloud and My Cloud WiFi, this model has a minimum firmware check.
            get { return true; }
        }

        /// <summary>
        /// The minimum firmware version required to be compatible with the app, if any.
        /// </summary>
        public override System.Version MinimumFirmwareVersionRequired
        {
            get
            {
                // Created lazily and cached in the base class field, so every call returns the
                // same Version object.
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
            get { return "My Book Live"; }
        }

        /// <summary>
        /// Product Model Number.
        /// </summary>
        public override string ModelNumber
        {
            // Passed to the discovery engines as the model number filter. The native and REST
            // engines match devices against it.
            get { return "AP1NC"; }
        }

        /// <summary>
        /// Product model name.
        /// </summary>
        public override string ModelName
        {
            get { return "MyBookLive"; }
        }

        /// <summary>
        /// Product UPnP disovery URI.
        /// </summary>
        public override string UPnPDisoveryUri
        {
            // The UPnP engine and the native engine use this URN to select which devices to
            // report.
            get { return "urn:schemas-upnp-org:device:WdNAS:1"; }
        }

        /// <summary>
        /// The product short name.
        /// </summary>
        public override string ShortName
        {
            get { return "mbl"; }
        }

        /// <summary>
        /// The user manual URL.
        /// </summary>
        public override string UserManualURL
        {
            get { return "http://products.vendor.example/?type=um&id=wdfmb_live"; }
        }

        /// <summary>
        /// The DALMEVIA support URL.
        /// </summary>
        public override string WDSupportURL
        {
            get { return "http://support.vendor.example/product/install.asp?groupid=902"; }
        }

        /// <summary>
        /// The privacy policy URL.
        /// </summary>
        public override string PrivacyPolicyURL
        {
            get { return "http://shop.vendor.example/?id=wdfmb_live&type=privacypolicy"; }
        }

        /// <summary>
        /// The DALMEVIA Store URL.
        /// </summary>
        public override string WDStoreURL
        {
            get { return "http://shop.vendor.example/?id=wdfmb_live&type=wdstore"; }
        }
    }
}
