namespace MiveTro
{
    /// <summary>
    /// Implements IOrionFactory for OrionLite.
    /// </summary>
    public class OrionLiteFactory :IOrionFactory
    {
        /// <summary>
        /// The calling app can set this if it's interested in it being logged.
        /// </summary>
        public TelroRel.Logger Logger { get; set; }

        /// <summary>
        /// The caller can set this if it doesn't like the default call timeout
        /// </summary>
        public int RestCallTimeout { get; set; }

        /// <summary>
        /// See IOrionFactory interface.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public IOrion Create(string ipAddress)
        {
            // Logger and timeout are copied at creation. Changing them on the factory later does
            // not affect objects it already made.
            return new OrionLite(ipAddress) { Logger = this.Logger, Timeout = RestCallTimeout };
        }
    }
}
