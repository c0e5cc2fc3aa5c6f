using System;
using System.Linq;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// DALMEVIA device models.
    /// </summary>
    public enum eDeviceModels
    {
        /// <summary>
        /// Not a DALMEVIA Product.
        /// </summary>
        None,

        /// <summary>
        /// My Book Live discoverable device.
        /// </summary>
        MyBookLive = 1,

        /// <summary>
        /// My Book Live Duo discoverable device.
        /// </summary>
        MyBookLiveDuo = 2,

        /// <summary>
        /// My Cloud discoverable device.
        /// </summary>
        MyCloud = 3,

        /// <summary>
        /// My Cloud WiFi discoverable device.
        /// </summary>
        MyCloudWiFi = 4,

        /// <summary>
        /// My Cloud EX4 discoverable device.
        /// </summary>
        MyCloudEX4 = 5
    }

    /// <summary>
    /// The discoverable device interface.
    /// </summary>
    public interface IDiscoverableDevice
    {
        #region Product

        /// <summary>
        /// The device model.
        /// </summary>
        eDeviceModels Model { get; }

        /// <summary>
        /// Is it a My Book Live device?
        /// </summary>
        bool IsMyBookLive { get; }


        /// <summary>
        /// Is it a My Book Live Duo device?
        /// </summary>
        bool IsMyBookLiveDuo { get; }

        /// <summary>
        /// Is it a My Book Live or a My Book Live Duo device?
        /// </summary>
        bool IsMyBookLiveOrMyBookLiveDuo { get; }
        

        /// <summary>
        /// Is it a My Cloud device?
        /// </summary>
        bool IsMyCloud { get; }

        /// <summary>
        /// Is it a My Cloud WiFi device?
        /// </summary>
        bool IsMyCloudWiFi { get; }

        /// <summary>
        /// Is it a My Cloud EX4 device?
        /// </summary>
        bool IsMyCloudEX4 { get; }

        /// <summary>
        /// Does the device require a firmware version.
        /// </summary>
        bool IsMinimumFirmwareVersionRequired { get; }

        /// <summary>
        /// The minimum firmware version required to be compatible with the app, if any.
        /// </summary>
        System.Version MinimumFirmwareVersionRequired {get;}

        /// <summary>
        /// The public share name.
        /// </summary>
        string PublicSharePath { get; }

        /// <summary>
        /// Product name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Product Model Number.
        /// </summary>
        string ModelNumber { get; }

        /// <summary>
        /// Product UPnP disovery URI.
        /// </summary>
        string UPnPDisoveryUri { get; }

        /// <summary>
        /// The product short name.
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// The Online Learn Center server.
        /// </summary>
        string OLCServer { get; set; }

        /// <summary>
        /// The culture name to load the corresponding documentation.
        /// </summary>
        string CultureName { get; set; }

        /// <summary>
        /// The product Online Learn Center URL.
        /// </summary>
        string OnlineLearningCenterURL { get; }

        /// <summary>
        /// The user manual URL.
        /// </summary>
        string UserManualURL { get; }

        /// <summary>
        /// The DALMEVIA support URL.
        /// </summary>
        string WDSupportURL { get; }

        /// <summary>
        /// The DALMEVIA software URL.
        /// </summary>
        string WDSoftwareURL { get; }

        /// <summary>
        /// The DALMEVIA Store URL.
        /// </summary>
        string WDStoreURL { get; }

        /// <summary>
        /// The privacy policy URL.
        /// </summary>
        string PrivacyPolicyURL { get; }

        /// <summary>
        /// Upload content URL.
        /// </summary>
        string UploadContent { get; }

        /// <summary>
        /// Back up my files URL.
        /// </summary>
        string BackUpMyFilesURL { get; }


        /// <summary>
        /// Access from mobile URL.
        /// </summary>
        string AccessMobileURL { get; }

        /// <summary>
        /// Download My Cloud software URL.
        /// </summary>
        string DownloadWDSoftwareURL { get; }


        #endregion

    }
}
