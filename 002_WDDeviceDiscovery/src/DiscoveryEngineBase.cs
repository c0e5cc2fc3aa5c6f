/*
 * Base for the engines that scan the network. A subclass reports what it finds through the three
 * protected Fire methods, which raise DeviceAdded, DeviceRemoved and DiscoveryFinished.
 * DeviceDiscovery attaches its handlers before calling Init and later calls StartScanning.
 * DeviceDiscovery ignores DiscoveryFinished while any engine still has IsScanning set.
 */
using System.Collections.Generic;
using TelroRel;
using WDUPnP;

namespace WDDeviceDiscovery
{
    public abstract class DiscoveryEngineBase
    {
        #region Fields (1) 

        protected Logger _Logger;

        #endregion Fields 

        #region Constructors (1) 

        protected DiscoveryEngineBase()
        {
        }

        #endregion Constructors 

        #region Properties (4) 

        protected Logger Logger
        {
            get
            {
                // When no logger was given, a default Logger is created on first use and kept.
                if (_Logger == null)
                    _Logger = new Logger();
                return _Logger;
            }
            set
            {
                _Logger = value;
            }
        }
        /// <summary>
        /// Set by the subclass; DeviceDiscovery reads it across all engines to decide whether a
        /// scan round is over.
        /// </summary>
        public bool IsScanning { get; set; }
        public bool IsLogDiscoveryEvents { get; set; }
        #endregion Properties 

        #region Delegates and Events (4) 

        // Events (3) 

        public event DeviceAddedDelegate DeviceAdded;

        public event DeviceRemovedDelegate DeviceRemoved;

        public event DiscoveryFinishedDelegate DiscoveryFinished;

        // Delegates (3) 

        public delegate void DeviceAddedDelegate(WDUPnP.Device device, DeviceDiscovery.Protocols howFound);
        public delegate void DeviceRemovedDelegate(WDUPnP.Device device);
        public delegate void DiscoveryFinishedDelegate();

        #endregion Delegates and Events 

        #region Methods (7) 

        // Public Methods (5) 

        public abstract string GetVersion();
        public abstract void Init(List<DiscoverableDevice> DeviceTypes, string appFolderPath, string appLogFolder);

        public abstract void Monitor();

        public abstract void StartScanning();

        public abstract void StopScanning();

        public abstract void Uninit();

        // Protected Methods (2) 

        protected void FireDeviceAddedEvent(Device device, DeviceDiscovery.Protocols howFound)
        {
            // Runs the handlers on the calling thread; with no subscriber the report is dropped.
            if (DeviceAdded != null)
                DeviceAdded(device, howFound);
        }
        protected void FireDeviceRemovedEvent(Device device)
        {
            if (DeviceRemoved != null)
                DeviceRemoved(device);
        }
        protected void FireDiscoveryFinishedEvent()
        {
            if (DiscoveryFinished != null)
                DiscoveryFinished();
        }

        #endregion Methods 
    }
}
