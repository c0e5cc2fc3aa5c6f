using System;
using System.Linq;
using TelroRel;
using MiveTro;

namespace MiveTro
{
    /// <summary>
    /// Object that can create IOrion derived objects.
    /// </summary>
    public class OrionFactory : IOrionFactory
    {
        /// <summary>
        /// Fulfills interface for IOrionFactory.
        /// Creates an Orion object for the device at the specified address.
        /// </summary>
        /// <param name="ipAddress">The device's IP address or a blank string if the IP address is to be discovered.</param>
        /// <returns>An object that derives from IOrion</returns>
        public IOrion Create(string ipAddress)
        {
            // Each call builds a new Orion. Nothing is cached or shared between calls.
            return new Orion(ipAddress);
        }
    }
}
