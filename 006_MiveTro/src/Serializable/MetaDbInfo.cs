using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
    /// <summary>
    /// JSON reply of metadb_info/{path}?format=json: { "metadb_info": { ... } }.
    /// </summary>
    [DataContract(Name = "metadb_info_root", Namespace = "")]
    public class MetaDbInfoRoot
    {
        [DataMember(Name = "metadb_info", Order = 1)]
        public MetaDbInfo Info { get; set; }
    }

    /// <summary>
    /// The times are signed because the device sends -1 for a time it does not have, and
    /// lastDBUpdateTime may be missing altogether.
    /// </summary>
    [DataContract(Name = "metadb_info", Namespace = "")]
    public class MetaDbInfo
    {
        [DataMember(Name = "generateTime", Order = 1)]
        public long GeneratedTime { get; set; }

        [DataMember(Name = "lastDBUpdateTime", Order = 2)]
        public long? LastDbUpdateTime { get; set; }

        [DataMember(Name = "lastPurgeTime", Order = 3)]
        public long LastPurgeTime { get; set; }
    }

    /// <summary>
    /// One "dirs" item of MetaDbInfoDirs.
    /// </summary>
    [DataContract(Name = "dirs", Namespace = "")]
    public class MetaDbInfoDir
    {
    }

    /// <summary>
    /// One "files" item of MetaDbInfoFiles.
    /// </summary>
    [DataContract(Name = "files", Namespace = "")]
    public class MetaDbInfoFile
    {
    }
}
