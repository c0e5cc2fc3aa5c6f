/*
 * Describes one kind of device that discovery can recognize. Subclasses supply the names, the
 * model number, the discovery URI and the support links. Each virtual model flag answers false
 * unless overridden. The help and download URLs are built from OLCServer plus a query string
 * holding "device=" with ShortName and, for most of them, "language=" with CultureName.
 * DeviceDiscovery matches a found device to one of these by ModelNumber and copies the four image
 * paths onto it.
 */
using System;
using WDUPnP;

namespace WDDeviceDiscovery
{
    public abstract class DiscoverableDevice : IDiscoverableDevice
    {
        #region Constructors (1) 

        /// <summary>
        /// Sets defaults for OLCServer and CultureName. Both stay settable, and every URL property
        /// reads them on each get, so later changes show up at once.
        /// </summary>
        public DiscoverableDevice()
        {
            OLCServer = "http://setup.example";
            CultureName = "en-US";
        }

        #endregion Constructors 

        #region Properties (9) 

        public abstract string UserManualURL { get; }
        public abstract string WDSupportURL { get; }
        public abstract string PrivacyPolicyURL { get; }
        public abstract string WDStoreURL { get; }
        public virtual eDeviceModels Model { get { return eDeviceModels.None; } }
        public virtual bool IsMyBookLive { get { return false; } }
        public virtual bool IsMyBookLiveDuo { get { return false; } }
        /// <summary>
        /// Gives its own answer and is not built from IsMyBookLive or IsMyBookLiveDuo, so a
        /// subclass must override it as well.
        /// </summary>
        public virtual bool IsMyBookLiveOrMyBookLiveDuo { get { return false; } }
        public virtual bool IsMyCloud { get { return false; } }
        public virtual bool IsMyCloudEX2 { get { return false; } }
        public virtual bool IsMyCloudWiFi { get { return false; } }
        public virtual bool IsMyCloudEX4 { get { return false; } }

        protected string DeviceParameter
        {
            get
            {
                // ShortName goes in as is, with no escaping; a ShortName of "abc" yields
                // "device=abc".
                return "device=" + ShortName;
            }
        }

        protected string LanguageParameter
        {
            get
            {
                // With the default culture this gives "language=en-US".
                return "language=" + CultureName;
            }
        }

        #endregion Properties 
        #region Fields (2) 

        protected System.Version _MinimumFirmwareVersionRequired;

        #endregion Fields 
        #region Properties (14) 

        // Abstract Properties (5) 

        public abstract string Name { get; }
        /// <summary>
        /// DeviceDiscovery compares this, ignoring case, with a found device's ModelNumber before
        /// copying the image paths below.
        /// </summary>
        public abstract string ModelNumber { get; }
        public abstract string ModelName { get; }
        public abstract string UPnPDisoveryUri { get; }
        public abstract string ShortName { get; }

        // Virtual Properties (9) 

        public virtual bool IsMinimumFirmwareVersionRequired
        {
            get
            {
                return true;
            }
        }
        public virtual System.Version MinimumFirmwareVersionRequired
        {
            get
            {
                // Created on first read and kept when a subclass left the field unset, so the
                // getter never returns null.
                if (_MinimumFirmwareVersionRequired == null)
                    _MinimumFirmwareVersionRequired = new System.Version("0.0.0.0");
                return _MinimumFirmwareVersionRequired;
            }
        }
        public virtual string PublicSharePath
        {
            get
            {
                return "Public";    // The name of the Public folder on this device.
            }
        }

        // Auto Properties (7) 

        public string DeviceImagePath_Selected { get; set; }
        public string DeviceImagePath_NotSelected { get; set; }
        public string DeviceImagePath_Pressed { get; set; }
        public string DeviceImagePath_Rollover { get; set; }
        public string OLCServer { get; set; }
        public string CultureName { get; set; }

        // Virtual URL Properties (5) 

        public virtual string OnlineLearningCenterURL
        {
            get
            {
                // With ShortName "abc" and the default culture, this yields OLCServer followed by
                // "/?mod=product&device=abc&language=en-US".
                return OLCServer + "/?mod=product&" + DeviceParameter + "&" + LanguageParameter;
            }
        }
        public virtual string WDSoftwareURL
        {
            get
            {
                // Builds the same string as DownloadWDSoftwareURL.
                return OLCServer + "/?mod=download&" + DeviceParameter + "&" + LanguageParameter;
            }
        }
        public virtual string UploadContent
        {
            get
            {
                // The only URL here without the language parameter.
                return OLCServer + "/?mod=faqs&faq=uploadMedia&" + DeviceParameter;
            }
        }
        public virtual string BackUpMyFilesURL
        {
            get
            {
                return OLCServer + "/?mod=faqs&faq=backItUp&" + DeviceParameter + "&" + LanguageParameter;
            }
        }
        public virtual string AccessMobileURL
        {
            get
            {
                return OLCServer + "/?mod=faqs&faq=accessContent&" + DeviceParameter + "&" + LanguageParameter;
            }
        }
        public virtual string DownloadWDSoftwareURL
        {
            get
            {
                return OLCServer + "/?mod=download&" + DeviceParameter + "&" + LanguageParameter;
            }
        }

        #endregion Properties 
    }
}
