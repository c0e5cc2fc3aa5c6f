/*
 * Finds MAC addresses that appear on more than one device entry with different IP addresses. It
 * sorts those addresses into a NAS list and a non-NAS list, which the constructor places in the
 * results summary. Evaluate remembers the first IP seen for each MAC and compares every later
 * entry with it.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer
{
    internal class MultipleIpsEvaluator : EvaluatorBase
    {
        public MultipleIpsEvaluator(Scan.Results scanResults)
            : base(scanResults)
        {
            ScanResults.SummaryScanData.NasMultipleIps = IpAddressCollection;
            ScanResults.SummaryScanData.NonNasMultipleIps = IpAddressCollection2;
            MapMacAddressToIpAddress = new Dictionary<Scan.MacAddress, Scan.IpAddress>();
        }

        public override void Evaluate(Scan.Device device)
        {
            if (!string.IsNullOrEmpty((string)device.MacAddress))
            {
                Scan.IpAddress foundIpAddress;
                // Only the first IP for each MAC is stored, so a third address for the same MAC is
                // compared with the first one. Add's duplicate check keeps the first address from
                // being listed twice. The NAS test looks only at the later device.
                if (MapMacAddressToIpAddress.TryGetValue(device.MacAddress, out foundIpAddress))
                {
                    if ((string)foundIpAddress != (string)device.IpAddress)
                    {
                        if (IsWdNasDevice(device))
                        {
                            Add(foundIpAddress);
                            Add(device.IpAddress);
                        }
                        else
                        {
                            Add2(foundIpAddress);
                            Add2(device.IpAddress);
                        }
                    }
                    else
                    {
                        string message = string.Format("MultipleIpsEvaluator found identical {{MAC, IP}} " +
                            "{{{0}, {1}}} in two device entries", device.MacAddress, foundIpAddress);
                        Logger.LogWarning("MultipleIpsEvaluator", message);
                    }
                }
                else
                {
                    MapMacAddressToIpAddress[device.MacAddress] = device.IpAddress;
                }
            }
        }

        protected Dictionary<Scan.MacAddress, Scan.IpAddress> MapMacAddressToIpAddress
        {
            get;
            set;
        }
    }
}
