using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Provdes the license validator
    /// </summary>
    public class LicenseValidator
    {
        /// <summary>
        /// The Belverel License Validator
        /// </summary>
        static BelverelLicenseValidator BelverelLicense = new BelverelLicenseValidator();
        
        /// <summary>
        /// Validate a license with a specified clientID
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>A license.</returns>
        public static License Validate(License license, string connectionString)
        {
            // A null licence or an empty document fails at once without working out a client ID.
            if (license == null)
                return null;

            if (String.IsNullOrEmpty(license.Document))
                return null;

            // The client ID is worked out again from the key and connection string, so a stored
            // ClientID does not affect this check.
            return BelverelLicense.Validate(license, LicenseGetClientID(license.LicenseKey, connectionString));
        }

        private static object _lockObject = new object();

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <param name="connectionStringService">An instance of the connection string service</param>
        /// <param name="dataService">An instance of the data service</param>
        /// <returns>License.</returns>
        public static License GetLicense(IConnectionStringService connectionStringService, IDataService dataService)
        {
            // Serialises reading, refreshing and storing the licence, so two callers never
            // download and save a document at the same time.
            lock (_lockObject)
            {
                //Get License Settings
                var setting = dataService.GetSystemSetting(new[] {
                    SystemSettingKey.LicenseKey,
                    SystemSettingKey.LicenseClientId,
                    SystemSettingKey.LicenseDocument
                });

                var license = new License
                {
                    LicenseKey = setting.GetSetting<string>(SystemSettingKey.LicenseKey),
                    ClientID = setting.GetSetting<string>(SystemSettingKey.LicenseClientId),
                    Document = setting.GetSetting<string>(SystemSettingKey.LicenseDocument)
                };

                // Worked out from the key as stored in settings, before Validate may overwrite
                // LicenseKey from the document.
                var clientID = LicenseGetClientID(license.LicenseKey, connectionStringService.DBConnectionString);

                //License was found to be valid by default check
                license = Validate(license, connectionStringService.DBConnectionString);

                // Validate has already checked IsValid against the same ID; this also guards
                // against the null it returns on failure.
                if (license != null && license.IsValid(clientID))
                {
                    //Check to see if we should be trying to update the document
                    if (DateTime.Today.AddDays(3) > license.DocumentExpires)
                    {
                        // A copy is sent so that a failed download leaves the licence already
                        // checked unchanged.
                        var livelicense = TryDownloadLicense(license.Copy());

                        //If the license we got back in a valid one, update all the dates in the object from the server.
                        if (livelicense != null && livelicense.IsValid(clientID))
                        {
                            //The license was able to be validated successfully update document and all dates
                            dataService.SetSystemSetting(SystemSettingKey.LicenseDocument, livelicense.Document);
                            // Only the document is stored; the key and client ID settings stay as
                            // they were.
                            return livelicense;
                        }
                    }
                    // When a refresh is not due or fails, the existing licence is still returned
                    // as long as it is valid.
                    return license;
                }

                // Null means no valid licence.
                return null;
            }
        }

        /// <summary>
        /// Tries to download a new license from the Belverel API server.
        /// </summary>
        /// <param name="license">The current license</param>
        /// <returns>A new updated license</returns>
        public static License TryDownloadLicense(License license)
        {
            return BelverelLicense.TryDownloadLicense(license);
        }

        /// <summary>
        /// Gets the client ID.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>Client ID as String.</returns>
        public static string LicenseGetClientID(string licenseKey, string connectionString)
        {
            //Uppercase the license key, read the DB and Instance from the connection string
            //Then go through sha1/hash and convert each byte into a two-digit hex number representing the client ID
            licenseKey = licenseKey ?? string.Empty;
            // Stays empty when the key is missing from the connection string, so such strings
            // still hash.
            var dbName = string.Empty;
            var instanceName = string.Empty;

            // Splits on ';' and then on '=', which assumes no key or value contains ';'.
            foreach (var item in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(y => new StringSplit(y, '=')))
            {
                // NOTE: item may be null if one of the connection string fields has no value such as with a connection string like: ("server=tcp:xxxx.database.windows.net,1433;database=;") or ("server=tcp:xxxx.database.windows.net,1433;database")
                if (item == null || item.Value1 == null) continue;
                // Only the exact names "initial catalog" and "data source" are read; aliases such
                // as "database" or "server" leave these values empty.
                if (item.Value1.Equals("initial catalog", StringComparison.OrdinalIgnoreCase))
                {
                    dbName = item.Value2;
                }
                else if (item.Value1.Equals("data source", StringComparison.OrdinalIgnoreCase))
                {
                    instanceName = item.Value2;
                }
            }

            // Parts are upper-cased so that case differences give the same ID, for example
            // "key/HOST/DB".
            var clientString = string.Format("{0}/{1}/{2}", licenseKey.ToUpperInvariant(), instanceName.ToUpperInvariant(), dbName.ToUpperInvariant());

            //Build a license key.
            var sbr = string.Empty;

            // SHA1 gives 20 bytes, and only the last 8 are used.
            using (var sha = SHA1.Create())
            {
                //We use a hash to provide a binary licensekey that represents the connection string detail and license key
                //The client ID is therefore globally unique for the instance.
                var buf = sha.ComputeHash(Encoding.UTF8.GetBytes(clientString));

                // The ID is 8 bytes as hex in four groups of two bytes, for example
                // "0a1b-2c3d-4e5f-6071", 19 characters.
                for (var idx = buf.Length - 8; idx < buf.Length; idx++)
                {
                    // With a 20-byte hash, idx runs from 12 to 19, so dashes go before 14, 16 and
                    // 18.
                    if (idx != buf.Length - 8 && idx % 2 == 0)
                        sbr += "-";
                    sbr += buf[idx].ToString("x2");
                }
            }

            return sbr;
        }
    }
}
