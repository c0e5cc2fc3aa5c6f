/*
 * Turns the devices found by a discovery scan, plus facts about the local computer, into a Results
 * object and writes it as an XML file in the log folder. WriteScanLogFile builds IP lists per
 * summary category, one record per device, and a host record with Windows services, OS, processor
 * and network adapters. It then links each device to the host adapter on its subnet. When built
 * with a DeviceDiscovery, the class subscribes to its events and writes the file on a background
 * task once scanning has stopped; otherwise callers invoke WriteScanLogFile themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using WDUPnP;
using E = WDDeviceDiscovery;
using Network;
using WDNetAnalyzer.Scan;
using Device = WDUPnP.Device;

namespace WDNetAnalyzer
{
    public class ScanLogGenerator
    {
        #region Properties

        private string LogFileFolder { get; set; }
        private E.DeviceDiscovery DeviceDiscovery { get; set; }
        /// <summary>
        /// Used only to list the local computer's own IP addresses when picking out the host among
        /// the discovered devices.
        /// </summary>
        private IDns Dns { get; set; }

        #endregion

        /// <summary>
        /// Converted to ServiceState for each discovery method that found a device; methods that
        /// did not find it are left unset.
        /// </summary>
        private const string Success = "Success";

        public ScanLogGenerator(string logFileFolder, E.DeviceDiscovery deviceDiscovery = null)
        {
            // Makes sure the folder exists before any log is written; Directory.CreateDirectory
            // does nothing when the folder is already there.
            Directory.CreateDirectory(logFileFolder);

            LogFileFolder = logFileFolder;

            DeviceDiscovery = deviceDiscovery;

            Dns = new Network.Dns();

            // Without a discovery object no events arrive, so the log is written only when
            // WriteScanLogFile is called directly.
            if (deviceDiscovery != null)
            {
                deviceDiscovery.SubscribeToDiscoveryEvents(this, OnDeviceDiscoveryResults);
            }
        }

        public void WriteScanLogFile(E.DeviceDiscovery deviceDiscovery)
        {
            Results scanResults = Results.Create();

            // YES means the scan was still running when the log was built. The event-driven path
            // only starts a write after IsScanning read false.
            scanResults.ScanAborted = (YesNo)(deviceDiscovery.IsScanning ? "YES" : "NO");

            scanResults.SummaryScanData = GetSummaryScanData(deviceDiscovery.AllDevices);

            scanResults.Devices = GetDevices(deviceDiscovery.AllDevices);

            scanResults.HostDevice = GetHostDevice(deviceDiscovery.AllDevices);

            // This must run after Devices and HostDevice are set, because it reads both to fill in
            // each device's FoundOnNic.
            AssociateNicsAndDevices(scanResults);

            // ScanLogFilePath is read once here, so the file name carries the time of this write.
            Results.ToXmlFile(scanResults, ScanLogFilePath);
        }

        private void OnDeviceDiscoveryResults(object sender, EventArgs e)
        {
            // Events raised mid-scan are ignored, so the log is built only from the finished
            // device list.
            if (DeviceDiscovery.IsScanning == true)
            {
                return;
            }

            // Runs the write on a thread-pool task so the event raiser is not held up by the file
            // and host queries. It uses the DeviceDiscovery given to the constructor, not sender.
            Task.Factory.StartNew(() => { WriteScanLogFile(DeviceDiscovery); });
        }

        private string ScanLogFilePath
        {
            get
            {
                return Path.Combine(LogFileFolder, ScanLogFileName);
            }
        }

        private string ScanLogFileName
        {
            get
            {
                // The "s" format gives yyyy-MM-ddTHH:mm:ss, and the two replacements turn it into
                // Scan_yyyy-MM-dd_HH-mm-ss.xml, since colons are not allowed in Windows file
                // names. Each read recomputes the name from the current time.
                string fileName = @"Scan_" + DateTime.Now.ToString("s") + ".xml";
                fileName = fileName.Replace('T', '_');
                fileName = fileName.Replace(':', '-');

                return fileName;
            }
        }

        private SummaryScanData GetSummaryScanData(List<Device> deviceList)
        {
            // Each category is filtered independently from the same device list, so one device can
            // appear in several categories.
            return new SummaryScanData
            {
                UpnpDevices = GetUPnPDevices(deviceList),
                NasDevices = GetNasDevices(deviceList),
                NasRestOk_UpnpFail = GetNASRestOk_UPnPFail(deviceList),
                NasRestFail_UpnpOk = GetNASRestFail_UPnPOk(deviceList),
                NasUpnpNoFileService = GetEmptyIPAddressCollection(), // No way in current implementation to know this
                NasUpnpNoMediaService = GetEmptyIPAddressCollection(), // No way in current implementation to know this
                NasNameDuplicated = GetNasNameDuplicated(deviceList),
                NonNasNameDuplicated = GetNonNasNameDuplicated(deviceList),
                NasMultipleIps = GetNasNameDuplicated(deviceList),
                NonNasMultipleIps = GetNonNasNameDuplicated(deviceList),
                WdDevicesFound = GetWdDevices(deviceList)
            };
        }

        private HostDevice GetHostDevice(List<Device> deviceList)
        {
            HostDevice hostDevice = new HostDevice();

            // The host's name is taken from the first discovered device whose IP equals a local
            // address; when none matches, HostName is left unset.
            List<Device> hostDevices = FindHostDevices(deviceList);

            hostDevice.DeviceType = DeviceType.Computer;

            if (hostDevices.Count > 0)
            {
                hostDevice.HostName = hostDevices[0].FriendlyName;
            }

            hostDevice.HostNetworkServices = GetHostNetworkServices();

            hostDevice.Software = GetHostSoftware();

            hostDevice.Hardware = GetHostHardware();

            hostDevice.Adapters = GetAdaptors();

            return hostDevice;
        }

        private IpAddressCollection GetUPnPDevices(List<Device> deviceList)
        {
            IpAddressCollection results = new IpAddressCollection();

            // The query is evaluated again on each Count() and ToList() call; every evaluation
            // sees the same result as long as deviceList is not changed in between.
            IEnumerable<string> res = from device in deviceList
                                      where device.FoundByUPnP
                                      select device.IP;

            if (res.Count() == 0)
            {
                return GetEmptyIPAddressCollection();
            }

            results.IpAddresses = res.ToList();

            results.Count = res.Count();

            return results;
        }

        private IpAddressCollection GetNasDevices(List<Device> deviceList)
        {
            IpAddressCollection results = new IpAddressCollection();

            // Unlike the other category getters, no match here returns an empty list with Count 0
            // rather than the single "BLANK" entry.
            IEnumerable<string> res = from device in deviceList
                                      where E.DeviceModels.IsKnownDeviceModel(device.ModelName)
                                      select device.IP;

            results.IpAddresses = res.ToList();

            results.Count = res.Count();

            return results;
        }

        private IpAddressCollection GetNASRestOk_UPnPFail(List<Device> deviceList)
        {
            // Selects known NAS models that answered over HTTP but were not found by UPnP. For
            // example, a known model with FoundByHTTP true and FoundByUPnP false is listed, while
            // one found by both is not.
            IEnumerable<string> res = from device in deviceList
                                      where WDDeviceDiscovery.DeviceModels.IsKnownDeviceModel(device.ModelName) &&
                                      device.FoundByHTTP &&
                                      !device.FoundByUPnP
                                      select device.IP;

            if (res.Count() == 0)
            {
                return GetEmptyIPAddressCollection();
            }

            return new IpAddressCollection { IpAddresses = res.ToList(), Count = res.Count() };
        }

        private IpAddressCollection GetNASRestFail_UPnPOk(List<Device> deviceList)
        {
            // The reverse case: known models found by UPnP but not over HTTP.
            IEnumerable<string> res = from device in deviceList
                                      where E.DeviceModels.IsKnownDeviceModel(device.ModelName) &&
                                      !device.FoundByHTTP && device.FoundByUPnP
                                      select device.IP;

            if (res.Count() == 0)
            {
                return GetEmptyIPAddressCollection();
            }

            return new IpAddressCollection { IpAddresses = res.ToList(), Count = res.Count() };
        }

        private IpAddressCollection GetNasNameDuplicated(List<Device> deviceList)
        {
            // Holds every non-empty name seen so far. HashSet.Add returns false for a name already
            // present, which is how repeats are detected; names are compared case-sensitively.
            HashSet<string> hash = new HashSet<string>();

            // The first device with a name is never listed, only later ones. Add runs before the
            // model check, so a non-NAS device can claim a name first: for A (non-NAS, .1), A
            // (NAS, .2), A (NAS, .3) the result is .2 and .3. ToList runs the query once;
            // enumerating it again would find every name already in the set and list every named
            // device.
            IEnumerable<string> res = (from device in deviceList
                                      where !string.IsNullOrEmpty(device.FriendlyName)
                                      && !hash.Add(device.FriendlyName)
                                      && E.DeviceModels.IsKnownDeviceModel(device.ModelName)
                                      select device.IP).ToList();

            if (res.Count() == 0)
            {
                return GetEmptyIPAddressCollection();
            }

            return new IpAddressCollection { IpAddresses = res.ToList(), Count = res.Count() };
        }

        private IpAddressCollection GetNonNasNameDuplicated(List<Device> deviceList)
        {
            HashSet<string> hash = new HashSet<string>();

            // This is the same scan with the model test inverted. For A (NAS, .1), A (non-NAS, .2)
            // the result is .2, and a non-NAS device that is the first holder of a name is never
            // listed.
            IEnumerable<string> res = (from device in deviceList
                                      where !string.IsNullOrEmpty(device.FriendlyName)
                                      && !hash.Add(device.FriendlyName)
                                      && !E.DeviceModels.IsKnownDeviceModel(device.ModelName)
                                      select device.IP).ToList();

            if (res.Count() == 0)
            {
                return GetEmptyIPAddressCollection();
            }

            return new IpAddressCollection { IpAddresses = res.ToList(), Count = res.Count() };
        }

        private IpAddressCollection GetNasMultipleIPs(List<Device> deviceList)
        {
            return GetNasNameDuplicated(deviceList);
        }

        private IpAddressCollection GetNonNasMultipleIPs(List<Device> deviceList)
        {
            return GetNonNasNameDuplicated (deviceList);
        }

        private IpAddressCollection GetWdDevices(List<Device> deviceList)
        {
            // Matches a fixed substring of the manufacturer name, case-sensitively; devices with a
            // null or empty Manufacturer are skipped.
            IEnumerable<string> res = from device in deviceList
                                      where !string.IsNullOrEmpty(device.Manufacturer) &&
                                      device.Manufacturer.Contains("Contoso Drives")
                                      select device.IP;

            if (res.Count() == 0)
            {
                return GetEmptyIPAddressCollection();
            }

            return new IpAddressCollection { IpAddresses = res.ToList(), Count = res.Count() };
        }

        private Scan.Device[] GetDevices(List<Device> deviceList)
        {
            List<Scan.Device> devices = new List<Scan.Device>();

            // Builds one record per discovered device, in list order. FoundOnNic starts empty and
            // is filled in later by AssociateNicsAndDevices.
            foreach (Device device in deviceList)
            {
                Scan.Device dev = new Scan.Device();

                dev.DeviceType = E.DeviceModels.IsKnownDeviceModel(device.ModelName) ? DeviceType.NetworkDrive : DeviceType.Unknown;
                dev.DiscoveryMethodsUsed = GetDiscoveryMethods(device);
                dev.FoundOnNic = string.Empty;
                dev.HnapData = null;
                dev.HostName = device.FriendlyName;
                dev.IpAddress = new IpAddress(device.IP);
                dev.IpSubnetMask = (IpAddress)string.Empty; //No way to find this out currently.
                dev.MacAddress = (MacAddress)device.MacAddress;
                dev.Model = GetScanModel(device);
                dev.NetBios = string.Empty; //IP address returned never seems to be correct
                dev.RestData = null; //Not stored currently, only if source is REST.
                dev.Software = null; //Not currently handled.
                dev.UpnpData = GetUpnpData(device);
                dev.Vendor = GetVendor(device);

                devices.Add(dev);
            }

            return devices.ToArray();
        }

        private DiscoveryMethodsUsed GetDiscoveryMethods(Device device)
        {
            DiscoveryMethodsUsed discoveryMethodsUsed = new DiscoveryMethodsUsed();

            if (device.FoundByARP)
            {
                discoveryMethodsUsed.Arp = (ServiceState)Success;
            }

            if (device.FoundByHNAP)
            {
                discoveryMethodsUsed.Hnap = (ServiceState)Success;
            }

            if (device.FoundByHTTP) //considered Rest in results
            {
                discoveryMethodsUsed.Rest = (ServiceState)Success;
            }

            if (device.FoundByUPnP)
            {
                discoveryMethodsUsed.Upnp = (ServiceState)Success;
            }

            return discoveryMethodsUsed;
        }

        private Scan.Model GetScanModel(Device device)
        {
            // Description repeats the model name. Capacity and revision are not known from
            // discovery and are left empty.
            return new Scan.Model()
            {
                Capacity = string.Empty,
                Description = device.ModelName,
                ModelName = device.ModelName,
                ModelNumber = device.ModelNumber,
                PresentationUrl = device.PresentationURL,
                Revision = string.Empty,
                SerialNumber = device.SerialNumber,
            };
        }

        private Scan.Vendor GetVendor(Device device)
        {
            return new Scan.Vendor()
            {
                Email = string.Empty,
                Phone = string.Empty,
                URL = device.ManufacturerURL,
                VendorID = string.Empty,
                VendorName = device.Manufacturer
            };
        }

        private Scan.UpnpData[] GetUpnpData(Device device)
        {
            // Always returns exactly one entry, even for devices not found by UPnP, and
            // MappedDeviceType is NetworkDrive whatever the model.
            List<Scan.UpnpData> upnpDataCollection = new List<Scan.UpnpData>();

            Scan.UpnpData data = new Scan.UpnpData();

            data.Description = device.ModelName;
            data.FriendlyName = device.FriendlyName;
            data.HostName = device.FriendlyName;
            data.IpAddress = (IpAddress)device.IP;
            data.ManufacturerName = device.Manufacturer;
            data.ManufacturerUrl = device.ManufacturerURL;
            data.MappedDeviceType = DeviceType.NetworkDrive;
            data.ModelName = device.ModelName;
            data.ModelNumber = device.ModelNumber;
            data.ModelUrl = device.ModelURL;
            data.PresentationUrl = device.PresentationURL;
            data.ProductCode = string.Empty;
            data.SerialNumber = device.SerialNumber;
            data.Type = device.Type;
            data.UniqueDeviceName = device.UDN;

            upnpDataCollection.Add(data);

            return upnpDataCollection.ToArray();
        }

        private IpAddressCollection GetEmptyIPAddressCollection()
        {
            // Readers of the XML must rely on Count, not the list length, to tell how many devices
            // a category has, because this list holds one entry while Count is 0.
            IpAddressCollection emptyIpAddressCollection = new IpAddressCollection();
            emptyIpAddressCollection.IpAddresses = new List<string>();

            emptyIpAddressCollection.IpAddresses.Add("BLANK"); //if no devices found in a given category, need this temporarily
            emptyIpAddressCollection.Count = 0; //not 1 coz it's empty

            return emptyIpAddressCollection;
        }

        private List<Device> FindHostDevices(List<Device> deviceList)
        {
            List<string> hostIpAddresses = Dns.GetHostIPAddresses();

            // Matches by exact string equality between the device IP and each local address; when
            // the host lists no addresses, nothing matches.
            List<Device> results = deviceList.Where(device => (hostIpAddresses.Count > 0) && (hostIpAddresses.Contains(device.IP))).ToList();

            return results;
        }

        private HostNetworkServices GetHostNetworkServices()
        {
            HostNetworkServices networkServices = new HostNetworkServices();

            // The statuses below are looked up by index into this list, so the order of these
            // names must match the assignments.
            List<string> myServiceNames = new List<string>();
            myServiceNames.Add("dhcp");         // DHCP Client
            myServiceNames.Add("dnscache");     // DNS Client  
            myServiceNames.Add("fdrespub");     // Function Discovery Resource Publication  
            myServiceNames.Add("lmhosts");      // TCP/IP NetBIOS Helper  
            myServiceNames.Add("snmp");         // SNMP Service  
            myServiceNames.Add("ssdpsrv");      // SSDP Discovery  
            myServiceNames.Add("upnphost");     // UPnP Device Host  

            List<NetworkService> netServices = WinNTServices.GetInterestedServices(myServiceNames);

            // If a name is missing from the returned services, Find returns null and reading
            // Status throws NullReferenceException.
            networkServices.Dhcp = netServices.Find(x => x.Name == myServiceNames[0]).Status;
            networkServices.DnsCache = netServices.Find(x => x.Name == myServiceNames[1]).Status;
            networkServices.FdresPub = netServices.Find(x => x.Name == myServiceNames[2]).Status;
            networkServices.LmHosts = netServices.Find(x => x.Name == myServiceNames[3]).Status;
            networkServices.Snmp = netServices.Find(x => x.Name == myServiceNames[4]).Status;
            networkServices.SsdpSrv = netServices.Find(x => x.Name == myServiceNames[5]).Status;
            networkServices.UpnpHost = netServices.Find(x => x.Name == myServiceNames[6]).Status;

            return networkServices;
        }

        private Software[] GetHostSoftware()
        {
            // The order is fixed: operating system first, then antivirus.
            return new Software[]{ GetHostSoftwareOperatingSystem(), GetHostSoftwareAntiVirus() };       
        }

        private Software GetHostSoftwareOperatingSystem()
        {
            Software hostSoftwareOperatingSystem = new Software();

            hostSoftwareOperatingSystem.SoftwareType = (SoftwareType)"OPERATING SYSTEM";
            hostSoftwareOperatingSystem.SoftwareStatus = (SoftwareStatus)"INSTALLED";
            hostSoftwareOperatingSystem.Description = @"Microsoft Windows";
            hostSoftwareOperatingSystem.Version = WDUtilities.ComputerMgr.OSVersion;
            hostSoftwareOperatingSystem.Locale = @"";
            // Date and UpTime are not gathered and stay 0.
            hostSoftwareOperatingSystem.Date = 0;
            hostSoftwareOperatingSystem.UpTime = 0;
            hostSoftwareOperatingSystem.Vendor = new Vendor();
            hostSoftwareOperatingSystem.Vendor.VendorName = @"Microsoft";
            hostSoftwareOperatingSystem.Vendor.VendorID = @"";
            hostSoftwareOperatingSystem.Vendor.Email = @"";
            hostSoftwareOperatingSystem.Vendor.Phone = @"";
            hostSoftwareOperatingSystem.Vendor.URL = @"";

            return hostSoftwareOperatingSystem;
        }

        private Software GetHostSoftwareAntiVirus()
        {
            Software hostSoftwareAntiVirus = new Software();

            hostSoftwareAntiVirus.SoftwareType = (SoftwareType)"ANTI VIRUS";

            // Only the type is filled in; nothing here checks for installed antivirus software.
            return hostSoftwareAntiVirus;
        }

        private Hardware[] GetHostHardware()
        {
            Hardware[] hostHardware = new Hardware[] {new Hardware()};

            hostHardware[0].HardwareType = @"PROCESSOR";
            // This is null when the PROCESSOR_IDENTIFIER environment variable is not set.
            hostHardware[0].HardwareDescription = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");

            return hostHardware;
        }

        private Adapter[] GetAdaptors()
        {
            List<Adapter> adapterList = new List<Adapter>();
            // Any exception ends the enumeration and is discarded. Adapters already added are
            // still returned, so the array can be partial or empty.
            try
            {
                List<EthernetAdapter> engancho = NetworkInterfaces.GetEthernetAdaptors();

                foreach (EthernetAdapter engam in engancho)
                {
                    Adapter ElAdapter = new Adapter();
                    ElAdapter.Description = engam.Description;
                    ElAdapter.Name = engam.Name;
                    ElAdapter.MacAddr = engam.MACAddress;
                    ElAdapter.DhcpEnabled = (YesNo)engam.DHCPEnabled;
                    ElAdapter.IP = new IP();
                    if (engam.IPAddresses.Count > 0)
                    {
                        // Only the first IPv4 address is kept, with the subnet mask at the same
                        // index, so IPAddresses and SubnetMasks must line up. With no IPv4 address
                        // the IP object stays empty.
                        for (int i = 0; i < engam.IPAddresses.Count; i++)
                        {
                            if (NetworkInterfaces.IsIPv4(engam.IPAddresses[i]))
                            {
                                ElAdapter.IP.IpAddress = (IpAddress)engam.IPAddresses[i];
                                ElAdapter.IP.SubnetMask = engam.SubnetMasks[i];
                                break;
                            }
                        }
                    }

                    if (engam.Gateways.Count > 0)
                    {
                        // When several gateways exist only the first is recorded; with none,
                        // Gateway is left unset.
                        ElAdapter.Gateway = engam.Gateways[0];
                    }

                    ElAdapter.AdapterWireless = new AdapterWireless();
                    ElAdapter.AdapterWireless.WirelessName = engam.WirelessName;
                    ElAdapter.AdapterWireless.Ssid = engam.WirelessSSID;
                    ElAdapter.AdapterWireless.TransferRate = engam.WirelessXferRate;

                    adapterList.Add(ElAdapter);
                }
            }
            catch
            { }

            return adapterList.ToArray();
        }

        private void AssociateNicsAndDevices(Results ScanResults)
        {
            // Each device is checked against every host adapter, and a later match overwrites an
            // earlier one, so the last adapter in list order on the device's subnet wins. For
            // example, if two adapters share the device's subnet, FoundOnNic gets the second
            // adapter's name. Devices with no match keep an empty FoundOnNic.
            foreach (Scan.Device devo in ScanResults.Devices)
            {
                foreach (Adapter adapto in ScanResults.HostDevice.Adapters)
                {
                    if (NetworkInterfaces.OnSameSubnet((string)devo.IpAddress, (string)adapto.IP.IpAddress))
                    {
                        devo.FoundOnNic = adapto.Name;
                    }
                }
            }
        }
    }
}
