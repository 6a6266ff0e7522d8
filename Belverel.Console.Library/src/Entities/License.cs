/*
 * Holds a license's key, client binding, expiry dates, product details and install details.
 * IsValid decides whether the license may be used by running a series of checks in turn. Copy
 * builds a new License from this one's values.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class License
    {
        public int ID { get; set; }

        public string ClientID { get; set; }

        public string LicenseKey { get; set; }

        public DateTime LicenseExpires { get; set; }

        public DateTime MaintenanceExpires { get; set; }

        public string Document { get; set; }

        public DateTime DocumentExpires { get; set; }

        public string ProductName { get; set; }

        public string Email { get; set; }

        public string LicenseType { get; set; }

        public string LicenseSKU { get; set; }

        public string LicenseInstallType { get; set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// Returns false at the first check that fails, so every check must pass for the result to
        /// be true.
        /// </summary>
        public bool IsValid(string clientId)
        {
            if (string.IsNullOrEmpty(this.LicenseKey))
            {
                return false;
            }

            // A null install type is treated as empty, so it fails the "Server" prefix check.
            if (!(this.LicenseInstallType ?? string.Empty).StartsWith("Server", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Today's date has no time part. A document expiring today at midnight is therefore
            // still valid all of today and fails from tomorrow.
            if (DateTime.Today > this.DocumentExpires)
            {
                return false;
            }

            if (DateTime.Today > this.LicenseExpires)
            {
                return false;
            }

            // Maintenance must cover the product's release day whatever today's date is, so a
            // license can fail here even with maintenance expired long ago relative to now.
            if (ProductInfo.RELEASE_DAY > this.MaintenanceExpires)
            {
                return false;
            }

            // An empty ClientID on the license matches any caller. Otherwise the caller's clientId
            // must match it, ignoring case.
            if (!string.IsNullOrEmpty(this.ClientID) && !this.ClientID.Equals(clientId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // A blank user agent passes. A non-blank one must start with the expected product
            // prefix, ignoring case.
            if (!string.IsNullOrWhiteSpace(this.UserAgent) && !this.UserAgent.StartsWith("Ouvvi/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public License Copy()
        {
            return new License
            {
                ID = ID,
                ClientID = ClientID,
                LicenseKey = LicenseKey,
                LicenseExpires = LicenseExpires,
                MaintenanceExpires = MaintenanceExpires,
                Document = Document,
                DocumentExpires = DocumentExpires,
                ProductName = ProductName,
                Email = Email,
                LicenseType = LicenseType,
                LicenseSKU = LicenseSKU,
                UserAgent = UserAgent
            };
        }
    }
}
