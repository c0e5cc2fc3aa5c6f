using System;

namespace MiveTro
{
    /// <summary>
    /// Marks an Orion class with an id (for example "default" or a UPnP device type) that
    /// Orion.CreateInstanceById looks for. A class may carry several ids.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class OrionAttribute : Attribute
    {
        #region Construction

        /// <summary>
        /// Creates the attribute for the given id.
        /// </summary>
        /// <param name="id">Id the class is created for.</param>
        public OrionAttribute(string id)
        {
            ID = id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The id the class is created for.
        /// </summary>
        public string ID { get; private set; }

        #endregion
    }
}
