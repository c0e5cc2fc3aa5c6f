/*
 * Collects one listing's directories and files into two lists, sending each deserialized entry to
 * the matching list by its IsDir flag. Entries keep the order in which they are added.
 */
using System.Collections.Generic;
using MiveTro.Serializable;

namespace MiveTro.Concrete
{
    public class DirListing
    {
        internal DirListing()
        {
            // Both lists start empty, so a listing with no entries still exposes non-null lists.
            Directories = new List<DirComponent>();
            Files = new List<FileComponent>();
        }

        internal void Add(DirComponent entry)
        {
            Directories.Add(entry);
        }

        internal void Add(DirComponentEntry entry)
        {
            if (entry.IsDir)
            {
                Directories.Add(new DirComponent(entry));
            }
            else
            {
                Files.Add(new FileComponent(entry));
            }
        }

        internal void Add(FileComponent entry)
        {
            Files.Add(entry);
        }

        internal void Add(FileComponentEntry entry)
        {
            // Unlike the DirComponentEntry overload, this one checks no directory flag.
            Files.Add(new FileComponent(entry));
        }

        public List<DirComponent> Directories
        {
            get;
            protected set;
        }

        public List<FileComponent> Files
        {
            get;
            protected set;
        }
    }
}
