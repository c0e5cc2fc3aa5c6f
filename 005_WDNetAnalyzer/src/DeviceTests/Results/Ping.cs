/*
 * Ping statistics for two targets, Router and NAS, both created by the constructor so PingTest can
 * fill them directly. AverageMilliseconds is a string because PingTest stores "--" when no reply
 * succeeded.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class Ping
    {
        public Ping()
        {
            Router = new Data();
            NAS = new Data();
        }
        public Data Router { get; set; }
        public Data NAS { get; set; }

        public class Data
        {
            public string IPAddress { get; set; }
            public long PingCount { get; set; }
            public long SuccessCount { get; set; }
            public long LostCount { get; set; }
            public double PercentLost { get; set; }
            public long MinimumMilliseconds { get; set; }
            public long MaximumMilliseconds { get; set; }
            public string AverageMilliseconds { get; set; }
            public double AverageRoundTripSpeed { get; set; }
        }
    }
}
