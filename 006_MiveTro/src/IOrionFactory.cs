namespace MiveTro
{
    /// <summary>
    /// Creates IOrion objects for a device address.
    /// </summary>
    public interface IOrionFactory
    {
        /// <summary>
        /// Creates an IOrion object for the device at the specified address.
        /// </summary>
        /// <param name="ipAddress">The device's IP address.</param>
        /// <returns>An object that implements IOrion.</returns>
        IOrion Create(string ipAddress);
    }
}
