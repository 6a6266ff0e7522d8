using System;

namespace Belverel.Licensing
{
    class TrialLicense : StdEditionLicense
    {
        /// <summary>
        /// Uses the fixed key "TRIAL" and passes the expiry date for both date arguments of the
        /// base license.
        /// </summary>
        public TrialLicense(DateTime expires) : base("TRIAL", expires, expires, 1)
        {
            this.IsTrial = true;
            this.IsBasic = true;
        }

        /// <summary>
        /// Same as the constructor above, but with a caller-supplied key.
        /// </summary>
        public TrialLicense(string licenseKey, DateTime expires) : base(licenseKey, expires, expires, 1)
        {
            this.IsTrial = true;
            this.IsBasic = true;
        }
    }
}
