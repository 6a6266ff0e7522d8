/*
 * Wraps a SubscriptionLicenseProvider, and the instance methods pass their calls straight to it.
 * The static GetLicense caches the current license for one hour under a key built from the
 * executing assembly's file name. Installing a key or a license file clears that cache entry
 * first, so the next GetLicense call builds the license again. MachineHash and TrialKey build
 * hyphenated hex strings from a SHA-1 hash of machine-specific text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Belverel.Licensing
{
    // A License Provider Class
    // Return's a Simple License Class with Trail or Full Licensing Information

    class MyLicenseProvider
    {
        public StdEditionLicense TryGetLicense(bool throwExceptions)
        {
            return _subscriptionLicense.TryGetLicense(throwExceptions);
        }

        public virtual bool TryInstallKey(string key, bool throwExceptions)
        {
            // Clearing the cache before the install means GetLicense stops returning the old
            // license, which could otherwise stay cached for up to an hour, even if the install
            // fails.
            DataSync.Cache.ExpireCacheItem(LicenseDictionaryKey());
            
            return _subscriptionLicense.TryInstallKey(key, throwExceptions);
        }

        public virtual bool TryInstallLicenseFile(string filename, bool throwExceptions)
        {
            DataSync.Cache.ExpireCacheItem(LicenseDictionaryKey());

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

        public string GetLicenseDocument()
        {
            // Returns null when no file exists at the preferred subscription path.
            if (File.Exists(_subscriptionLicense.PreferredSubscriptionFileName))
            {
                return File.ReadAllText(_subscriptionLicense.PreferredSubscriptionFileName);
            }

            return null;
        }

        /// <summary>
        /// Hashes "KEY/MACHINENAME", with both parts upper-cased and trimmed, and keeps only the
        /// last 8 of SHA-1's 20 bytes. The loop runs x = 12 to 19 and adds a dash before 14, 16 and
        /// 18, giving four 4-character groups such as "a1b2-c3d4-e5f6-0789".
        /// </summary>
        public static string MachineHash(string key)
        {
            var sb = String.Empty;
            var magic = string.Format("{0}/{1}", key.ToUpperInvariant().Trim(), Environment.MachineName.ToUpperInvariant().Trim());

            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                var messageBytes = Encoding.UTF8.GetBytes(magic);
                var hashValue = sha1.ComputeHash(messageBytes);

                for (int x = (hashValue.Length - 8); x < hashValue.Length; x++)
                {
                    if ((x != (hashValue.Length - 8)) && ((x % 2) == 0))
                        sb += "-";

                    sb += hashValue[x].ToString("x2");
                }
            }

            return sb;
        }

        public static string TrialKey()
        {
            String trialMagicString = "user32.dll";
            // The creation date of this system file, taken in UTC with the time dropped, goes into
            // the hashed text, together with the machine name and product version.
            FileInfo fi = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), trialMagicString));

            var sb = String.Empty;
            var magic = string.Format("{0}/{1}/{2}", Environment.MachineName.ToUpperInvariant().Trim(), fi.CreationTimeUtc.Date.ToString("yyyy-MM-dd"), DataSync.ProductInfo.VersionString);

            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                var messageBytes = Encoding.UTF8.GetBytes(magic);
                var hashValue = sha1.ComputeHash(messageBytes);

                // All 20 bytes are encoded. A dash goes before each even index after 0, so the
                // result is ten 4-character groups joined by nine dashes, wrapped as "TRIAL
                // (...)".
                for (int x = 0; x < hashValue.Length; x++)
                {
                    if ((x != 0) && ((x % 2) == 0))
                        sb += "-";

                    sb += hashValue[x].ToString("x2");
                }
            }

            return String.Format("TRIAL ({0})", sb);
        }
        
        public static StdEditionLicense GetLicense()
        {
            var key = LicenseDictionaryKey();

            // The factory runs only when the cache has no live entry for this key, and the entry
            // expires one local hour after it is created.
            return DataSync.Cache.GetCacheItem<StdEditionLicense>(key, () =>
            {
                var lp = new MyLicenseProvider();
                var result = lp.TryGetLicense(false);

                // When no license is found, a NoLicense with a title is returned, so the factory
                // never returns null.
                if (result == null)
                {
                    result = new NoLicense(DateTime.MinValue);
                    result.Title = "Data Synchronisation Studio - Unlicensed";
                }

                return result;
            },
            DateTime.Now.AddHours(1));
        }

        private static string LicenseDictionaryKey()
        {
            // Only the file name of the executing assembly is used, so assemblies with different
            // file names get separate cache entries.
            return string.Format("DS3.License.{0}", Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        }

        private readonly SubscriptionLicenseProvider _subscriptionLicense = new SubscriptionLicenseProvider();
    }
}
