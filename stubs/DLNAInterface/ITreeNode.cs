// Stands in for the device maker's DLNAInterface library (outside code that cannot be had):
// a node of a media server's content tree, written from the calls in StreamDlnaVideoTest.
using System.Collections.Generic;

namespace DLNAInterface
{
    /// <summary>
    /// A folder of a media server's content tree: a ContentDirectory container, or the server
    /// itself as the root of its tree.
    /// </summary>
    public interface ITreeNode
    {
        #region Properties

        /// <summary>
        /// The node's title (dc:title of a container, friendlyName of a server).
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The child containers, read from the server on each access.
        /// </summary>
        List<ITreeNode> Subdirectories { get; }

        /// <summary>
        /// The child items, read from the server on each access.
        /// </summary>
        List<MediaItem> MediaItems { get; }

        #endregion
    }
}
