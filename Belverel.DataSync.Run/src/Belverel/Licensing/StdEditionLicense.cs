using System;
using System.ComponentModel;

namespace Belverel.Licensing
{
    /// <summary>
    /// Standard edition licence that MyLicenseProvider returns for a valid key: key, expiry date,
    /// maintenance (release) date and number of users. Program and FAbout read it.
    /// </summary>
    class StdEditionLicense : License
    {
        private readonly string _licenseKey;

        public StdEditionLicense(string licenseKey, DateTime expires, DateTime maintenanceExpires, int users)
        {
            _licenseKey = licenseKey;
            Expires = expires;
            MaintenanceExpires = maintenanceExpires;
            Users = users;
        }

        public override string LicenseKey
        {
            get { return _licenseKey; }
        }

        public DateTime Expires { get; private set; }

        public DateTime MaintenanceExpires { get; private set; }

        public int Users { get; private set; }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// Trial licence returned while the time bomb's trial period is active.
    /// </summary>
    class TrialLicense : StdEditionLicense
    {
        public TrialLicense(DateTime expires) : base("TRIAL", expires, expires, 1)
        {
        }
    }
}
