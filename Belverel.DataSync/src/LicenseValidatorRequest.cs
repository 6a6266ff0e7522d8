/*
 * Carries a validation mode and a list of keyed claims. The constructor starts the list empty,
 * GetClaims filters it by key, and Dispose drops the list, so Claims reads null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync
{
    public class LicenseValidatorRequest : IDisposable
    {
        private LicenseValidatorRequestMode _mode;
        private IList<LicenseValidatorRequestClaim> _claims;

        public LicenseValidatorRequest()
        {
            SetClaims(new List<LicenseValidatorRequestClaim>());
        }

        public LicenseValidatorRequestMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public IList<LicenseValidatorRequestClaim> Claims
        {
            get { return _claims; }
        }

        private void SetClaims(IList<LicenseValidatorRequestClaim> data)
        {
            _claims = data;
        }

        public IList<LicenseValidatorRequestClaim> GetClaims(string key)
        {
            // Key matching uses string equality, which is ordinal and case-sensitive. ToList
            // returns a fresh list, so adding to the result leaves Claims unchanged.
            return Claims.Where(x => x.Key == key).ToList();
        }


        private bool _disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (!_disposed)
            {
                SetClaims(null);
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
