/*
 * Holds one directory's parent path, name, slash-terminated full path and two uint timestamps. It
 * is filled from a listing record, from a directory-info record or from raw values, and the
 * protected setters fix the values once built.
 */
using System;
using MiveTro.Serializable;

namespace MiveTro.Concrete
{
    public class DirComponent
    {
        protected DirComponent() { }

        internal DirComponent(DirComponentEntry entry)
        {
            Path = entry.Path;
            Name = entry.Name;
            ModifiedTime = entry.ModifiedTime;
            CreationTime = entry.CreationsTime;
            // The full path ends in a slash: Path "/shares/a" and Name "b" give "/shares/a/b/".
            FullPath = this.Path + "/" + this.Name + "/";
        }

        internal DirComponent(DirInfoEntry entry)
        {
            FullPath = entry.Path;
            ModifiedTime = entry.ModifiedTime;
            FullPath.Replace(@"/", System.IO.Path.DirectorySeparatorChar.ToString());
            // Path and Name are split from the incoming path, so "/a/b" gives Path "/a" and Name
            // "b", and a trailing slash gives an empty Name; CreationTime stays 0 in this
            // constructor.
            Path = System.IO.Path.GetDirectoryName(FullPath).Replace(System.IO.Path.DirectorySeparatorChar.ToString(), "/");
            Name = System.IO.Path.GetFileName(FullPath);
        }

        internal DirComponent(string path, string name, uint created, uint modified)
        {
            Path = path;
            Name = name;
            ModifiedTime = modified;
            CreationTime = created;
            FullPath = this.Path + "/" + this.Name + "/";
        }

        public string Path { get; protected set; }
        public string Name { get; protected set; }
        public string FullPath { get; protected set; }

        public uint ModifiedTime { get; protected set; }
        public uint CreationTime { get; protected set; }
        
        public virtual int CompareTo(DirComponent entry)
        {
            // Orders by modification time only; a null argument throws NullReferenceException.
            return this.ModifiedTime.CompareTo(entry.ModifiedTime);
        }
    }
}
