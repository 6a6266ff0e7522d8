/*
 * Keeps a process-wide cache of values built on demand. GetCacheItem returns the stored object for
 * a key and runs the factory only when the key is absent or its expiry time has passed. All work
 * is done under one lock, so factories for different keys run one at a time. An expired entry
 * stays in the dictionary until its key is requested again, or until ExpireCacheItem or Reset
 * removes it.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public static class Cache
    {
        private static readonly object SyncLock = new object();

        private static readonly Dictionary<string, CacheItem> Tables = new Dictionary<string, CacheItem>();

        public static T GetCacheItem<T>(string key, Func<T> implementation)
        {
            // Default lifetime is 60 seconds from this call.
            return GetCacheItem(key, implementation, DateTime.Now.AddSeconds(60));
        }

        public static T GetCacheItem<T>(string key, Func<T> implementation, DateTime expires)
        {
            lock (SyncLock)
            {
                if (Tables.ContainsKey(key))
                {
                    // The caller's expires value is used only when an entry is built; requesting a
                    // still-fresh entry leaves its old expiry unchanged.
                    if (DateTime.Now > Tables[key].Expires)
                    {
                        Tables[key] = new CacheItem
                        {
                            Key = key,
                            Expires = expires,
                            Object = implementation()
                        };
                    }
                }
                else
                {
                    Tables[key] = new CacheItem
                    {
                        Key = key,
                        Expires = expires,
                        Object = implementation()
                    };
                }

                // Throws InvalidCastException if the key was first filled with a value of a
                // different type.
                return (T)Tables[key].Object;
            }
        }

        public static void ExpireCacheItem(string key)
        {
            lock (SyncLock)
            {
                if (Tables.ContainsKey(key))
                {
                    Tables.Remove(key);
                }
            }
        }

        public static void Reset()
        {
            lock (SyncLock)
            {
                Tables.Clear();
            }
        }
    }
}
