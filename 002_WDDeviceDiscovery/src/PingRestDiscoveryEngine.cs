using PingRest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroRel;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// Ping Rest discovery engine.
    /// </summary>
    internal class PingRestDiscoveryEngine : DiscoveryEngineBase
    {
        #region Fields

        PingRest.PingRestDeviceDiscovery _PingRestDeviceDiscovery;

        private string _EngineVersion = "";

        #endregion


        #region Rest Api Timeouts

        /// <summary>
        /// Timeout list in milisecond, concerning the PingRest discovery.
        /// </summary>
        List<int> _RestTimeoutList = new List<int>() { 100, 300, 500, 1000, 1500, 2000, 2500, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000 };
        /// <summary>
        /// The index advances after each StartScanning call and stops at the last entry. For
        /// example, the first scan waits 100 ms, the second 300 ms, and the fifteenth and every
        /// later scan 10000 ms. The index is never reset.
        /// </summary>
        int _RestTimeoutListIndex = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// The discovery engine class constructor.
        /// </summary>
        /// <param name="logger">The logger instance. Null if not used.</param>
        public PingRestDiscoveryEngine(Logger logger = null)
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
            // Only the model numbers are used. REST probing does not use the UPnP URNs.
            List<string> modelNumbers = deviceTypes.Select(dd => dd.ModelNumber).ToList();
                
            this._PingRestDeviceDiscovery = new PingRestDeviceDiscovery(modelNumbers, this.Logger);
            this._PingRestDeviceDiscovery.DeviceAdded += OnDeviceFound;
        }

        /// <summary>
        /// Get the discovery protocol engine version and required components version, if any.
        /// </summary>
        /// <returns></returns>
        public override string GetVersion()
        {
            if (string.IsNullOrEmpty(_EngineVersion))
            {
                // Loads PingRest.dll from the folder of this assembly. The result is
                // cached, so this runs at most once while the version is non-empty.
                var assembly = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "PingRest.dll"));
                string version = assembly.GetName().Version.ToString();
                _EngineVersion = "PingRest " + version;
            }
            return _EngineVersion;
        }

        /// <summary>
        /// Starting the documentEngine scanning.
        /// </summary>
        public override void StartScanning()
        {
            // Set before the task is queued, so the flag is already true when the background
            // refresh starts.
            this.IsScanning = true;

            // The timeout is read into a local before the index moves, so the task gets this
            // scan's value and not the next one.
            int timeout = _RestTimeoutList[_RestTimeoutListIndex];
            // Refresh blocks, so it runs on a pool thread. Discovery finishes when Refresh
            // returns.
            Task.Factory.StartNew(() => this.StartScanning_Task(timeout));
            if (_RestTimeoutListIndex < _RestTimeoutList.Count - 1)
            {
                _RestTimeoutListIndex++;
            }

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("PingRestDiscoveryEngine::StartScanning", this.GetVersion());
            }
        }

        /// <summary>
        /// Stopping the documentEngine scanning.
        /// </summary>
        public override void StopScanning()
        {
            this.IsScanning = false;
            this._PingRestDeviceDiscovery.Stop();

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("PingRestDiscoveryEngine::StopScanning", string.Empty);
            }
        }

        /// <summary>
        /// PingRestDiscoveryEngine monitor does nothing.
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
        /// Maps a PingRest device to the shared device type. REST gives no UDN, presentation URL or
        /// document URL, so the IP-based URL is used for both.
        /// </summary>
        void OnDeviceFound(PingRest.Device device)
        {
            WDUPnP.Device WDevice = new WDUPnP.Device();

            // Network
            WDevice.IP = device.IPAddress;
            // Set to an empty string rather than null, because REST reports no UDN.
            WDevice.UDN = "";
            WDevice.PresentationURLUsingIPAddress = "http://" + device.IPAddress;

            // Helpers
            WDevice.FriendlyName = device.HostName;
            WDevice.SerialNumber = device.SerialNumber;
            WDevice.RESTFailed = device.RESTFailed;

            // Standard
            WDevice.ModelDescription = device.ModelDescription;
            WDevice.Manufacturer = device.Manufacturer;
            WDevice.ModelNumber = device.ModelNumber;
            WDevice.PresentationURL = WDevice.PresentationURLUsingIPAddress;
            WDevice.Type = device.Type;
            WDevice.DocumentURL = WDevice.PresentationURLUsingIPAddress;
            WDevice.MacAddress = device.MacAddress;

            // Source
            WDevice.FoundByUPnP = false;
            WDevice.FoundByHTTP = true;

            FireDeviceAddedEvent(WDevice, DeviceDiscovery.Protocols.HTTP);

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("PingRestDiscoveryEngine::OnDeviceFound", WDevice.FriendlyName + " " + WDevice.IP);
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
                this.Logger.Log("PingRestDiscoveryEngine::OnDiscoveryFinished", string.Empty);
            }
        }


        /// <summary>
        /// Finish is reported even if no device answered. An exception from Refresh is logged and
        /// the finish is still reported.
        /// </summary>
        private void StartScanning_Task(int restTimeOut)
        {
            try
            {
                this._PingRestDeviceDiscovery.Refresh(restTimeOut);
            }
            catch (Exception ex)
            {
                this.Logger.LogError("PingRestDiscoveryEngine::StartScanning_Task", ex.Message, ex);
            }
            OnDiscoveryFinished();
        }

        #endregion
    }
}
