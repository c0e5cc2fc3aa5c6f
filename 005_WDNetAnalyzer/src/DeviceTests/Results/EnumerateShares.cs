/*
 * Share-listing outcome; Shares starts as an empty list, so results can be added without a null
 * check.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer.DeviceTests.Results
{
    public class EnumerateShares
    {
        public EnumerateShares()
        {
            Shares = new List<string>();
        }
        public bool Passed { get; set; }

        public List<string> Shares { get; set; }
    }
}
