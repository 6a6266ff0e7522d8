/*
 * Serves the current license through a one-hour cache and falls back to an evaluation license when
 * no valid subscription license can be read. GetLicense takes a lock, builds a cache key and hands
 * the cache a factory. The factory creates a provider whose TryGetLicense passes the work to
 * SubscriptionLicenseProvider. Instance methods forward install, key and reason lookups to that
 * same delegate. MachineHash derives a short machine-bound identifier from a license key, which is
 * sent when subscription documents are requested and compared when they are checked.
 * StdEditionLicense carries the resulting dates, user count, flags and claims, and decides when a
 * license counts as expired.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Belverel.DataSync;

namespace Belverel.Licensing
{
    /// <summary>
    /// Static members share one lock and cache key scheme across all instances, while each instance
    /// owns its own subscription provider.
    /// </summary>
    internal class MyLicenseProvider
    {
        private const string CACHE_KEY = "DS6.License";
        /// <summary>
        /// Held around the whole cache lookup, so concurrent callers can't each build and check a
        /// license at the same time.
        /// </summary>
        private static readonly object locker = new object();

        public static StdEditionLicense GetLicense()
        {
            lock (locker)
            {
                var CacheKey = GetCacheKey();

                // The factory builds a license and gives it to the cache with an expiry one hour
                // from now in local time.
                return Cache.GetCacheItem(CacheKey, delegate
                {
                    var provider = new MyLicenseProvider();
                    // Passing false turns a missing, invalid or expired subscription into null
                    // rather than an exception, and the null is replaced just below.
                    var license = provider.TryGetLicense(false);
                    if (license == null)
                    {
                        // DateTime.MinValue as the expiry makes LicenseExpired true for this
                        // fallback, because the current time is always later than it.
                        license = new NoLicense(DateTime.MinValue);
                        license.Title = "Data Synchronisation Studio - Evaluation Edition";
                    }
                    return license;
                }, DateTime.Now.AddHours(1));
            }
        }

        /// <summary>
        /// Drops the cached entry under the key GetCacheKey builds, so the next GetLicense reads
        /// and checks the subscription again.
        /// </summary>
        public static void ExpireLicenseCache()
        {
            Cache.ExpireCacheItem(GetCacheKey());
        }

        public static string GetCacheKey()
        {
            // Include this in the cache key so a cache is created per assembly that calls this method!
            var n = new StackTrace().GetFrame(1).GetMethod().Module.Assembly.GetName().Name;
            // The key is the constant followed by an assembly's short name in brackets, for
            // example DS6.License[SomeAssembly], taken from the method one stack frame above this
            // one.
            return $"{CACHE_KEY}[{n}]";
        }

        /// <summary>
        /// All license reading, downloading and installing goes through this delegate; this class
        /// only adds caching and hashing.
        /// </summary>
        private readonly SubscriptionLicenseProvider _subscriptionLicense = new SubscriptionLicenseProvider();


        /// <summary>
        /// Returns the raw text of the subscription document at the preferred path (machine-wide if
        /// present, else per-user) without checking it, or null when no such file exists.
        /// </summary>
        public string GetLicenseDocument()
        {
            if (File.Exists(_subscriptionLicense.PreferredSubscriptionFileName))
            {
                return File.ReadAllText(_subscriptionLicense.PreferredSubscriptionFileName);
            }

            return null;
        }

        /// <summary>
        /// Pass true to let file, network or signature errors propagate instead of becoming null.
        /// </summary>
        public StdEditionLicense TryGetLicense(bool throwExceptions)
        {
            return _subscriptionLicense.TryGetLicense(throwExceptions);
        }

        public virtual bool TryInstallKey(string key, bool throwExceptions)
        {
            Cache.ExpireCacheItem(CACHE_KEY);
            return _subscriptionLicense.TryInstallKey(key, throwExceptions);
        }

        public virtual bool TryInstallLicenseFile(string filename, bool throwExceptions)
        {
            Cache.ExpireCacheItem(CACHE_KEY);
            return _subscriptionLicense.TryInstallLicenseFile(filename, throwExceptions);
        }

        public string TryGetLicenseKey()
        {
            return _subscriptionLicense.TryGetLicenseKey();
        }
        public string TryGetReason()
        {
            return _subscriptionLicense.TryGetReason();
        }

        /// <summary>
        /// Hashes the upper-cased, trimmed key and machine name, joined by a slash, with SHA-1 and
        /// keeps only the last 8 of the 20 hash bytes as lowercase hex. The same key gives a
        /// different value on another machine, and a null key throws.
        /// </summary>
        public static string MachineHash(string key)
        {
            var retVal = string.Empty;
            var s = $"{key.ToUpperInvariant().Trim()}/{Environment.MachineName.ToUpperInvariant().Trim()}";
            using (var sha1 = SHA1.Create())
            {

                byte[] arrBytHashValue = sha1.ComputeHash(Encoding.UTF8.GetBytes(s));
                // Starting at index 12, a dash goes before each even index after the first (14,
                // 16, 18), so the result is four groups of four hex digits such as
                // 1a2b-3c4d-5e6f-7a8b, 19 characters in all.
                for (int counter = arrBytHashValue.Length - 8; counter < arrBytHashValue.Length; counter++)
                {
                    if (counter != arrBytHashValue.Length - 8 && counter % 2 == 0)
                    {
                        retVal += "-";
                    }

                    retVal += arrBytHashValue[counter].ToString("x2");
                }

            }

            return retVal;
        }
    }

    /// <summary>
    /// Holds the terms of a checked license; this base class sets no usage limits, and NoLicense
    /// overrides the limit checks.
    /// </summary>
    internal class StdEditionLicense
    {
        private readonly string _licenseKey;
        public DateTime MaintenanceExpires { get; private set; }
        public DateTime Expires { get; private set; }
        public int Users { get; private set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public string LicenseKey => _licenseKey;
        public bool IsSubscription { get; internal set; } = false;
        /// <summary>
        /// True when the current UTC time has passed Expires, or when this build's release day is
        /// later than MaintenanceExpires. A build released after maintenance ended therefore counts
        /// as expired even while Expires is still ahead.
        /// </summary>
        public bool LicenseExpired => DateTime.UtcNow > Expires || ProductInfo.RELEASE_DAY > MaintenanceExpires;
        public virtual bool MaintenanceExpired => DateTime.UtcNow > MaintenanceExpires;

        /// <summary>
        /// Only sets defaults: Claims stays null and both dates stay DateTime.MinValue unless a
        /// parameterised constructor runs.
        /// </summary>
        public StdEditionLicense()
        {
            Users = 1;
            Title = "Data Synchronisation Studio";
        }

        public bool IsUnlicensed { get; internal set; }
        public bool IsDeveloper { get; internal set; }

        public System.Collections.Generic.IList<LicenseValidatorRequestClaim> Claims { get; set; }

        /// <summary>
        /// When no maintenance end is given, maintenance ends at local midnight today.
        /// </summary>
        public StdEditionLicense(string licenseKey, DateTime expires, int users) : this(licenseKey, expires, DateTime.Today, users)
        {
        }

        public StdEditionLicense(string licenseKey, DateTime expires, DateTime maintenanceExpires, int users)
            : this()
        {
            _licenseKey = licenseKey;
            Expires = expires;
            Users = users;
            MaintenanceExpires = maintenanceExpires;
            // Claims starts empty here, so license readers can add to it directly.
            Claims = new System.Collections.Generic.List<LicenseValidatorRequestClaim>();
        }

        /// <summary>
        /// Returns false because this edition sets no row, column or mode limit.
        /// </summary>
        public virtual bool DoesExceedLicenseLimits(SynchronisationOption syncMode, Belverel.DataSync.Engine.DataCompare dataCompare)
        {
            return false;
        }

        public virtual bool DoesExceedLicenseInstallPeriod()
        {
            return false;
        }
    }
}
