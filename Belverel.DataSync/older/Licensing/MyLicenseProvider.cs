/*
 * Resolves the current edition licence through a subscription-based provider and stores the result
 * in a shared cache keyed by the running assembly's file name. GetLicense builds a provider only
 * inside the cache's generator and falls back to an already-expired unlicensed object when nothing
 * is found. The install methods expire that cache entry before delegating, so the next GetLicense
 * rebuilds it. Two static helpers turn the machine name and other inputs into short SHA-1
 * fingerprints.
 */
using Belverel.DataSync;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Belverel.Licensing
{
    internal class MyLicenseProvider
    {
        /// <summary>
        /// All licence lookups and installs delegate to this instance.
        /// </summary>
        private readonly SubscriptionLicenseProvider _subscriptionLicense = new SubscriptionLicenseProvider();

        public static StdEditionLicense GetLicense()
        {
            var dictionaryKey = LicenseDictionaryKey();

            // Passed to the cache as the generator; a null result becomes a NoLicense dated
            // DateTime.MinValue, so the stored value is never null and reports LicenseExpired as
            // true.
            Func<StdEditionLicense> generateLicense = () =>
            {
                var provider = new MyLicenseProvider();

                // false asks the subscription provider not to throw, so failures show up here as a
                // null licence.
                var license = provider.TryGetLicense(false);

                if (license == null)
                {
                    license = new NoLicense(DateTime.MinValue)
                    {
                        Title = "Data Synchronisation Studio - Unlicensed"
                    };
                }

                return license;
            };

            return Cache.GetCacheItem(dictionaryKey, generateLicense, DateTime.Now.AddHours(1));
        }

        public string GetLicenseDocument()
        {
            // Returns null, not an empty string, when no file exists at the preferred subscription
            // path.
            if (File.Exists(_subscriptionLicense.PreferredSubscriptionFileName))
            {
                return File.ReadAllText(_subscriptionLicense.PreferredSubscriptionFileName);
            }

            return null;
        }

        public StdEditionLicense TryGetLicense(bool throwExceptions)
        {
            return _subscriptionLicense.TryGetLicense(throwExceptions);
        }

        public virtual bool TryInstallKey(string key, bool throwExceptions)
        {
            // The entry is expired before the install is tried, so even a failed install makes the
            // next GetLicense rebuild the licence.
            Belverel.DataSync.Cache.ExpireCacheItem(LicenseDictionaryKey());

            return _subscriptionLicense.TryInstallKey(key, throwExceptions);
        }

        public virtual bool TryInstallLicenseFile(string filename, bool throwExceptions)
        {
            Belverel.DataSync.Cache.ExpireCacheItem(LicenseDictionaryKey());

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
        /// Hashes the upper-cased, trimmed key joined to the machine name with a slash, and keeps
        /// only the last 8 of SHA-1's 20 bytes, so the same key gives different results on
        /// different machines.
        /// </summary>
        public static string MachineHash(string key)
        {
            string sHashString = string.Empty;

            string hashableString = $"{key.ToUpperInvariant().Trim()}/{Environment.MachineName.ToUpperInvariant().Trim()}";

            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] byteHash = sha1.ComputeHash(Encoding.UTF8.GetBytes(hashableString));

                // i runs from 12 to 19; a dash goes before i = 14, 16 and 18, giving four groups
                // of four hex digits such as a1b2-c3d4-e5f6-0718.
                for (int i = byteHash.Length - 8; i < byteHash.Length; i++)
                {
                    if (i != byteHash.Length - 8 && i % 2 == 0)
                        sHashString += "-";

                    sHashString += byteHash[i].ToString("x2");
                }
            }

            return sHashString;
        }

        public static string TrialKey()
        {
            // Inputs are the machine name, the UTC creation date of user32.dll in the 32-bit
            // system folder, and the product version, so a new version yields a different trial
            // key.
            var windowsFile = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "user32.dll"));

            string sHashString = string.Empty;

            var hashableString = $"{Environment.MachineName.ToUpperInvariant().Trim()}/{windowsFile.CreationTimeUtc.Date:yyyy-MM-dd}/{ProductInfo.VersionString}";

            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] byteHash = sha1.ComputeHash(Encoding.UTF8.GetBytes(hashableString));

                // All 20 bytes are used, with a dash before each even index after 0, giving ten
                // groups of four hex digits and nine dashes.
                for (int i = 0; i < byteHash.Length; i++)
                {
                    if (i != 0 && i % 2 == 0)
                        sHashString += "-";

                    sHashString += byteHash[i].ToString("x2");
                }
            }

            return $"TRIAL ({sHashString})";
        }

        private static string LicenseDictionaryKey()
        {
            // Including the executing assembly's file name keeps each assembly's cached licence
            // under its own key.
            return $"DS3.License.{Path.GetFileName(Assembly.GetExecutingAssembly().Location)}";
        }

    }
}
