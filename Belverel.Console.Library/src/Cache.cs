/*
 * Keeps a process-wide, lock-guarded dictionary of computed values keyed by string, each with an
 * absolute UTC expiry. GetCacheItem returns a stored value while it is unexpired; otherwise it
 * runs the supplied factory, stores the result if the addtocache predicate accepts it, and returns
 * it. The shorter overloads default the predicate to accept everything and the expiry to sixty
 * seconds from the call. ExpireCacheItem and Reset drop one entry or all of them.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Belverel.Console.Library
{
    public static class Cache
    {
        private static readonly object _lockObject = new object();
        private static readonly Dictionary<string, CacheItem> cache = new Dictionary<string, CacheItem>();

        public static T GetCacheItem<T>(string key, Func<T> implementation)
        {
            return GetCacheItem(key, implementation, v => true, DateTime.UtcNow.AddSeconds(60));
        }

        public static T GetCacheItem<T>(string key, Func<T> implementation, Func<T, bool> addtocache)
        {
            return GetCacheItem(key, implementation, addtocache, DateTime.UtcNow.AddSeconds(60));
        }

        public static T GetCacheItem<T>(string key, Func<T> implementation, DateTime expires)
        {
            return GetCacheItem(key, implementation, v => true, expires);
        }

        public static T GetCacheItem<T>(string key, Func<T> implementation, Func<T, bool> addtocache,
            DateTime expires)
        {
            // The factory runs while the lock is held, so a slow factory makes every other cache
            // call wait, and a second caller for the same key then finds the stored value instead
            // of computing it again.
            lock (_lockObject)
            {
                if (cache.ContainsKey(key))
                {
                    //Check Expires
                    if (DateTime.UtcNow <= cache[key].Expires)
                        return (T) cache[key].Object;

                    var v = implementation();

                    // A rejected value is still returned, but the expired entry stays in the
                    // dictionary and is recomputed again on the next call.
                    if (addtocache(v))
                        cache[key] = new CacheItem
                        {
                            Key = key,
                            Expires = expires,
                            Object = v
                        };

                    return v;
                }

                {
                    var v = implementation();

                    if (addtocache(v))
                        cache[key] = new CacheItem
                        {
                            Key = key,
                            Expires = expires,
                            Object = v
                        };

                    return v;
                }
            }
        }

        public static void ExpireCacheItem(string key)
        {
            lock (_lockObject)
            {
                if (cache.ContainsKey(key)) cache.Remove(key);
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

    public class CacheItem
    {
        public string Key { get; set; }

        public DateTime Expires { get; set; }

        public object Object { get; set; }
    }
}
