/*
 * Implements the same license contract as LicenseService, but keeps license state on the current
 * tenant's row. It fetches the row with IDataService.TenantGet using the TID from the connection
 * string service and saves it with TenantUpdate. Install and refresh both download a license and
 * validate it against a client ID from the same hash. They then record status 1, the activation
 * time and the license's document and maintenance expiry dates, and install also stores the key
 * and client ID. Activation is judged from the stored activation expiry date alone. Whether a
 * refresh is needed comes straight from the connection string service.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    public sealed class MultiTenantLicenseService : ILicenseService
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IDataService _dataService;

        public MultiTenantLicenseService(IConnectionStringService connectionStringService, IDataService dataService)
        {
            _connectionStringService = connectionStringService ?? throw new ArgumentNullException(nameof(connectionStringService));
            _dataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
        }

        public bool IsLicenseActivated()
        {
            var tenant = _dataService.TenantGet(_connectionStringService.TID);

            if (tenant != null)
            {
                // The comparison is against midnight today, so an expiry at any time later today
                // still counts as activated. A null expiry compares as false, as does a missing
                // tenant.
                return tenant.LicenseActivationExpiryDateTime > DateTime.Today;
            }

            return false;
        }

        public License GetLicense()
        {
            var tenant = _dataService.TenantGet(_connectionStringService.TID);

            // The stored client ID is preferred and recomputed from the stored key only when
            // absent. LicenseType is fixed as "Subscription". Both LicenseExpires and
            // MaintenanceExpires come from LicenseExpiryDateTime, which install and refresh fill
            // from the license's MaintenanceExpires.
            return new License
            {
                LicenseKey = tenant.LicenseKey,
                ClientID = tenant.LicenseClientID ?? GetClientID(tenant.LicenseKey),
                LicenseType = "Subscription",
                LicenseExpires = tenant.LicenseExpiryDateTime,
                MaintenanceExpires = tenant.LicenseExpiryDateTime,
                DocumentExpires = tenant.LicenseActivationExpiryDateTime
            };
        }

        public bool LicenseRefreshRequired()
        {
            return _connectionStringService.IsLicenseRefreshRequired;
        }

        /// <summary>
        /// Unlike InstallLicense, this method neither checks nor trims the key, and it leaves the
        /// tenant's stored key and client ID as they are. It returns false when the license fails
        /// validation or the tenant row is missing.
        /// </summary>
        public bool RefreshLicense(string licenseKey)
        {
            var clientId = LicenseGetClientID(licenseKey, _connectionStringService.DBConnectionString, _connectionStringService.MultiTenantEnabled, _connectionStringService.Schema);

            var license = LicenseValidator.TryDownloadLicense(new License
            {
                LicenseKey = licenseKey,
                ClientID = clientId
            });

            if (license != null && license.IsValid(clientId))
            {
                var tenant = _dataService.TenantGet(_connectionStringService.TID);
                if (tenant != null)
                {
                    // Status 1 marks the tenant as licensed, while RemoveLicense and the column
                    // default use 0. The activation time is taken from DateTimeHelper.UtcNow.
                    tenant.LicenseStatus = 1;
                    tenant.LicenseActivationDateTime = DateTimeHelper.UtcNow;
                    tenant.LicenseActivationExpiryDateTime = license.DocumentExpires;
                    tenant.LicenseExpiryDateTime = license.MaintenanceExpires;
                    _dataService.TenantUpdate(tenant);
                    return true;
                }
            }

            return false;
        }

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
                    // The tenant row is read only after the license has validated, so nothing is
                    // changed when validation fails.
                    var tenant = _dataService.TenantGet(_connectionStringService.TID);
                    tenant.LicenseKey = licenseKey;
                    tenant.LicenseClientID = clientId;
                    tenant.LicenseStatus = 1;
                    tenant.LicenseActivationDateTime = DateTimeHelper.UtcNow;
                    tenant.LicenseActivationExpiryDateTime = license.DocumentExpires;
                    tenant.LicenseExpiryDateTime = license.MaintenanceExpires;
                    _dataService.TenantUpdate(tenant);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears every license field and sets the status to 0. It returns false only when there is
        /// no tenant row.
        /// </summary>
        public bool RemoveLicense()
        {
            var tenant = _dataService.TenantGet(_connectionStringService.TID);
            if (tenant != null)
            {
                tenant.LicenseKey = null;
                tenant.LicenseClientID = null;
                tenant.LicenseStatus = 0;
                tenant.LicenseActivationDateTime = null;
                tenant.LicenseActivationExpiryDateTime = null;
                tenant.LicenseExpiryDateTime = null;
                _dataService.TenantUpdate(tenant);
                return true;
            }
            return false;
        }

        public string GetClientID(string licenseKey)
        {
            return LicenseGetClientID(licenseKey, _connectionStringService.DBConnectionString,
                _connectionStringService.MultiTenantEnabled, _connectionStringService.Schema);
        }

        /// <summary>
        /// Computes the same hash as LicenseService.LicenseGetClientID. The input is the
        /// upper-cased "KEY/SERVER/DATABASE", with the schema prefixed to the database in
        /// multi-tenant mode. The output is the last 8 SHA-1 bytes as four dash-separated groups of
        /// four hex digits. A change here alters only this service's client IDs.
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

            // With schema "t1" and database "Main", the database part becomes "t1-Main", which
            // gives each tenant on one database its own client ID.
            if (isMultiTenantEnabled)
            {
                database = schema + "-" + database;
            }

            var id = licenseKey.ToUpperInvariant() + "/" + server.ToUpperInvariant() + "/" + database.ToUpperInvariant();


            var result = string.Empty;

            using (var hash = SHA1.Create())
            {
                var idbytes = hash.ComputeHash(Encoding.UTF8.GetBytes(id));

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
