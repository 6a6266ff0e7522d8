/*
 * Memoizes the result of a factory delegate per string key, with an absolute expiry time, behind
 * one lock. The factory runs inside the lock, so a slow factory blocks every other caller. Expiry
 * is only checked when a key is read, so a stale entry stays in memory until it is read, expired
 * or reset.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public static class Cache
    {
        private static readonly object _lockObject = new object();
        private static readonly Dictionary<string, CacheItem> cache = new Dictionary<string, CacheItem>();

        public static T GetCacheItem<T>(string key, Func<T> implementation)
        {
            // The default lifetime is 60 seconds from this call. A call at 10:00:00 gives an entry
            // valid until 10:01:00.
            return GetCacheItem(key, implementation, DateTime.Now.AddSeconds(60));
        }

        /// <summary>
        /// The expires argument only applies when a new item is stored, and it is ignored while a
        /// live entry exists. Reusing a key with a different T throws InvalidCastException at the
        /// cast. If the factory throws, the old entry is left untouched.
        /// </summary>
        public static T GetCacheItem<T>(string key, Func<T> implementation, DateTime expires)
        {
            lock (_lockObject)
            {
                if (cache.ContainsKey(key))
                {
                    // The entry is rebuilt only once the current time is strictly past Expires,
                    // measured in local time.
                    if (DateTime.Now > cache[key].Expires)
                        cache[key] = new CacheItem() { Key = key, Expires = expires, Object = implementation() };
                }
                else
                    cache[key] = new CacheItem() { Key = key, Expires = expires, Object = implementation() };

                return (T)cache[key].Object;
            }
        }

        /// <summary>
        /// Does nothing when the key is absent. The next read runs the factory again.
        /// </summary>
        public static void ExpireCacheItem(string key)
        {
            lock (_lockObject)
            {
                if (cache.ContainsKey(key))
                    cache.Remove(key);
            }
        }

        public static void Reset()
        {
            lock (_lockObject)
            {
                cache.Clear();
            }
        }
    }

    /// <summary>
    /// Key repeats the dictionary key. Object holds the factory's result, boxed for value types.
    /// </summary>
    public class CacheItem
    {
        public string Key { get; set; }
        public DateTime Expires { get; set; }
        public object Object { get; set; }
    }
}
