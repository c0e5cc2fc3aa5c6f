// Stands in for the device maker's DLNAInterface library (outside code that cannot be had):
// a playable item of a media server, written from the calls in StreamDlnaVideoTest.

namespace DLNAInterface
{
    /// <summary>
    /// A ContentDirectory item: its title and the URI it is played from.
    /// </summary>
    public class MediaItem
    {
        #region Constructor

        /// <summary>
        /// Creates an item from its DIDL-Lite entry.
        /// </summary>
        /// <param name="title">The item's dc:title.</param>
        /// <param name="playUri">The text of the item's first res element.</param>
        public MediaItem(string title, string playUri)
        {
            Title = title;
            PlayURI = playUri;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The item's dc:title.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// The item's resource URI as the server gives it (absolute for a conforming server).
        /// </summary>
        public string PlayURI { get; private set; }

        #endregion
    }
}
