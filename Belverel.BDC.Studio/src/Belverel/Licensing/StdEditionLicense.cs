using System;
using System.ComponentModel;

namespace Belverel.Licensing
{
    /// <summary>
    /// Holds a licence key and an expiry date; this class itself does no checking against the
    /// expiry.
    /// </summary>
    class StdEditionLicense : License
    {
        private string _licenseKey;
        private DateTime _expires;

        /// <summary>
        /// Key that uniquely identifies this component.
        /// </summary>
        public override string LicenseKey
        {
            // This is null when the empty constructor was used, because only the two-argument
            // constructor sets the key.
            get { return _licenseKey; }
        }

        /// <summary>
        /// Licence Expiry Date.
        /// </summary>
        public DateTime Expires
        {
            get
            {
                // Defaults to DateTime.MinValue when the licence was created empty.
                return _expires;
            }
            set
            {
                _expires = value;
                
            }
        }

        /// <summary>
        /// Create An Empty License.
        /// </summary>
        public StdEditionLicense()
        {
        }
        /// <summary>
        /// License, passing in the Unique Key String.
        /// </summary>
        /// <param name="licenseKey">Unique Licence Key</param>
        public StdEditionLicense(string licenseKey, DateTime expires)
        {
            _licenseKey = licenseKey;
            _expires = expires;
        }
        /// <summary>
        /// Allow for Disposed of the Class. But Does Nothing.
        /// </summary>
        public override void Dispose()
        {
            
        }    
    }
}
