/*
 * Keeps an ordered list of Volume objects on top of CollectionBase. The indexer casts each stored
 * item back to Volume, and Add and Remove pass straight to the base list.
 */
using System.Collections.Generic;

namespace Belverel.SQLTools.MsSql.IO
{
    public class VolumeCollection : System.Collections.CollectionBase
    {
        public Volume this[int index]
        {
            get
            {
                return (Volume)List[index];
            }
        }

        public VolumeCollection()
        {
        }

        public void Add(Volume v)
        {
            List.Add(v);
        }

        public void Remove(Volume v)
        {
            List.Remove(v);
        }
    }
}
