using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using WDNetAnalyzer.DeviceTests.Results;
using WDUtilities;

namespace WDNetAnalyzer.DeviceTests
{
    /// <summary>
    /// Pings the gateway and then the device, storing per-target statistics in ResultsSummary.Ping.
    /// </summary>
    public class PingTest : BaseTest
    {
        protected long PingCount { get; set; }
        protected long TotalMilliseconds { get; set; }
        protected long MinimumMilliseconds { get; set; }
        protected long MaximumMilliseconds { get; set; }
        protected long SuccessCount { get; set; }
        protected byte[] Data { get; set; }

        /// <summary>
        /// Both targets share the counters on this instance, and Ping resets them before each
        /// target, so the two runs cannot overlap.
        /// </summary>
        public override void Execute(ITestInformation testInformation)
        {
            this.TestInformation = testInformation as TestInformation;

            this.TestInformation.ResultsSummary.Ping = new Results.Ping();

            // IPAddress.Parse throws if the gateway address is not a literal IP address; host
            // names are not accepted.
            Ping(this.TestInformation.ResultsSummary.Connection.GatewayIpAddress, this.TestInformation.ResultsSummary.Ping.Router);

            Ping(this.TestInformation.IpAddress, this.TestInformation.ResultsSummary.Ping.NAS);
        }

        protected void Ping(string ipAddressString, Results.Ping.Data resultsData)
        {
            // This object sends one packet at a time, we can't request multiple pings at same time
            // Even using multiple instances of this class, the requests end up being sent at a trickle
            System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();

            IPAddress ipAddress = IPAddress.Parse(ipAddressString);

            int timeToLive = 64;
            // PingOptions takes "don't fragment", hence the negation of CanFragmentPing.
            PingOptions po = new PingOptions(timeToLive, !this.TestInformation.CanFragmentPing);

            // Round trip speed is computed for this chunk of data
            Data = new byte[this.TestInformation.PingBufferSize];

            TotalMilliseconds = 0;
            // MaxValue is a sentinel meaning no successful reply yet. LogResults turns it back
            // into 0.
            MinimumMilliseconds = long.MaxValue;
            MaximumMilliseconds = 0;
            SuccessCount = 0;
            PingCount = 0;

            // Exactly TestInformation.PingCount requests are sent, including timed-out ones, each
            // followed by a 100 ms pause. For example, 10 pings take at least one second plus the
            // reply times.
            while (PingCount < this.TestInformation.PingCount)
            {
                // Actually send the request

                PingReply reply = pingSender.Send(ipAddress, TestInformation.PingTimeout, Data, po);

                if (reply.Status == IPStatus.Success)
                {
                    TotalMilliseconds += reply.RoundtripTime;

                    if (reply.RoundtripTime > MaximumMilliseconds)
                    {
                        MaximumMilliseconds = reply.RoundtripTime;
                    }
                    if (reply.RoundtripTime < MinimumMilliseconds)
                    {
                        MinimumMilliseconds = reply.RoundtripTime;
                    }

                    SuccessCount++;
                }

                // Short pause between each ping message
                Thread.Sleep(100);

                PingCount++;
            }

            LogResults(ipAddressString, resultsData);
        }

        /// <summary>
        /// Writes the statistics for one target to the log and copies them into resultsData.
        /// </summary>
        protected void LogResults(string IpAddress, Results.Ping.Data resultsData)
        {
            long lostCount = PingCount - SuccessCount;
            double percentLost = (100.0f * lostCount) / PingCount;

            // Log Ping Stats, do this even if some pings failed so far

            string message = string.Format("Ping statistics for {0} - packets sent: {1}, received = {2}, lost = {3} ({4:F1}% lost)",
                IpAddress, PingCount, SuccessCount, lostCount, percentLost);
            LogInformation(message);

            resultsData.IPAddress = IpAddress;
            resultsData.PingCount = PingCount;
            resultsData.SuccessCount = SuccessCount;
            resultsData.LostCount = lostCount;
            resultsData.PercentLost = percentLost;

            // The average stays "--" when no reply succeeded, to avoid dividing by zero. That is
            // why AverageMilliseconds is stored as a string.
            string averageMilliseconds = "--";

            if (SuccessCount != 0)
            {
                averageMilliseconds = string.Format("{0:F1}", (double)TotalMilliseconds / SuccessCount);
            }
            if (MinimumMilliseconds == long.MaxValue)
            {
                MinimumMilliseconds = 0;
            }

            message = string.Format("Approximate round trip times - minimum: {0} ms, maximum: {1} ms, average: {2} ms",
                MinimumMilliseconds, MaximumMilliseconds, averageMilliseconds);
            LogInformation(message);

            resultsData.MinimumMilliseconds = MinimumMilliseconds;
            resultsData.MaximumMilliseconds = MaximumMilliseconds;
            resultsData.AverageMilliseconds = averageMilliseconds;

            // Now that's done, what was the throughput? (aka round trip ping speed MB/s)

            // Stays 0 when no reply took a measurable time, to avoid dividing by zero.
            double averageRoundTripSpeed = 0;

            if (TotalMilliseconds != 0)
            {
                averageRoundTripSpeed = Data.Length * SuccessCount * 1000.0f / TotalMilliseconds / 1024.0f / 1024.0f;  // Normalize bytes/millisecond to 1 MB/s
            }

            message = string.Format("Average round trip throughput: {0:F1} MB/s", averageRoundTripSpeed);
            LogInformation(message);

            resultsData.AverageRoundTripSpeed = Math.Round(averageRoundTripSpeed, 1);
        }
    }
}
