using System;
using System.Collections.Generic;
using System.Linq;
using WDUPnP;
using TelroRel;
using WDUtilities;

namespace WDDeviceDiscovery
{
    /// <summary>
    /// Collects results from every enabled discovery engine into one device list, merging devices
    /// by IP address, and keeps track of the selected device. Engine callbacks may arrive on worker
    /// threads, so access to _AvailableDevices goes through a lock on that list.
    /// </summary>
    public class DeviceDiscovery
    {        

        #region Fields (9) 

        List<DiscoveryEngineBase> _DiscoveryEngines = new List<DiscoveryEngineBase>();
        List<WDUPnP.Device> _AvailableDevices;
        /// <summary>
        /// Gathers every device reported during the current scan round, less those reported
        /// removed in it. OnDiscoveryFinished compares it with _AvailableDevices and then clears it.
        /// </summary>
        List<WDUPnP.Device> _NewlyDiscoveredDevices;
        WDUPnP.Device _CurrentDevice = null;
        WDUPnP.Device _UserSelectedDevice = null;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// A null deviceTypes list is allowed. It turns off the model image lookup and the
        /// duplicate-IP filtering that happens at the end of a round.
        /// </summary>
        public DeviceDiscovery(List<DiscoverableDevice> deviceTypes, bool continuousScanning = true)
        {
            DeviceTypes = deviceTypes;
            ContinuousScanning = continuousScanning;
            _AvailableDevices = new List<WDUPnP.Device>();
            _NewlyDiscoveredDevices = new List<WDUPnP.Device>();
        }

        #endregion Constructors 

        #region Delegates and Events (2) 

        // Events (1) 

        public event OnNewResults Changed;

        // Delegates (1) 

        public delegate void OnNewResults(object sender, EventArgs e);

        #endregion Delegates and Events 

        #region Properties (13) 

        public bool ContinuousScanning { get; set; }
        public bool EnhancedDiscoveryEngineEnabled { get; set; }
        public bool WDUPnPDiscoveryEngineEnabled { get; set; }
        public bool PingRestDiscoveryEngineEnabled { get; set; }

        /// <summary>
        /// Versions of all initialized engines, joined with ", " in the order they were set up.
        /// Returns an empty string before InitializeEngines runs.
        /// </summary>
        public string DiscoveryEngineVersion
        {
            get
            {
                string versionStr = "";
                for (int i = 0; i < _DiscoveryEngines.Count; i++)
                {
                    if (i > 0)
                        versionStr += ", ";
                    versionStr += _DiscoveryEngines[i].GetVersion();
                }
                return versionStr;
            }
        }

        public bool IsScanning
        {
            get
            {
                // Clone the _DiscoveryEngine list to prevent modifications during the iteration (happens inside the Linq expression) to the original list by the worker threads
                var tasks = _DiscoveryEngines.ToArray().Where((de) => de.IsScanning);
                return tasks.Count() > 0;
            }
        }

        /// <summary>
        /// Returns a new sorted copy built under the lock. Adding to or removing from it does not
        /// change the internal list, but the Device objects inside are shared.
        /// </summary>
        public SortableObservableCollection<WDUPnP.Device> AvailableDevices
        {
            get
            {
                SortableObservableCollection<WDUPnP.Device> deviceList = new SortableObservableCollection<WDUPnP.Device>();

                // SelectFirstDevice reads this property while the lock is already held. This works
                // because Monitor locks are reentrant on the same thread.
                lock (_AvailableDevices)
                {
                    foreach (WDUPnP.Device d in _AvailableDevices)
                    {
                        deviceList.InsertSorted(d, WDUPnP.Device.ComparerIpAddress);
                    }
                }

                return deviceList;
            }
        }

        public string AvailableDevicesAsString
        {
            get
            {
                string retVal = "";

                lock (_AvailableDevices)
                {
                    foreach (WDUPnP.Device d in _AvailableDevices)
                    {
                        retVal += d.FriendlyName + " " + d.IP + " " + d.ModelName + " " + d.ModelNumber + "\n";
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Returns a copy of the device list, in the order found, taken under the lock. Adding to
        /// or removing from it does not change the internal list, but the Device objects inside
        /// are shared.
        /// </summary>
        public List<WDUPnP.Device> AllDevices
        {
            get
            {
                lock (_AvailableDevices)
                {
                    return new List<WDUPnP.Device>(_AvailableDevices);
                }
            }
        }

        public TelroRel.Logger Logger { get; set; }

        public WDUPnP.Device CurrentDevice
        {
            get { return _CurrentDevice; }
            set { _CurrentDevice = value; }
        }
        public WDUPnP.Device UserSelectedDevice
        {
            get { return _UserSelectedDevice; }
            // Stores a clone, so later changes to the caller's object do not show up here.
            set { _UserSelectedDevice = WDUPnP.Device.Clone(value); }
        }

        #endregion Properties 

        #region Methods (15) 

        // Public Methods (8) 

        public virtual void InitializeEngines(string appFolderPath, string appLogFolder, bool logDiscoveryEvents)
        {
            if (WDUPnPDiscoveryEngineEnabled)
                SetupDiscoveryEngine(new WDUPnPDiscoveryEngine(Logger), appFolderPath, appLogFolder, logDiscoveryEvents);

            if (PingRestDiscoveryEngineEnabled)
                SetupDiscoveryEngine(new PingRestDiscoveryEngine(Logger), appFolderPath, appLogFolder, logDiscoveryEvents);

            if (EnhancedDiscoveryEngineEnabled)
                SetupDiscoveryEngine(new EnhancedDiscoveryEngine(Logger), appFolderPath, appLogFolder, logDiscoveryEvents);
        }

        public virtual void Start()
        {
            foreach (var d in _DiscoveryEngines)
            {
                d.StartScanning();
            }
        }

        public void Stop()
        {
            foreach (var d in _DiscoveryEngines)
            {
                d.StopScanning();
            }
        }

        public virtual WDUPnP.Device FindDevice(string serialNumber)
        {
            WDUPnP.Device deviceFound = null;
            lock (_AvailableDevices)
            {
                deviceFound = _AvailableDevices.Find((d) => d.SerialNumber == serialNumber);
            }
            return deviceFound;
        }

        /// <summary>
        /// A null device throws NullReferenceException unless the current device is also null.
        /// Selecting the current device again does nothing.
        /// </summary>
        public void SelectDevice(WDUPnP.Device device)
        {
            if (device == _CurrentDevice)
                return;

            if (_CurrentDevice != null)
                _CurrentDevice.IsSelected = false;

            _CurrentDevice = device;
            _CurrentDevice.IsSelected = true;
        }

        public void SelectFirstDevice()
        {
            // Only sets a selection when none exists. It picks the lowest device by IP sort order,
            // not the first one found.
            if (CurrentDevice == null && AvailableDevices.Count > 0)
            {
                _CurrentDevice = AvailableDevices[0];
                _CurrentDevice.IsSelected = true;
            }
        }

        /// <summary>
        /// Joins handler to the Changed event, which is raised whenever the device list or the
        /// selection may have changed. The subscriber is the object that asks; it is not kept.
        /// </summary>
        public void SubscribeToDiscoveryEvents(object subscriber, OnNewResults handler)
        {
            Changed += handler;
        }

        protected virtual void OnChanged(EventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }

        // Private Methods (7) 

        #region DiscoveryEngineBase Event handlers
        // These event handlers are call back from the individual discovery engines
        protected void OnDeviceAdded(WDUPnP.Device device, Protocols howFound)
        {
            // This lock light is supposed to account for updating the device list with the results of the three discovery methods (UPnP, Enhanced REST, LocalSetupD) which are now multithreaded
            if (device == null)
                return;

            lock (_AvailableDevices)
            {
                SetDeviceDiscoveryProperties(device, device.FriendlyName, howFound, device.RESTFailed);

                if (DeviceTypes != null)
                {
                    // Model numbers are matched case-insensitively. The first matching type
                    // supplies the image paths.
                    var dt = DeviceTypes.FirstOrDefault(x => String.Compare(x.ModelNumber, device.ModelNumber, true) == 0);
                    if (dt != null)
                    {
                        device.DeviceImagePath_Selected = dt.DeviceImagePath_Selected;
                        device.DeviceImagePath_NotSelected = dt.DeviceImagePath_NotSelected;
                        device.DeviceImagePath_Pressed = dt.DeviceImagePath_Pressed;
                        device.DeviceImagePath_Rollover = dt.DeviceImagePath_Rollover;
                    }
                }

                // Every report is recorded for this round, including duplicates. Duplicates are
                // filtered out when the round finishes.
                _NewlyDiscoveredDevices.Add(device);

                // A device already seen at the same IP is updated in place. That way one unit
                // found by several protocols appears once, with several FoundBy flags set. This
                // round's first report of the IP is updated too, since the round end may rebuild
                // the list from this round's reports.
                WDUPnP.Device deviceFound = _AvailableDevices.Find((d) => d.IP == device.IP);
                if (deviceFound != null)
                {
                    SetDeviceDiscoveryProperties(deviceFound, device.FriendlyName, howFound, device.RESTFailed);
                    WDUPnP.Device firstThisRound = _NewlyDiscoveredDevices.Find((d) => d.IP == device.IP);
                    if (firstThisRound != deviceFound)
                        SetDeviceDiscoveryProperties(firstThisRound, device.FriendlyName, howFound, device.RESTFailed);
                }
                else
                {
                    _AvailableDevices.Add(device);

                    SelectFirstDevice();
                }
            }

            // Raised outside the lock, so subscribers can read AvailableDevices without blocking
            // the engines.
            OnChanged(EventArgs.Empty);
        }
        protected void OnDeviceRemoved(WDUPnP.Device device)
        {
            if (device == null)
                return;

            bool currentDevice;
            lock (_AvailableDevices)
            {
                // Matches with Equals, and so does Remove. IP matching is not used here. The
                // device's reports this round are dropped too, so the round end does not bring it
                // back.
                currentDevice = _CurrentDevice != null && _CurrentDevice.Equals(device);
                _AvailableDevices.Remove(device);
                _NewlyDiscoveredDevices.RemoveAll((d) => d.Equals(device));
                if (currentDevice)
                {
                    _CurrentDevice = null;
                    SelectFirstDevice();
                }
            }

            OnChanged(EventArgs.Empty);
        }
        protected void OnDiscoveryFinished()
        {
            // Don't do anything if any engine is still scanning
            if (IsScanning)
                return;

            bool isDifferent = false;
            
            lock (_AvailableDevices)
            {
                List<WDUPnP.Device> deviceAdded = new List<WDUPnP.Device>();
                List<WDUPnP.Device> deviceRemoved = new List<WDUPnP.Device>();

                // When DeviceTypes is null, the list is always treated as changed and is rebuilt
                // every round.
                isDifferent = IsCollectionChanged(_AvailableDevices, _NewlyDiscoveredDevices, ref deviceAdded, ref deviceRemoved) || DeviceTypes == null;
                if (isDifferent)
                {
                    // If nothing was found this round, the selection is cleared.
                    if (_NewlyDiscoveredDevices.Count == 0)
                        _CurrentDevice = null;

                    string logMsg;
                    logMsg = DumpDeviceList(deviceAdded, "Added: ") + " " + DumpDeviceList(deviceRemoved, "Removed: ");
                    Logger.Log("DeviceDiscovery::OnDiscoveryFinished", logMsg);

                    // The list is replaced with this round's results. For example, if A and B were
                    // present and only B was seen this round, the list becomes [B].
                    _AvailableDevices.Clear();
                    foreach (WDUPnP.Device device in _NewlyDiscoveredDevices)
                    {
                        bool doesAlreadyExist = _AvailableDevices.Any((d) => d.IP == device.IP);
                        if (!doesAlreadyExist || DeviceTypes == null)   // Do not allow duplicates
                            _AvailableDevices.Add(device);
                    }

                    // The selection moves to this round's device at the same IP. When that IP was
                    // not found this round, the lowest device by IP is selected instead.
                    _CurrentDevice = _CurrentDevice == null ? null : _AvailableDevices.Find((d) => d.IP == _CurrentDevice.IP);
                    if (_CurrentDevice != null)
                        _CurrentDevice.IsSelected = true;
                    SelectFirstDevice();
                }
                _NewlyDiscoveredDevices.Clear();
            }

            if (isDifferent)
                OnChanged(EventArgs.Empty);

            // Each finished round starts a new one, so scanning repeats until Stop is called or
            // ContinuousScanning is false.
            if (ContinuousScanning)
                Start();
        }
        #endregion DiscoveryEngineBase Event handlers
        
        void SetDeviceDiscoveryProperties(WDUPnP.Device device, string friendlyName, Protocols howFound, bool REST_Failed)
        {
            // UPnP always overwrites the friendly name. HTTP and HNAP only fill it in when it is
            // empty, so a UPnP name wins over names found later.
            if (howFound == Protocols.UPnP)
            {
                device.FoundByUPnP = true;
                device.FriendlyName = friendlyName;
            }
            else if (howFound == Protocols.HTTP)
            {
                device.FoundByHTTP = true;
                device.RESTFailed = REST_Failed;
                if (String.IsNullOrEmpty(device.FriendlyName))
                    device.FriendlyName = friendlyName;
            }
            else if (howFound == Protocols.HNAP)
            {
                device.FoundByHNAP = true;
                if (String.IsNullOrEmpty(device.FriendlyName))
                    device.FriendlyName = friendlyName;
            }
        }

        private void SetupDiscoveryEngine(DiscoveryEngineBase engine, string appFolderPath, string appLogFolder, bool logDiscoveryEvents)
        {
            engine.IsLogDiscoveryEvents = logDiscoveryEvents;
            // Handlers are attached before Init, so events raised during initialization are not
            // lost.
            engine.DeviceAdded += new DiscoveryEngineBase.DeviceAddedDelegate(OnDeviceAdded);
            engine.DeviceRemoved += new DiscoveryEngineBase.DeviceRemovedDelegate(OnDeviceRemoved);
            engine.DiscoveryFinished += new DiscoveryEngineBase.DiscoveryFinishedDelegate(OnDiscoveryFinished);
            engine.Init(DeviceTypes, appFolderPath, appLogFolder);
            _DiscoveryEngines.Add(engine);
        }

        /// <summary>
        /// Compares the two lists by IP address. Fills added with new IPs and removed with IPs that
        /// are gone, and returns true if either list is non-empty.
        /// </summary>
        private bool IsCollectionChanged(List<WDUPnP.Device> currentList, List<WDUPnP.Device> newList, ref List<WDUPnP.Device> added, ref List<WDUPnP.Device> removed)
        {
            foreach (WDUPnP.Device d in newList)
            {
                if (!currentList.Contains(d, WDUPnP.Device.EqualserIpAddress))
                    added.Add(d);
            }

            foreach (WDUPnP.Device d in currentList)
            {
                if (!newList.Contains(d, WDUPnP.Device.EqualserIpAddress))
                    removed.Add(d);
            }

            return added.Count > 0 || removed.Count > 0;
        }

        private string DumpDeviceList(List<WDUPnP.Device> deviceList, string name)
        {
            string logMsg = "";
            logMsg += name;
            for (int i = 0; i < deviceList.Count; i++)
            {
                WDUPnP.Device d = deviceList[i];
                // The label appears both as the prefix and before each entry. For example,
                // "Removed: " with one device gives "Removed: Removed: [0] => <ip>".
                logMsg += string.Format("{0}[{1}] => {2}", name, i.ToString(), d.IP);
            }

            return logMsg;
        }

        #region Multiple Scanning handling

        // Make it public for the UnitTest
        public enum Protocols { none, UPnP, HTTP, HNAP };

        List<DiscoverableDevice> DeviceTypes { get; set; }

        #endregion Multiple Scanning handling
        #endregion Methods 
    }
}
