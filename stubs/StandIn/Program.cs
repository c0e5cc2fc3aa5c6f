// Stands in for the network that the program works against: starts the stand-in NAS device and the
// stand-in central server from StandIn.exe.config, prints its process id and runs until killed.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// The one command: mono StandIn.exe; stopped by its process id.
    /// </summary>
    public static class Program
    {
        #region Main

        public static void Main()
        {
            string[] ipAddresses = Setting("DeviceIpAddress", "127.0.0.1").Split(',');
            string ssdpAddress = Setting("SsdpAddress", "127.0.0.1:1900");
            string shareRoot = Setting("ShareRoot", Path.Combine(Path.GetTempPath(), "shares"));
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting("DataFolder", "data"));
            int ssdpPort = int.Parse(ssdpAddress.Substring(ssdpAddress.LastIndexOf(':') + 1));

            foreach (string ipAddress in ipAddresses)
            {
                new StandInDevice(ipAddress.Trim(), ssdpPort, shareRoot, dataFolder, Setting("DeviceModel", "WDMyCloud"), Setting("DeviceHostName", "MyCloud")).Start();
            }
            StandInCentralServer centralServer = new StandInCentralServer(Setting("OrionServer", "localhost"));
            centralServer.Start();

            Console.WriteLine(Process.GetCurrentProcess().Id);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// An appSettings value, or the default when it is missing or empty.
        /// </summary>
        private static string Setting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        #endregion
    }
}
