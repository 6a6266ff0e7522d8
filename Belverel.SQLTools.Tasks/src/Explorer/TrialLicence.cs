using System;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// A time-limited trial licence granted from a verified licence file bound to this machine.
    /// </summary>
    class TrialLicence : StdEditionLicence
    {
        public TrialLicence(string name, string email, string key, string fingerPrint, DateTime expires, string licenseType)
            : base(name, email, key, fingerPrint, expires, licenseType)
        {
        }
    }
}
