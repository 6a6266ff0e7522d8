/*
 * Keeps an ordered list of Folder objects on top of CollectionBase. The indexer casts each stored
 * item back to Folder, and Add and Remove pass straight to the base list.
 */
using System.Collections.Generic;

namespace Belverel.SQLTools.MsSql.IO
{
    public class FolderCollection : System.Collections.CollectionBase
    {
        public Folder this[int index]
        {
            get
            {
                return (Folder)List[index];
            }
        }

        public FolderCollection()
        {
        }

        public void Add(Folder f)
        {
            List.Add(f);
        }

        public void Remove(Folder f)
        {
            List.Remove(f);
        }
    }
}
