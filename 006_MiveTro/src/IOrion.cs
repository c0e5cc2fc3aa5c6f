using System;
using MiveTro.Serializable;

namespace MiveTro
{
    /// <summary>
    /// The surface that Orion and OrionLite share, as handed out by the IOrionFactory
    /// implementations.
    /// </summary>
    public interface IOrion : IDisposable
    {
        #region Properties

        /// <summary>
        /// The rest call timeout in milliseconds.
        /// </summary>
        int Timeout { get; set; }

        #endregion

        #region Operations

        /// <summary>
        /// Reads the device's system_information.
        /// </summary>
        /// <returns>The system information, or null when it could not be read.</returns>
        SystemInformation GetSystemInformation();

        #endregion
    }
}
