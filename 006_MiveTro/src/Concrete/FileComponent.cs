using System;
using MiveTro.Serializable;

namespace MiveTro.Concrete
{
    /// <summary>
    /// A file of a DirListing. Path, names and times are set as for a DirComponent; Size is the
    /// file size in bytes.
    /// </summary>
    public class FileComponent : DirComponent
    {
        #region Construction

        internal FileComponent(DirComponentEntry entry)
            : base(entry)
        {
            Size = entry.Size;
        }

        internal FileComponent(FileComponentEntry entry)
            : base(entry.Path, entry.Name, entry.CreationTime, entry.ModifiedTime)
        {
            Size = entry.Size;
        }

        #endregion

        #region Properties

        public Int64 Size { get; protected set; }

        #endregion
    }
}
