namespace Network
{
    /// <summary>
    /// State of one Windows service, under the name it was asked for.
    /// </summary>
    public class NetworkService
    {
        #region Properties

        /// <summary>
        /// The name exactly as requested, so callers can find it by that text.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// ServiceControllerStatus as text (for example "Running" or "Stopped"), or "Unknown"
        /// when the state cannot be read.
        /// </summary>
        public string Status { get; private set; }

        #endregion

        public NetworkService(string name, string status)
        {
            Name = name;
            Status = status;
        }
    }
}
