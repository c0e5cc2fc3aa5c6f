/*
 * Describes the XML shape of directory listing replies. There is a status with a modification
 * time, and two kinds of entry list: one with full records and one with only a flag, a path and a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MiveTro.Serializable
{
    [DataContract(Name = "dir", Namespace = "")]
    public class Dir
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }

        [DataMember(Name = "mtime", Order = 2)]
        public UInt32 MTime { get; set; }
    }

    /// <summary>
    /// Both entry types serialize as "entry", and both collections as "dir" with "entry" items. The
    /// collection type the caller deserializes into decides which fields are read.
    /// </summary>
    [DataContract(Name = "entry", Namespace = "")]
    public class DirInfoEntry
    {
        [DataMember(Name = "is_dir", Order = 1)]
        public bool IsDir { get; set; }

        [DataMember(Name = "path", Order = 2)]
        public string Path { get; set; }

        [DataMember(Name = "mtime", Order = 3)]
        public UInt32 ModifiedTime { get; set; }
    }
    [CollectionDataContract(Name = "dir", Namespace = "", ItemName = "entry")]
    [KnownType(typeof(DirInfoEntry[]))]
    public class DirInfoEntries : List<DirInfoEntry>
    {
    }


    [DataContract(Name = "entry", Namespace = "")]
    public class DirComponentEntry
    {
        [DataMember(Name = "is_dir", Order = 1)]
        public bool IsDir
        {
            get;
            set;
        }

        [DataMember(Name = "size", Order = 2)]
        public Int64 Size
        {
            get;
            set;
        }

        [DataMember(Name = "path", Order = 3)]
        public string Path
        {
            get;
            set;
        }

        [DataMember(Name = "name", Order = 4)]
        public string Name
        {
            get;
            set;
        }

        [DataMember(Name = "mtime", Order = 5)]
        public UInt32 ModifiedTime
        {
            get;
            set;
        }

        [DataMember(Name = "ctime", Order = 6)]
        public UInt32 CreationsTime
        {
            get;
            set;
        }
    }
    [KnownType(typeof(DirComponentEntry[]))]
    [CollectionDataContract(Name = "dir", Namespace = "", ItemName = "entry")]
    public class DirComponentEntries : List<DirComponentEntry>
    {
    }
}
