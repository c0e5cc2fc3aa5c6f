/*
 * Recommendation lines written by PerformanceAnalyzer; the constructor starts the list empty.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer.DeviceTests.Results
{
    public class Performance
    {
        public Performance()
        {
            Recommendations = new List<string>();
        }

        public List<string> Recommendations { get; set; }
    }
}
