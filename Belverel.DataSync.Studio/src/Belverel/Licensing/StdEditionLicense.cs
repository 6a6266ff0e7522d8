/*
 * Holds license data: key, expiry, maintenance expiry, user count, edition flags and claims.
 * LicenseExpired is true either when the current UTC time is past Expires or when the product's
 * release day falls after MaintenanceExpires. The virtual limit checks return false here.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Licensing
{
    // A License Class
    class StdEditionLicense
    {
        /// <summary>
        /// Maintenance expiry defaults to the start of today, so MaintenanceExpired is true once
        /// UtcNow passes that value. LicenseExpired is also true whenever the release day is later
        /// than today.
        /// </summary>
        public StdEditionLicense(string licenseKey, DateTime expires, int users)
            : this(licenseKey, expires, DateTime.Today, users)
        {
        }

        public StdEditionLicense(string licenseKey, DateTime expires, DateTime maintenanceExpires, int users)
            : this()
        {
            _licenseKey = licenseKey;
            Expires = expires;
            Users = users;
            MaintenanceExpires = maintenanceExpires;
            IsTrial = false;
            // Only the keyed constructors create the claims list; the parameterless constructor
            // leaves Claims null.
            Claims = new List<DataSync.LicenseValidatorRequestClaim>();
        }

        private readonly string _licenseKey;

        public DateTime MaintenanceExpires { get; private set; }
        public DateTime Expires { get; private set; }
        public int Users { get; private set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public string LicenseKey { get { return _licenseKey; } }

        public bool IsSubscription { get; internal set; }
        /// <summary>
        /// For example, a license whose Expires is still in the future counts as expired when
        /// RELEASE_DAY is after MaintenanceExpires.
        /// </summary>
        public bool LicenseExpired { get { return DateTime.UtcNow > Expires || DataSync.ProductInfo.RELEASE_DAY > MaintenanceExpires; } }
        public virtual bool MaintenanceExpired { get { return DateTime.UtcNow > MaintenanceExpires; } }

        public StdEditionLicense()
        {
            Users = 1;
            Title = "Data Synchronisation Studio";
        }

        public bool IsUnlicensed { get; internal set; }
        public bool IsTrial { get; internal set; }
        public bool IsBasic { get; internal set; }
        public bool IsDeveloper { get; internal set; }
        public bool IsAws { get; internal set; }
        public bool IsDesktop { get; internal set; }
        public bool IsServer { get; internal set; }
        public bool IsServerPlus { get; internal set; }

        public IList<DataSync.LicenseValidatorRequestClaim> Claims { get; set; }

        // The licence limits NoLicense (011) overrides; a licence as such sets none (as 011's StdEditionLicense).
        public virtual bool DoesExceedLicenseLimits(DataSync.SynchronisationOption syncMode, DataSync.Engine.DataCompare dataCompare)
        {
            return false;
        }

        public virtual bool DoesExceedLicenseInstallPeriod()
        {
            return false;
        }
    }
}
