/*
 * Manages the license for a single installation, keeping the license key, client ID and license
 * document in settings. InstallLicense, which RefreshLicense calls directly, derives a client ID
 * and asks LicenseValidator to download a license. It saves the license only if it validates for
 * that ID, and RemoveLicense clears the same three settings. GetLicense rebuilds a License from
 * settings and validates it against a client ID computed afresh from the key, server and database.
 * IsLicenseActivated goes through Cache under that client ID.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    public sealed class LicenseService : ILicenseService
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly ISettings _settingsService;

        public LicenseService(IConnectionStringService connectionStringService, ISettings settingsService)
        {
            _connectionStringService = connectionStringService ?? throw new ArgumentNullException(nameof(connectionStringService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        /// <summary>
        /// Returns false at once when no key is stored. Otherwise GetLicense runs through Cache
        /// under "License/" plus the client ID, and any non-null result counts as activated.
        /// </summary>
        public bool IsLicenseActivated()
        {
            var licenseKey = _settingsService.GetSetting<string>(SettingKey.LicenseKey);
            if (string.IsNullOrEmpty(licenseKey))
            {
                return false;
            }

            return Cache.GetCacheItem($"License/{GetClientID(licenseKey)}", GetLicense) != null;
        }

        public License GetLicense()
        {
            var license = new License
            {
                LicenseKey = _settingsService.GetSetting<string>(SettingKey.LicenseKey),
                ClientID = _settingsService.GetSetting<string>(SettingKey.LicenseClientId),
                Document = _settingsService.GetSetting<string>(SettingKey.LicenseDocument)
            };

            // The client ID is recomputed rather than taken from the stored LicenseClientId.
            // Validation therefore uses the current connection string and schema.
            return LicenseValidator.Validate(license, GetClientID(license.LicenseKey));
        }

        public bool LicenseRefreshRequired()
        {
            var license = GetLicense();

            if (license != null)
            {
                if (license.DocumentExpires.HasValue)
                {
                    // DateTime.Today.AddHours(12) is noon today, so a refresh is due once the
                    // document expires before noon today. For example, an expiry at 09:00 today
                    // returns true, and one at midnight tonight returns false. It also returns
                    // false when there is no license or no expiry date.
                    if (DateTime.Today.AddHours(12) > license.DocumentExpires.Value)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool RefreshLicense(string licenseKey)
        {
            return InstallLicense(licenseKey);
        }

        /// <summary>
        /// A null or empty key returns false without any download. The key is trimmed before
        /// hashing, so surrounding spaces do not change the client ID.
        /// </summary>
        public bool InstallLicense(string licenseKey)
        {
            if (!string.IsNullOrEmpty(licenseKey))
            {
                licenseKey = licenseKey.Trim();
                var clientId = LicenseGetClientID(licenseKey, _connectionStringService.DBConnectionString, _connectionStringService.MultiTenantEnabled, _connectionStringService.Schema);

                var license = LicenseValidator.TryDownloadLicense(new License
                {
                    LicenseKey = licenseKey,
                    ClientID = clientId
                });

                if (license != null && license.IsValid(clientId))
                {
                    // Settings are written only after the downloaded license validates for this
                    // client ID, then saved together by Update.
                    _settingsService.SetSetting(SettingKey.LicenseKey, license.LicenseKey);
                    _settingsService.SetSetting(SettingKey.LicenseClientId, license.ClientID);
                    _settingsService.SetSetting(SettingKey.LicenseDocument, license.Document);
                    _settingsService.Update(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public bool RemoveLicense()
        {
            _settingsService.SetSetting(SettingKey.LicenseKey, (string)null);
            _settingsService.SetSetting(SettingKey.LicenseClientId, (string)null);
            _settingsService.SetSetting(SettingKey.LicenseDocument, (string)null);
            _settingsService.Update(true);
            return true;
        }

        public string GetClientID(string licenseKey)
        {
            return LicenseGetClientID(licenseKey, _connectionStringService.DBConnectionString,
                _connectionStringService.MultiTenantEnabled, _connectionStringService.Schema);
        }

        /// <summary>
        /// Builds a client ID from the license key, the server and the database. The database comes
        /// from "Initial Catalog" or "Database", whichever appears last, and the server from "Data
        /// Source". These keys are matched case-insensitively. A null dbConnectionString makes
        /// Split throw, while a null license key is treated as empty.
        /// </summary>
        private static string LicenseGetClientID(string licenseKey, string dbConnectionString, bool isMultiTenantEnabled, string schema)
        {
            licenseKey = licenseKey ?? string.Empty;
            var database = string.Empty;
            var server = string.Empty;

            foreach (var element in dbConnectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(y => new StringSplit(y, '=')))
            {
                if (element != null && element.Value1 != null)
                {
                    if (element.Value1.Equals("initial catalog", StringComparison.OrdinalIgnoreCase))
                    {
                        database = element.Value2;
                    } else
                    if (element.Value1.Equals("database", StringComparison.OrdinalIgnoreCase))
                    {
                        database = element.Value2;
                    } else
                    if (element.Value1.Equals("data source", StringComparison.OrdinalIgnoreCase))
                    {
                        server = element.Value2;
                    }
                }
            }

            // In multi-tenant mode the schema is prefixed, so for example schema "t1" and database
            // "Main" become "t1-Main". Tenants that share one database therefore get different
            // client IDs.
            if (isMultiTenantEnabled)
            {
                database = schema + "-" + database;
            }

            // Upper-cases everything, so key "abc", server "srv" and database "t1-Main" give
            // "ABC/SRV/T1-MAIN". Matching is therefore case-insensitive for the key, the server
            // and the database.
            var id = licenseKey.ToUpperInvariant() + "/" + server.ToUpperInvariant() + "/" + database.ToUpperInvariant();


            var result = string.Empty;

            using (var hash = SHA1.Create())
            {
                var idbytes = hash.ComputeHash(Encoding.UTF8.GetBytes(id));

                // SHA-1 gives 20 bytes, and the loop hex-formats the last 8, indexes 12 to 19. A
                // dash goes before indexes 14, 16 and 18, producing four groups of four hex
                // digits, such as "1a2b-3c4d-5e6f-7081".
                for (int i = idbytes.Length - 8; i < idbytes.Length; i++)
                {
                    if (i != idbytes.Length - 8 && i % 2 == 0)
                    {
                        result += "-";
                    }
                    result += idbytes[i].ToString("x2");
                }
            }

            return result;
        }
    }
}
