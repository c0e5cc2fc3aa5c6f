/*
 * Copies the fields of a deserialized file/{path} reply into its own properties at construction,
 * so later changes to that reply object do not show here.
 */
using System;
using MiveTro.Serializable;

namespace MiveTro.Concrete
{
    /// <summary>
    /// File information read from a file/{path} reply.
    /// </summary>
    public class MetaFileInfo
    {
        #region Construction

        public MetaFileInfo(OrionFileInfo fileInfo)
        {
            Path = fileInfo.Path;
            Name = fileInfo.Name;
            Size = fileInfo.Size;
            ModifiedTime = fileInfo.ModifiedTime;
            CreationTime = fileInfo.CreationTime;
        }

        #endregion

        #region Properties

        public string Path { get; protected set; }
        public string Name { get; protected set; }
        public Int64 Size { get; protected set; }
        /// <summary>
        /// The times stay unsigned and unconverted, exactly as the reply's mtime and ctime carry
        /// them.
        /// </summary>
        public uint ModifiedTime { get; protected set; }
        public uint CreationTime { get; protected set; }

        #endregion
    }
}
