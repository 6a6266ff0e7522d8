/*
 * Describes a product licence: edition flags, user count, claims, and two dates from which both
 * expiry checks are worked out on each read. The parameterless constructor sets defaults, and the
 * four-argument one adds key, dates, users and an empty claims list on top. NoLicense and
 * TrialLicense give both dates one value and a single user, then raise their own flags.
 */
using Belverel.DataSync;
using System;
using System.Collections.Generic;

namespace Belverel.Licensing
{
    internal class StdEditionLicense
    {
        private readonly string _licenseKey;

        public bool IsUnlicensed { get; internal set; }

        public bool IsTrial { get; internal set; }

        public bool IsBasic { get; internal set; }

        public bool IsDeveloper { get; internal set; }

        public bool IsAws { get; internal set; }

        public bool IsDesktop { get; internal set; }

        public bool IsServer { get; internal set; }

        public bool IsServerPlus { get; internal set; }

        public IList<LicenseValidatorRequestClaim> Claims { get; set; }

        public DateTime MaintenanceExpires { get; private set; }

        public DateTime Expires { get; private set; }

        public int Users { get; private set; }

        public string Title { get; set; }

        public string Details { get; set; }

        public string LicenseKey => _licenseKey;

        public bool IsSubscription { get; internal set; }

        /// <summary>
        /// True when the current UTC time passes Expires, or when this build's release day falls
        /// after the maintenance end, so a licence can fail for later releases before Expires is
        /// reached.
        /// </summary>
        public bool LicenseExpired => DateTime.UtcNow > Expires || ProductInfo.RELEASE_DAY > MaintenanceExpires;

        public bool MaintenanceExpired => DateTime.UtcNow > MaintenanceExpires;

        /// <summary>
        /// Leaves Claims null and both dates at DateTime.MinValue; only the four-argument
        /// constructor creates the claims list.
        /// </summary>
        public StdEditionLicense()
        {
            Users = 1;
            Title = "Data Synchronisation Studio";
        }

        /// <summary>
        /// Sets the maintenance end to DateTime.Today, so LicenseExpired is also true for any build
        /// whose release day is after that date.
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
            Claims = new List<LicenseValidatorRequestClaim>();
        }
    }

    internal class NoLicense : StdEditionLicense
    {
        /// <summary>
        /// The key is the literal UNLICENSED and both dates equal expires; with DateTime.MinValue,
        /// as GetLicense passes, both expiry checks are true.
        /// </summary>
        public NoLicense(DateTime expires)
            : base("UNLICENSED", expires, expires, 1)
        {
            IsUnlicensed = true;
        }
    }

    internal class TrialLicense : StdEditionLicense
    {
        public TrialLicense(DateTime expires)
            : base("TRIAL", expires, expires, 1)
        {
            // Trial licences also carry the basic-edition flag.
            IsTrial = true;
            IsBasic = true;
        }

        /// <summary>
        /// Keeps the caller's key instead of the literal TRIAL; the dates, user count and flags
        /// match the other constructor.
        /// </summary>
        public TrialLicense(string licenseKey, DateTime expires)
            : base(licenseKey, expires, expires, 1)
        {
            IsTrial = true;
            IsBasic = true;
        }
    }
}
