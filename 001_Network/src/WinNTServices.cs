using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace Network
{
    /// <summary>
    /// Reads the state of Windows services by name through ServiceController.
    /// </summary>
    public static class WinNTServices
    {
        private const string Unknown = "Unknown";

        /// <summary>
        /// One entry for every requested name, in the requested order, so a lookup by name never
        /// comes back empty.
        /// </summary>
        public static List<NetworkService> GetInterestedServices(List<string> serviceNames)
        {
            List<NetworkService> services = new List<NetworkService>();

            foreach (string serviceName in serviceNames)
            {
                services.Add(new NetworkService(serviceName, GetServiceStatus(serviceName)));
            }

            return services;
        }

        private static string GetServiceStatus(string serviceName)
        {
            // A service that is not installed throws InvalidOperationException on Windows, and
            // under mono every ServiceController call throws NotImplementedException; both read
            // as unknown.
            try
            {
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    return serviceController.Status.ToString();
                }
            }
            catch (Exception)
            {
                return Unknown;
            }
        }
    }
}
