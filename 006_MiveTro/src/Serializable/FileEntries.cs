using System;
using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
    /// <summary>
    /// Reply of the file/{path} PUT (mtime, move, copy) and DELETE calls. It has the same layout
    /// as Dir, under the root "file".
    /// </summary>
    [DataContract(Name = "file", Namespace = "")]
    public class FileMTime
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }

        [DataMember(Name = "mtime", Order = 2)]
        public UInt32 MTime { get; set; }
    }

    /// <summary>
    /// Reply of the file/{path} GET. Same root name "file" as FileMTime; the type asked for
    /// decides how the reply is read. The members follow DirComponentEntry without is_dir.
    /// </summary>
    [DataContract(Name = "file", Namespace = "")]
    public class OrionFileInfo
    {
        [DataMember(Name = "size", Order = 1)]
        public Int64 Size { get; set; }

        [DataMember(Name = "path", Order = 2)]
        public string Path { get; set; }

        [DataMember(Name = "name", Order = 3)]
        public string Name { get; set; }

        [DataMember(Name = "mtime", Order = 4)]
        public UInt32 ModifiedTime { get; set; }

        [DataMember(Name = "ctime", Order = 5)]
        public UInt32 CreationTime { get; set; }
    }

    /// <summary>
    /// A file entry, the sibling of DirComponentEntry without the is_dir flag; DirListing always
    /// counts it as a file.
    /// </summary>
    [DataContract(Name = "entry", Namespace = "")]
    public class FileComponentEntry
    {
        [DataMember(Name = "size", Order = 1)]
        public Int64 Size { get; set; }

        [DataMember(Name = "path", Order = 2)]
        public string Path { get; set; }

        [DataMember(Name = "name", Order = 3)]
        public string Name { get; set; }

        [DataMember(Name = "mtime", Order = 4)]
        public UInt32 ModifiedTime { get; set; }

        [DataMember(Name = "ctime", Order = 5)]
        public UInt32 CreationTime { get; set; }
    }

    /// <summary>
    /// Reply of the file_contents/{path} upload (format=xml).
    /// </summary>
    [DataContract(Name = "file_contents", Namespace = "")]
    public class FileContents
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }
}
