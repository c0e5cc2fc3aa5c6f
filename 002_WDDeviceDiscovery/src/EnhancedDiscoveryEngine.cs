using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelroRel;
using WDUPnP;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// Enhanced Discovery Engine.
    /// </summary>
    internal class EnhancedDiscoveryEngine : DiscoveryEngineBase
    {
        #region Unmanaged struct and Delegate

        /// <summary>
        /// Device added callback event from the unmanaged discovery.
        /// </summary>
        /// <param name="ipAddress">IP Address of the device.</param>
        /// <param name="friendlyName">Friendly Name of the device.</param>
        /// <param name="serialNumber">Serial Number of the device.</param>
        /// <param name="protocol">Protocol used to discover the device: UPnP, REST or HNAP.</param>
        /// <param name="REST_Failed">Did RestAPI failed for this device?</param>
        /// <param name="modelDescription">Model Description of the device.</param>
        /// <param name="manufacturer">Manufacturer of the device.</param>
        /// <param name="modelNumber">Model Number of the device.</param>
        /// <param name="presentationURL">PresentationURL of the device.</param>
        /// <param name="UDN">UDN of the device.</param>
        /// <param name="type">Type of the device.</param>
        /// <param name="documentURL">DocumentURL of the device.</param>
        /// <param name="MACAddress">MAC Address of the device.</param>
        private delegate void OnDeviceAddedDelegate(
                [MarshalAs(UnmanagedType.BStr)]string ipAddress,
                [MarshalAs(UnmanagedType.BStr)]string friendlyName,
                [MarshalAs(UnmanagedType.BStr)]string serialNumber,
                [MarshalAs(UnmanagedType.BStr)]string protocol,
                [MarshalAs(UnmanagedType.Bool)]bool REST_Failed,
                [MarshalAs(UnmanagedType.BStr)]string modelDescription,
                [MarshalAs(UnmanagedType.BStr)]string manufacturer,
                [MarshalAs(UnmanagedType.BStr)]string modelNumber,
                [MarshalAs(UnmanagedType.BStr)]string presentationURL,
                [MarshalAs(UnmanagedType.BStr)]string UDN,
                [MarshalAs(UnmanagedType.BStr)]string type,
                [MarshalAs(UnmanagedType.BStr)]string documentURL,
                [MarshalAs(UnmanagedType.BStr)]string MACAddress
            );


        /// <summary>
        /// Scan Done callback event from the unmanaged discovery.
        /// </summary>
        private delegate void OnScanDoneDelegate();

        #endregion
        #region Fields

        /// <summary>
        /// Set by the first Init and never cleared, so a second engine of this type in the same
        /// process throws NotSupportedException, even after Uninit.
        /// </summary>
        static EnhancedDiscoveryEngine _Instance;


        private string _EngineVersion = "";

        #endregion

        #region Constructor

        /// <summary>
        /// The discovery engine class constructor.
        /// </summary>
        /// <param name="logger">The logger instance. Null if not used.</param>
        public EnhancedDiscoveryEngine(Logger logger = null)
        {
            this.Logger = logger;
        }

        #endregion

        #region Delegate

        /// <summary>
        /// These fields keep the callback delegates reachable for as long as the engine lives. The
        /// native side only holds raw function pointers, which do not keep a delegate alive, so a
        /// collected delegate would leave it calling into freed code.
        /// </summary>
        private EnhancedDiscoveryEngine.OnDeviceAddedDelegate _DeviceAddedCallbackDelegate;
        private EnhancedDiscoveryEngine.OnScanDoneDelegate _ScanDoneCallbackDelegate;

        #endregion
        #region P-Invoke
        /// <summary>
        /// Initialize the discovery engine.
        /// </summary>
        /// <param name="deviceModels">The device models to discover.</param>
        /// <param name="urns">THe device protocol URNs to discover.</param>
        /// <param name="deviceCount">The number of devices to discover.</param>
        /// <param name="configFile">The config file path.</param>
        /// <param name="logFile">The log file path.</param>
        [DllImport("ApiWrapper.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void Initialize(string[] deviceModels, string[] urns, int deviceCount, string configFile, string logFile);

        /// <summary>
        /// Get the RestAPI lib version.
        /// </summary>
        /// <param name="version">Out. The RestAPI lib version.</param>
        [DllImport("ApiWrapper.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void GetEngineVersion(
             out string version
            );

        /// <summary>
        /// Release the engine.
        /// </summary>
        [DllImport("ApiWrapper.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void Uninitialize();

        /// <summary>
        /// Start the discovery.
        /// </summary>
        /// <param name="OnDeviceAdded_Callback">The ondevice added custom callback event pointer.</param>
        /// <param name="ScanDone_Callback">The scan done callback event pointer.</param>
        [DllImport("ApiWrapper.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe void Start(
            void* OnDeviceAdded_Callback,
            void* ScanDone_Callback
            );

        /// <summary>
        /// Stop the discovery.
        /// </summary>
        [DllImport("ApiWrapper.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void Stop();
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
            // Callbacks from native code are routed through the static instance, so only one
            // engine of this type may exist per process.
            if (_Instance != null)
            {
                // Only one instance supported
                throw new NotSupportedException();
            }
            _Instance = this;

            // Created once here and stored in fields, so every Start call passes pointers to the
            // same delegates.
            _DeviceAddedCallbackDelegate = (EnhancedDiscoveryEngine.OnDeviceAddedDelegate)OnDeviceFound;
            _ScanDoneCallbackDelegate = (EnhancedDiscoveryEngine.OnScanDoneDelegate)OnDiscoveryFinished;

            // Both arrays come from the same list in the same order, so index i of the model
            // numbers pairs with index i of the URNs. The count passed is the model count, which
            // always equals the URN count.
            var deviceModels = deviceTypes.Select(dd => dd.ModelNumber).ToList();
            var urns = deviceTypes.Select(dd => dd.UPnPDisoveryUri).ToList();
            Initialize(deviceModels.ToArray(), urns.ToArray(), deviceModels.Count, appFolderPath, appLogFolder);
        }

        /// <summary>
        /// Get the discovery protocol engine version and required components version, if any.
        /// </summary>
        /// <returns></returns>
        public override string GetVersion()
        {
            // The native version is queried only once. If the engine ever reports an empty
            // version, the cached value still becomes "EDE " plus that empty string, so later
            // calls do not query again.
            if (string.IsNullOrEmpty(_EngineVersion))
            {
                string version = "";
                GetEngineVersion(out version);
                _EngineVersion = "EDE " + version;
            }
            return _EngineVersion;
        }

        /// <summary>
        /// Starting the documentEngine scanning.
        /// </summary>
        public override unsafe void StartScanning()
        {
            // Set before Start, because the native engine may call OnDiscoveryFinished, which
            // clears the flag, before Start returns.
            this.IsScanning = true;

            // The pointers stay valid only while the delegate fields hold their delegates. Those
            // fields must not be reassigned or cleared while a scan is running.
            var onDeviceAdded = Marshal.GetFunctionPointerForDelegate(_DeviceAddedCallbackDelegate);
            var scanDone = Marshal.GetFunctionPointerForDelegate(_ScanDoneCallbackDelegate);

            var ptrDeviceAdded = onDeviceAdded.ToPointer();
            var ptrScanDone = scanDone.ToPointer();

            Start(ptrDeviceAdded, ptrScanDone);

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("EnhancedDiscoveryEngine::StartScanning", this.GetVersion());
            }
        }

        /// <summary>
        /// Stopping the documentEngine scanning.
        /// </summary>
        public override void StopScanning()
        {
            // The native scan is stopped before the flag is cleared, so IsScanning is still true
            // while Stop runs.
            Stop();
            this.IsScanning = false;

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("EnhancedDiscoveryEngine::StopScanning", string.Empty);
            }
        }

        /// <summary>
        /// The Enhanced Discovery Engine monitor is running inside its engine.
        /// </summary>
        public override void Monitor()
        {
        }

        /// <summary>
        /// Release the discovery engine.
        /// </summary>
        public override void Uninit()
        {
            Uninitialize();
        }

        #endregion

        #region Protocol Specific


        /// <summary>
        /// This event is fired when a device is found or a device's presence has been renewed.
        /// </summary>
        /// <param name="ipAddress">IP Address of the device.</param>
        /// <param name="friendlyName">Friendly Name of the device.</param>
        /// <param name="serialNumber">Serial Number of the device.</param>
        /// <param name="protocol">Protocol used to discover the device: UPnP, REST or HNAP.</param>
        /// <param name="REST_Failed">Did RestAPI failed for this device?</param>
        /// <param name="modelDescription">Model Description of the device.</param>
        /// <param name="manufacturer">Manufacturer of the device.</param>
        /// <param name="modelNumber">Model Number of the device.</param>
        /// <param name="presentationURL">PresentationURL of the device.</param>
        /// <param name="UDN">UDN of the device.</param>
        /// <param name="type">Type of the device.</param>
        /// <param name="documentURL">DocumentURL of the device.</param>
        /// <param name="MACAddress">MAC Address of the device.</param>
        private void OnDeviceFound(
                [MarshalAs(UnmanagedType.BStr)]string ipAddress,
                [MarshalAs(UnmanagedType.BStr)]string friendlyName,
                [MarshalAs(UnmanagedType.BStr)]string serialNumber,
                [MarshalAs(UnmanagedType.BStr)]string protocol,
                [MarshalAs(UnmanagedType.Bool)]bool REST_Failed,
                [MarshalAs(UnmanagedType.BStr)]string modelDescription,
                [MarshalAs(UnmanagedType.BStr)]string manufacturer,
                [MarshalAs(UnmanagedType.BStr)]string modelNumber,
                [MarshalAs(UnmanagedType.BStr)]string presentationURL,
                [MarshalAs(UnmanagedType.BStr)]string UDN,
                [MarshalAs(UnmanagedType.BStr)]string type,
                [MarshalAs(UnmanagedType.BStr)]string documentURL,
                [MarshalAs(UnmanagedType.BStr)]string MACAddress
            )
        {
            Device device = new Device();

            // Network
            device.IP = ipAddress;
            device.UDN = UDN;
            // The IP-based presentation URL is built even when the engine reports its own
            // presentationURL, so a caller always has a plain http address to use.
            device.PresentationURLUsingIPAddress = "http://" + ipAddress;

            // Helpers
            device.FriendlyName = friendlyName;
            device.SerialNumber = serialNumber;
            device.RESTFailed = REST_Failed;

            // Standard
            device.ModelDescription = modelDescription;
            device.Manufacturer = manufacturer;
            device.ModelNumber = modelNumber;
            device.PresentationURL = presentationURL;
            device.Type = type;
            device.DocumentURL = documentURL;
            device.MacAddress = MACAddress;
            
            // Matching ignores case. A protocol string that is not UPnP, REST or HNAP, including
            // null, leaves the source as none.
            DeviceDiscovery.Protocols protocolSource = DeviceDiscovery.Protocols.none;
            if (string.Compare("UPnP", protocol, true) == 0)
            {
                protocolSource = DeviceDiscovery.Protocols.UPnP;
            }
            else if (string.Compare("REST", protocol, true) == 0)
            {
                // The REST protocol maps to the HTTP protocol source.
                protocolSource = DeviceDiscovery.Protocols.HTTP;
            }
            else if (string.Compare("HNAP", protocol, true) == 0)
            {
                protocolSource = DeviceDiscovery.Protocols.HNAP;
            }

            // Raised through the static instance, which is always this object because only one
            // instance can be initialized.
            _Instance.FireDeviceAddedEvent(device, protocolSource);
            
            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("EnhancedDiscoveryEngine::OnDeviceFound", device.FriendlyName + " " + device.IP + " (" + protocol + ")");
            }
        }

        /// <summary>
        /// This event is fired when a device is removed (bye-bye or time-out).
        /// </summary>
        /// <param name="ipAddress">IP Address of the device.</param>
        /// <param name="friendlyName">Friendly Name of the device.</param>
        /// <param name="serialNumber">Serial Number of the device.</param>
        /// <param name="protocol">Protocol used to discover the device: UPnP, REST or HNAP.</param>
        /// <param name="REST_Failed">Did RestAPI failed for this device?</param>
        private void OnDeviceRemoved(
            [MarshalAs(UnmanagedType.BStr)]string ipAddress,
            [MarshalAs(UnmanagedType.BStr)]string friendlyName,
            [MarshalAs(UnmanagedType.BStr)]string serialNumber,
            [MarshalAs(UnmanagedType.BStr)]string protocol,
            [MarshalAs(UnmanagedType.Bool)]bool REST_Failed
            )
        {
            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("EnhancedDiscoveryEngine::OnDeviceRemoved", friendlyName + " " + ipAddress);
            }
        }

        /// <summary>
        /// This event is fired when a discovery has finished.
        /// </summary>
        private void OnDiscoveryFinished()
        {
            // This may run on a thread owned by the native engine rather than the caller's thread.
            _Instance.IsScanning = false;
            _Instance.FireDiscoveryFinishedEvent();

            if (this.IsLogDiscoveryEvents)
            {
                this.Logger.Log("EnhancedDiscoveryEngine::OnDiscoveryFinished", string.Empty);
            }
        }

        #endregion 

    }
}
