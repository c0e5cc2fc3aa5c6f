/*
 * Finds host names shared by device entries that have different IP addresses. It lists those
 * addresses in NAS or non-NAS collections that the constructor publishes to the results summary.
 * The first IP seen for each name is remembered and later entries are compared with it; entries
 * without a host name are ignored.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer
{
    internal class NameDuplicatedEvaluator : EvaluatorBase
    {
        public NameDuplicatedEvaluator(Scan.Results scanResults) : base(scanResults)
        {
            ScanResults.SummaryScanData.NasNameDuplicated = IpAddressCollection;
            ScanResults.SummaryScanData.NonNasNameDuplicated = IpAddressCollection2;
            MapHostNameToIpAddress = new Dictionary<string, Scan.IpAddress>();
        }
        public override void Evaluate(Scan.Device device)
        {
            if (!string.IsNullOrEmpty(device.HostName))
            {
                Scan.IpAddress foundIpAddress;
                // Names are matched with the dictionary's default ordinal, case-sensitive
                // comparison, so "NAS1" and "nas1" count as different names.
                if (MapHostNameToIpAddress.TryGetValue(device.HostName, out foundIpAddress))
                {
                    if ((string)foundIpAddress != (string)device.IpAddress)
                    {
                        if (IsWdNasDevice(device))
                        {
                            Add(foundIpAddress);
                            Add(device);
                        }
                        else
                        {
                            Add2(foundIpAddress);
                            Add2(device);
                        }
                    }
                    else
                    {
                        string message = string.Format("NameDuplicatedEvaluator found identical {{hostname, IP}} " +
                            "{{{0}, {1}}} in two device entries", device.HostName, foundIpAddress);
                        Logger.LogWarning("NameDuplicatedEvaluator", message);
                    }
                }
                else
                {
                    MapHostNameToIpAddress[device.HostName] = device.IpAddress;
                }
            }
        }

        protected Dictionary<string, Scan.IpAddress> MapHostNameToIpAddress
        {
            get;
            set;
        }
    }
}
