using System;

namespace Belverel.DataSync
{
    /// <summary>
    /// Simple Class to store a Cached Item
    /// </summary>
    public class CacheItem
    {
        public string Key { get; set; }

        /// <summary>
        /// Compared against local DateTime.Now; the item is stale once that time passes.
        /// </summary>
        public DateTime Expires { get; set; }

        public object Object { get; set; }
    }
}
