// Stands in for the device maker's PingRest library (PingRest.dll), which cannot be had.
// Own code written from what its caller, WDDeviceDiscovery's PingRestDiscoveryEngine, reads.
namespace PingRest
{
    /// <summary>
    /// A device that answered a ping and then its REST system_information request.
    /// </summary>
    public class Device
    {
        #region Properties (9) 

        public string IPAddress { get; set; }
        /// <summary>
        /// The host_name of the device's system_information.
        /// </summary>
        public string HostName { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// True when the REST request did not give the device's system information.
        /// </summary>
        public bool RESTFailed { get; set; }
        public string ModelDescription { get; set; }
        public string Manufacturer { get; set; }
        public string ModelNumber { get; set; }
        /// <summary>
        /// The UPnP device type. REST reports none, so it is always empty here.
        /// </summary>
        public string Type { get; set; }
        public string MacAddress { get; set; }

        #endregion Properties 
    }
}
