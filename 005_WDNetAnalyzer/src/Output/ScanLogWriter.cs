/*
 * Turns a scan result into a readable text report. Write stores the results and opens the output
 * file, then writes the header, the summary lists, the host device, the devices grouped by network
 * adapter and the footer, in that order. It disposes the writer at the end. Every other method
 * writes through the shared StreamWriter and Results properties, so they only work while Write is
 * running. Property names are right-aligned in fixed widths so the colons line up, and optional
 * values are skipped when empty or zero.
 */
using System;
using System.IO;
using System.Diagnostics;


namespace WDNetAnalyzer.Output
{
    public class ScanLogWriter
    {
        public string OutputFilename
        {
            get;
            set;
        }
        /// <summary>
        /// Write sets this for the length of one report and disposes it at the end. Afterwards the
        /// property still refers to the closed writer.
        /// </summary>
        public StreamWriter StreamWriter
        {
            get;
            set;
        }
        public Scan.Results Results
        {
            get;
            set;
        }
        public ScanLogWriter(string outputFilename)
        {
            OutputFilename = outputFilename;
        }
        /// <summary>
        /// The StreamWriter(string) constructor creates or overwrites the file and writes UTF-8. A
        /// Write* helper called outside this method finds StreamWriter either unset or closed.
        /// </summary>
        public void Write(Scan.Results results)
        {
            Results = results;
            using (StreamWriter = new StreamWriter(OutputFilename))
            {
                WriteHeader();
                WriteSummary();
                WriteHostDevice();
                WriteNetworkDevices();
                WriteFooter();
            }
        }
        protected void WriteLine()
        {
            StreamWriter.WriteLine();
        }
        /// <summary>
        /// Uses composite formatting, so any literal brace in format must be doubled. Unused
        /// arguments are ignored, which lets plain text lines pass through with both parameters
        /// null.
        /// </summary>
        protected void WriteLine(string format, object parameter1 = null, object parameter2 = null)
        {
            StreamWriter.WriteLine(format, parameter1, parameter2);
        }
        /// <summary>
        /// Right-aligns the name in 21 characters and adds ": ". For example, "DNS" becomes 18
        /// spaces, then "DNS: ", then the value. Longer names are not cut, so their colon moves
        /// right.
        /// </summary>
        protected void WriteProperty(string name, string value)
        {
            WriteLine("{0,21}: {1}", name, value);
        }
        /// <summary>
        /// Used for REST and UPnP records. The name is right-aligned in 20 characters and the value
        /// follows the colon directly, e.g. 14 spaces, then "Status:", then the value.
        /// </summary>
        protected void WritePropertyNoSpace(string name, string value)
        {
            WriteLine("{0,20}:{1}", name, value);
        }
        /// <summary>
        /// Skips null and empty strings, so an absent model, vendor or software field leaves no
        /// line at all.
        /// </summary>
        protected void WriteOptionalProperty(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                WriteProperty(name, value);
            }
        }
        /// <summary>
        /// Treats zero as absent and writes nothing for it.
        /// </summary>
        protected void WriteOptionalProperty(string name, uint value)
        {
            if (value != 0)
            {
                WriteProperty(name, value.ToString());
            }
        }
        protected void WriteHeader()
        {
            WriteLine("");
            WriteLine("ObsaVio Inc.  Copyright (C) 2013");
            // The program name and file version come from the running process's main module. A
            // missing file version prints as an empty field.
            Process currentProcess = Process.GetCurrentProcess();
            WriteLine("Program:{0}   Version:{1}",
                currentProcess.MainModule.ModuleName,
                currentProcess.MainModule.FileVersionInfo.FileVersion);
            WriteLine("");
            WriteLine("=================== Scan Report ===================");
            WriteLine("");
        }
        protected void WriteFooter()
        {
            WriteLine("End of Report.");
        }
        /// <summary>
        /// Only these three summary lists are printed. The other collections that the evaluators
        /// register in SummaryScanData are not written to this report.
        /// </summary>
        protected void WriteSummary()
        {
            WriteLine("++++++++++++++++++++ Summary of Scan Data ++++++++++++++++++++");
            WriteSummary("Network devices detected with UPnP: ",
                Results.SummaryScanData.UpnpDevices);
            WriteSummary("DALMEVIA NAS devices detected: ",
                Results.SummaryScanData.NasDevices);
            WriteSummary("DALMEVIA Network devices detected: ",
                Results.SummaryScanData.WdDevicesFound);
            WriteLine("++++++++++++++++++++ Summary of Scan Data End ++++++++++++++++++++");
        }
        /// <summary>
        /// Prints Count and then every stored string. A list that no evaluator filled still shows
        /// its placeholder line "IP: BLANK".
        /// </summary>
        protected void WriteSummary(string heading, Scan.IpAddressCollection ipAddresses)
        {
            WriteLine(heading);
            WriteLine("    Count: {0}", ipAddresses.Count);
            foreach (string ipAddressStr in ipAddresses.IpAddresses)
            {
                var ipAddress = (Scan.IpAddress)ipAddressStr;
                // Writes the IpAddress object itself rather than the string, so the text comes
                // from that type's formatting.
                StreamWriter.WriteLine("       IP: {0}", ipAddress);
            }
        }
        /// <summary>
        /// Host sections print in a fixed order: identity, vendor, network services, software,
        /// hardware, adapters, then attached devices.
        /// </summary>
        protected void WriteHostDevice()
        {
            WriteLine("=== Host Device === ");
            WriteProperty("Device Type", Results.HostDevice.DeviceType);
            WriteProperty("hostname", Results.HostDevice.HostName);
            WriteVendor(Results.HostDevice.Vendor);
            WriteHostNetworkServices();
            WriteSoftware(Results.HostDevice.Software);
            WriteHardware();
            WriteAdapters();
            WriteAttachedDevices();
        }
        /// <summary>
        /// Every service field is printed even when empty, and a blank line follows the block.
        /// </summary>
        protected void WriteHostNetworkServices()
        {
            WriteLine("    Host Network Services");
            WriteProperty("DNS", Results.HostDevice.HostNetworkServices.DnsCache);
            WriteProperty("Func Disc Pub", Results.HostDevice.HostNetworkServices.FdresPub);
            WriteProperty("SSDP", Results.HostDevice.HostNetworkServices.SsdpSrv);
            WriteProperty("UPnP", Results.HostDevice.HostNetworkServices.UpnpHost);
            WriteProperty("SNMP", Results.HostDevice.HostNetworkServices.Snmp);
            WriteProperty("DHCP", Results.HostDevice.HostNetworkServices.Dhcp);
            WriteProperty("TCP/IP NetBIOS", Results.HostDevice.HostNetworkServices.LmHosts);
            WriteLine();
        }
        protected void WriteHardware()
        {
            WriteLine("    Hardware");
            foreach (Scan.Hardware hardware in Results.HostDevice.Hardware)
            {
                WriteProperty("Hardware Type", hardware.HardwareType);
                WriteOptionalProperty("Desc", hardware.HardwareDescription);
                WriteVendor(hardware.Vendor);
            }
        }
        /// <summary>
        /// Each adapter gets its own block. The wireless name, SSID and transfer rate appear only
        /// when the adapter has a non-empty wireless name.
        /// </summary>
        protected void WriteAdapters()
        {
            foreach (Scan.Adapter adapter in Results.HostDevice.Adapters)
            {
                WriteLine("    Adapter");
                WriteProperty("Desc", adapter.Description);
                WriteProperty("Name", adapter.Name);
                WriteProperty("MAC Addr", adapter.MacAddr);
                WriteProperty("DHCP Enabled", adapter.DhcpEnabled);
                WriteIP(adapter.IP);
                WriteProperty("Gateway IP", adapter.Gateway);
                if (!string.IsNullOrEmpty(adapter.AdapterWireless.WirelessName))
                {
                    WriteProperty("Wireless Name", adapter.AdapterWireless.WirelessName);
                    WriteProperty("SSID", adapter.AdapterWireless.Ssid);
                    WriteProperty("Xfer Rate", adapter.AdapterWireless.TransferRate);
                }
            }
        }
        protected void WriteAttachedDevices()
        {
            // A scan written by ScanLogGenerator records no attached devices.
            if (Results.HostDevice.HostAttachedDevices == null)
            {
                return;
            }
            foreach (Scan.Device device in Results.HostDevice.HostAttachedDevices.Devices)
            {
                WriteLine("    Attached Device");
                WriteDevice(device);
            }
        }
        protected void WriteVendor(Scan.Vendor vendor)
        {
            // ScanLogGenerator leaves the host's vendor and some software and hardware vendors
            // unset.
            if (vendor == null)
            {
                return;
            }
            WriteOptionalProperty("Vendor Name", vendor.VendorName);
            WriteOptionalProperty("Vendor ID", vendor.VendorID);
            WriteOptionalProperty("Email", vendor.Email);
            WriteOptionalProperty("Phone", vendor.Phone);
            WriteOptionalProperty("URL", vendor.URL);
        }
        /// <summary>
        /// Every model field is optional, but the model object is read without a null check, so
        /// each device written here needs a Model.
        /// </summary>
        protected void WriteModel(Scan.Model model)
        {
            WriteOptionalProperty("Model Name", model.ModelName);
            WriteOptionalProperty("Model Number", model.ModelNumber);
            WriteOptionalProperty("Desc", model.Description);
            WriteOptionalProperty("Serial Number", model.SerialNumber);
            WriteOptionalProperty("Revision", model.Revision);
            WriteOptionalProperty("Presentation URL", model.PresentationUrl);
            WriteOptionalProperty("Capacity", model.Capacity);
        }
        protected void WriteIP(Scan.IP ip)
        {
            WriteLine("        IP");
            WriteProperty("IP Address", ip.IpAddress);
            WriteProperty("Subnet Mask", ip.SubnetMask);
        }
        /// <summary>
        /// Groups devices under the adapter they were found on by matching Device.FoundOnNic to
        /// Adapter.Name without regard to case. It scans the full device list once for each
        /// adapter. Example: with adapters "eth0" and "wlan0", a device found on "ETH0" is listed
        /// only under eth0. A device whose FoundOnNic names neither adapter is not listed at all.
        /// </summary>
        protected void WriteNetworkDevices()
        {
            foreach (Scan.Adapter adapter in Results.HostDevice.Adapters)
            {
                // The heading is built first but printed only when the first matching device
                // appears. Setting it to null marks it as written, so an adapter with no devices
                // gets no heading.
                string devicesOnNetworkHeading = string.Format("****** Network Devices On Adapter {0} ******", adapter.Description);
                foreach (Scan.Device device in Results.Devices)
                {
                    // String.Compare treats two nulls as equal, so a device without FoundOnNic
                    // matches only an adapter whose Name is also null.
                    if (String.Compare(adapter.Name, device.FoundOnNic, ignoreCase: true) == 0)
                    {
                        if (devicesOnNetworkHeading != null)
                        {
                            WriteLine(devicesOnNetworkHeading);
                            devicesOnNetworkHeading = null;
                        }
                        WriteLine("=== Device === ");
                        WriteDevice(device);
                        WriteDiscoveryMethodsUsed(device.DiscoveryMethodsUsed);
                        WriteDeviceData(device);
                    }
                }
            }
        }
        /// <summary>
        /// Used for both attached devices and network devices. Device Type is the only field always
        /// written; the rest are optional.
        /// </summary>
        protected void WriteDevice(Scan.Device device)
        {
            WriteOptionalProperty("macAddress", device.MacAddress);
            WriteOptionalProperty("ipAddress", device.IpAddress);
            WriteOptionalProperty("ipSubnetMask", device.IpSubnetMask);
            WriteProperty("Device Type", device.DeviceType);
            WriteOptionalProperty("hostname", device.HostName);
            WriteOptionalProperty("netbios", device.NetBios);
            WriteOptionalProperty("Found on NIC", device.FoundOnNic);
            WriteModel(device.Model);
            WriteVendor(device.Vendor);
        }
        /// <summary>
        /// Writes the data groups in this order: software, REST, UPnP, HNAP. Each writer returns at
        /// once when its array is null.
        /// </summary>
        protected void WriteDeviceData(Scan.Device device)
        {
            WriteSoftware(device.Software);
            WriteRestData(device.RestData);
            WriteUpnpData(device.UpnpData);
            WriteHnapData(device.HnapData);
        }
        /// <summary>
        /// All six discovery flags are printed without a check, so the device must carry a
        /// DiscoveryMethodsUsed object.
        /// </summary>
        protected void WriteDiscoveryMethodsUsed(Scan.DiscoveryMethodsUsed discoveryMethodsUsed)
        {
            WriteLine("    Discovery Methods Used");
            WriteProperty("Local", discoveryMethodsUsed.Local);
            WriteProperty("ARP", discoveryMethodsUsed.Arp);
            WriteProperty("UPnP", discoveryMethodsUsed.Upnp);
            WriteProperty("NetBIOS", discoveryMethodsUsed.NetBios);
            WriteProperty("HNAP", discoveryMethodsUsed.Hnap);
            WriteProperty("REST", discoveryMethodsUsed.Rest);
        }
        /// <summary>
        /// A null list writes nothing. Each entry starts its own "Software" block, with the vendor
        /// lines placed between the description and the version.
        /// </summary>
        protected void WriteSoftware(Scan.Software[] softwareList)
        {
            if (softwareList != null)
            {
                foreach (var software in softwareList)
                {
                    WriteLine("    Software");
                    WriteProperty("Software Type", software.SoftwareType);
                    WriteProperty("Software Status", software.SoftwareStatus);
                    WriteOptionalProperty("Description", software.Description);
                    WriteVendor(software.Vendor);
                    WriteOptionalProperty("Version", software.Version);
                    WriteOptionalProperty("Local", software.Locale);
                    WriteOptionalProperty("Date", software.Date);
                    WriteOptionalProperty("Up Time", software.UpTime);
                }
            }
        }
        /// <summary>
        /// A blank line separates the status fields from the identity fields, and another blank
        /// line ends each record.
        /// </summary>
        protected void WriteRestData(Scan.RestData[] restDataList)
        {
            if (restDataList != null)
            {
                foreach (var restData in restDataList)
                {
                    WriteLine("RESTData:");
                    WritePropertyNoSpace("Status", restData.Status);
                    WritePropertyNoSpace("Temperature", restData.Temperature);
                    WritePropertyNoSpace("Smart", restData.Smart);
                    WritePropertyNoSpace("Volume", restData.Volume);
                    WritePropertyNoSpace("FreeSpace", restData.FreeSpace);
                    WriteLine("");
                    WritePropertyNoSpace("Manufacturer", restData.Manufacturer);
                    WritePropertyNoSpace("ManufacturerUrl", restData.ManufacturerUrl);
                    WritePropertyNoSpace("ModelDescription", restData.ModelDescription);
                    WritePropertyNoSpace("ModelName", restData.ModelName);
                    WritePropertyNoSpace("ModelUrl", restData.ModelUrl);
                    WritePropertyNoSpace("ModelNumber", restData.ModelNumber);
                    WritePropertyNoSpace("Capacity", restData.Capacity);
                    WritePropertyNoSpace("SerialNumber", restData.SerialNumber);
                    WritePropertyNoSpace("MacAddress", restData.MacAddress);
                    WritePropertyNoSpace("MappedDeviceType", restData.MappedDeviceType);
                    WriteLine("");
                }
            }
        }
        /// <summary>
        /// Unlike REST records, UPnP records have no blank line after them, so consecutive records
        /// run together.
        /// </summary>
        protected void WriteUpnpData(Scan.UpnpData[] upnpDataList)
        {
            if (upnpDataList != null)
            {
                foreach (var upnpData in upnpDataList)
                {
                    WriteLine("UPnPData:");
                    WritePropertyNoSpace("Description", upnpData.Description);
                    WritePropertyNoSpace("FriendlyName", upnpData.FriendlyName);
                    WritePropertyNoSpace("ManufacturerName", upnpData.ManufacturerName);
                    WritePropertyNoSpace("ManufacturerURL", upnpData.ManufacturerUrl);
                    WritePropertyNoSpace("ModelName", upnpData.ModelName);
                    WritePropertyNoSpace("ModelNumber", upnpData.ModelNumber);
                    WritePropertyNoSpace("ModelURL", upnpData.ModelUrl);
                    WritePropertyNoSpace("PresentationURL", upnpData.PresentationUrl);
                    WritePropertyNoSpace("ProductCode", upnpData.ProductCode);
                    WritePropertyNoSpace("SerialNumber", upnpData.SerialNumber);
                    WritePropertyNoSpace("Type", upnpData.Type);
                    WritePropertyNoSpace("UniqueDeviceName", upnpData.UniqueDeviceName);
                    WritePropertyNoSpace("IPAddress", upnpData.IpAddress);
                    WritePropertyNoSpace("MappedDeviceType", upnpData.MappedDeviceType);
                    WritePropertyNoSpace("HostName", upnpData.HostName);
                }
            }
        }
        /// <summary>
        /// HNAP records use the spaced 21-character format rather than the no-space format used for
        /// REST and UPnP records.
        /// </summary>
        protected void WriteHnapData(Scan.HnapData[] hnapDataList)
        {
            if (hnapDataList != null)
            {
                foreach (var hnapData in hnapDataList)
                {
                    WriteLine("HNAPData:");
                    WriteProperty("Type", hnapData.Type);
                    WriteProperty("DeviceName", hnapData.DeviceName);
                    WriteProperty("URL", hnapData.Url);
                    WriteProperty("VendorName", hnapData.VendorName);
                    WriteProperty("ModelName", hnapData.ModelName);
                    WriteProperty("ModelDescription", hnapData.ModelDescription);
                    WriteProperty("SoftwareType", hnapData.SoftwareType);
                    WriteProperty("FirmwareVersion", hnapData.FirmwareVersion);
                    WriteProperty("MappedDeviceType", hnapData.MappedDeviceType);
                    WriteProperty("Extension", hnapData.Extension);
                }
            }
        }
    }
}
