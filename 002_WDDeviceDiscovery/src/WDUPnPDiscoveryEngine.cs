using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TelroRel;
using WDUPnP;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// WDUPnP discovery engine.
    /// </summary>
    internal class WDUPnPDiscoveryEngine : DiscoveryEngineBase
    {
        #region Fields

        UPnP _UPnPDiscovery;

        private string _EngineVersion = "";

        #endregion


        #region Constructor

        /// <summary>
        /// The discovery engine class constructor.
        /// </summary>
        /// <param name="logger">The logger instance. Null if not used.</param>
        public WDUPnPDiscoveryEngine(Logger logger = null)
        {
            this.Logger = logger;
        }

        #endregion

        #region DiscoveryEngineBase

        /// <summary>
        /// Initialize the discovery engine.
        /// </summary>
        /// <param name="deviceTypes">The list of the supported device which describes the device model number that have to be discovered and the URN.</param>
        /// <param name="appFolderPath">App folder path.</param>
        /// <param name="appLogFolder">App log folder path.</param>
        public override void Init(List<DiscoverableDevice> deviceTypes, string appFolderPath, string appLogFolder)
        {
            // Only the listed device type URNs are reported. The list follows the order of the
            // device types.
            this._UPnPDiscovery = new UPnP();
            this._UPnPDiscovery.IncludeDeviceTypes = deviceTypes.Select(dd => dd.UPnPDisoveryUri).ToList();

            this._UPnPDiscovery.DeviceAdded += OnDeviceFound;
            this._UPnPDiscovery.DeviceRemoved += OnDeviceRemoved;
            this._UPnPDiscovery.DiscoveryFinished += OnDiscoveryFinished;
        }

        /// <summary>
        /// Get the discovery protocol engine version and required components version, if any.
        /// </summary>
        /// <returns></returns>
        public override string GetVersion()
        {
            if (string.IsNullOrEmpty(_EngineVersion))
            {
                // Loads WDUPnP.dll from the folder of this assembly. The result is
                // cached once a version has been read.
                var assembly = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "WDUPnP.dll"));
                string version = assembly.GetName().Version.ToString();
                _EngineVersion = "WDUPnP " + version;
            }
            return _EngineVersion;
        }

        /// <summary>
        /// Starting the documentEngine scanning.
        /// </summary>
        public override void StartScanning()
        {
            this.IsScanning = true;

            // Refresh runs on a pool thread. The finish is reported through the DiscoveryFinished
            // event, not when this task ends.
            Task.Factory.StartNew(() => this.StartScanning_Task());

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("WDUPnPDiscoveryEngine::StartScanning", this.GetVersion());
            }
        }

        /// <summary>
        /// Stopping the documentEngine scanning.
        /// </summary>
        public override void StopScanning()
        {
            this.IsScanning = false;
            this._UPnPDiscovery.Stop();

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("WDUPnPDiscoveryEngine::StopScanning", string.Empty);
            }
        }

        /// <summary>
        /// WDUPnP monitor does nothing.
        /// </summary>
        public override void Monitor()
        {

        }

        /// <summary>
        /// Release the discovery engine.
        /// </summary>
        public override void Uninit()
        {
        }

        #endregion

        #region Protocol Specific


        /// <summary>
        /// This event is fired when a device is found or a device's presence has been renewed.
        /// </summary>
        /// <param name="device">The device details.</param>
        private void OnDeviceFound(Device device)
        {
            // A device found by UPnP is also marked reachable over HTTP.
            device.FoundByUPnP = true;
            device.FoundByHTTP = true;

            FireDeviceAddedEvent(device, DeviceDiscovery.Protocols.UPnP);

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("WDUPnPDiscoveryEngine::OnDeviceFound", device.FriendlyName + " " + device.IP);
            }
        }

        /// <summary>
        /// This event is fired when a device is removed (bye-bye or time-out).
        /// </summary>
        /// <param name="device">The device details.</param>
        private void OnDeviceRemoved(Device device)
        {
            // Only this engine forwards removals. The other two engines never raise removal
            // events.
            FireDeviceRemovedEvent(device);

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("WDUPnPDiscoveryEngine::OnDeviceRemoved", device.FriendlyName + " " + device.IP);
            }
        }

        /// <summary>
        /// This event is fired when a discovery has finished.
        /// </summary>
        private void OnDiscoveryFinished()
        {
            this.IsScanning = false;
            FireDiscoveryFinishedEvent();

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("WDUPnPDiscoveryEngine::OnDiscoveryFinished", string.Empty);
            }
        }

        private void StartScanning_Task()
        {
            this._UPnPDiscovery.Refresh(true, false);
        }

        #endregion 
    }
}
