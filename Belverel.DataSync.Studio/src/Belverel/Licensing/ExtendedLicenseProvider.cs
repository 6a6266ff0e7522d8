using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.ComponentModel;

namespace Belverel.Licensing
{
    /// <summary>
    /// Splits a "username,hash" line; fields past the second are ignored, and a blank input leaves
    /// both properties null.
    /// </summary>
    internal class UserLicenseSplit
    {
        public string Username { get; private set; }
        public string Hash { get; private set; }

        public UserLicenseSplit(string value)
            : this(value, ',')
        {
        }

        public UserLicenseSplit(string value, char splitChar)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                var parts = value.Split(splitChar);

                for (int i = 0; i < parts.Length; i++)
                {
                    // Trim also strips the trailing CRLF that TryInstallKey writes after the hash.
                    if (i == 0) this.Username = parts[i].Trim();
                    else if (i == 1) this.Hash = parts[i].Trim();
                }
            }
        }
    }

    /// <summary>
    /// Adds Support for checking the License with a Username
    /// </summary>
    class ExtendedLicenseProvider : MyLicenseProvider
    {
        /// <summary>
        /// keyValid is true when the license is not single-user, or when the stored hash matches
        /// and the stored name is the current user; hashValid reflects the hash alone.
        /// </summary>
        public void GetReason(out bool keyValid, out bool hashValid, out string username)
        {
            keyValid = false;
            hashValid = false;
            username = null;

            var stdEditionLicense = TryGetLicense() as StdEditionLicense;
            if (stdEditionLicense != null)
            {
                if (stdEditionLicense.Users == 1)
                {
                    //Check for a user name. Build the Domain/User format.
                    var currentUsername = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);

                    string tmp = String.Empty;
                    if (File.Exists(Studio.Global.Instance.PreferredLicenseUserFileName)) tmp = File.ReadAllText(Studio.Global.Instance.PreferredLicenseUserFileName);

                    if (!String.IsNullOrWhiteSpace(tmp))
                    {
                        var split = new UserLicenseSplit(tmp);

                        // The hash is recomputed from the license key and the stored name, e.g.
                        // key K and user CORP\ann give SHA-1 of "K-CORP\ann" in Base64.
                        if (split.Hash.Equals(GetHashValue(String.Format("{0}-{1}", stdEditionLicense.LicenseKey, split.Username))))
                        {
                            hashValid = true;
                        }

                        // Names compare case-insensitively, so CORP\Ann matches corp\ann.
                        if (currentUsername.Equals(split.Username, System.StringComparison.OrdinalIgnoreCase))
                        {
                            keyValid = hashValid;
                        }

                        username = split.Username;
                    }
                }
                else
                {
                    //This license isn't tied to an username
                    keyValid = true;
                }
            }
        }

        /// <summary>
        /// Runs the user binding check on every license the base provider returns, so a mismatch
        /// surfaces here as an exception.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            var license = base.GetLicense(context, type, instance, allowExceptions);

            //Check the license has a user associated.
            if (license != null) CheckLicense(license as StdEditionLicense);

            return license;
        }

        public override bool TryInstallKey(string key)
        {
            // The user file is written only after the base provider accepts the key, binding it to
            // whoever installed it.
            var licenseInstalled = base.TryInstallKey(key);

            if (licenseInstalled)
            {
                //Check for a user name. Build the Domain/User format.
                var username = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);

                if (File.Exists(Studio.Global.Instance.PreferredLicenseUserFileName)) File.Delete(Studio.Global.Instance.PreferredLicenseUserFileName);
                // Writes one line such as "CORP\ann,<hash>" followed by CRLF; any earlier file is
                // removed first.
                File.WriteAllText(Studio.Global.Instance.PreferredLicenseUserFileName, String.Format("{0},{1}\r\n", username, GetHashValue(String.Format("{0}-{1}", key, username))));
            }

            return licenseInstalled;
        }

        [System.Diagnostics.DebuggerStepThrough]
        void CheckLicense(StdEditionLicense license)
        {
            if (license == null) return;

            //Only process the license if it's tied to a single user license.
            if (license.GetType() == typeof(StdEditionLicense))
            {
                // Multi-user licenses and subclasses of StdEditionLicense skip the binding check.
                if (license.Users != 1) return;

                //Check for a user name. Build the Domain/User format.
                var username = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);

                string tmp = String.Empty;
                if (File.Exists(Studio.Global.Instance.PreferredLicenseUserFileName)) tmp = File.ReadAllText(Studio.Global.Instance.PreferredLicenseUserFileName);

                // A missing or empty user file is treated the same as a bad hash.
                if (String.IsNullOrWhiteSpace(tmp)) throw new Exception("Invalid License");

                var split = new UserLicenseSplit(tmp);

                // Here the hash is recomputed from the current user's name, not the stored one, so
                // a file copied from another account fails this check.
                if (!split.Hash.Equals(GetHashValue(String.Format("{0}-{1}", license.LicenseKey, username))))
                {
                    throw new Exception("Invalid License");
                }

                // Reached only when the hash matches; the stored name goes into the exception for
                // display.
                if (!username.Equals(split.Username, System.StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidUserException(split.Username);
                }
            }
        }

        private static string GetHashValue(string value)
        {
            // SHA-1 over the UTF-8 bytes gives 20 bytes, which encode to a 28-character Base64
            // string.
            using (SHA1 sha1 = SHA1.Create())
            {
                return GetBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        private static string GetBase64String(byte[] data)
        {
            return Convert.ToBase64String(data);
        }
    }
}
