/*
 * Builds a standard-edition license from the fixed string "TRIAL" and a caller-supplied expiry
 * date.
 */
using System;
using Belverel.BDC.Studio.Properties;

namespace Belverel.Licensing
{
    internal class TrialLicense : StdEditionLicense
    {
        public TrialLicense(DateTime expires) : base("TRIAL", expires) { }
    }
}
