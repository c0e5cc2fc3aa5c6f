using MiveTro.Serializable;

namespace MiveTro.Concrete
{
    /// <summary>
    /// Directory information read from a dir/{path}?single_dir=true entry. The DirComponent
    /// constructor splits the entry's path into Path and Name, and throws when the entry has no
    /// path.
    /// </summary>
    public class MetaDirectoryInfo : DirComponent
    {
        #region Construction

        public MetaDirectoryInfo(DirInfoEntry entry)
            : base(entry)
        {
        }

        #endregion
    }
}
