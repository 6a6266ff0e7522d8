using System;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// A licence granted from a verified licence file: who holds it, its key, the machine it is
    /// bound to, when it ends and its type (dist, oem, user, site, full, suite).
    /// </summary>
    class StdEditionLicence : MySignedLicense
    {
        private readonly string _name;
        private readonly string _email;
        private readonly string _key;
        private readonly string _fingerPrint;
        private readonly DateTime _expires;
        private readonly string _licenseType;

        public StdEditionLicence(string name, string email, string key, string fingerPrint, DateTime expires, string licenseType)
        {
            _name = name;
            _email = email;
            _key = key;
            _fingerPrint = fingerPrint;
            _expires = expires;
            _licenseType = licenseType;
        }

        public string Name { get { return _name; } }
        public string Email { get { return _email; } }
        public string FingerPrint { get { return _fingerPrint; } }
        public DateTime Expires { get { return _expires; } }
        public string LicenseType { get { return _licenseType; } }

        public override string LicenseKey
        {
            get { return _key; }
        }
    }
}
