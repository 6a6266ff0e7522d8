// Stand-in for SeriousBit.Licensing.SerialsManager (SeriousBit licensing library, not served by any
// package registry). It checks serial keys against the vendor's public key; this stand-in holds no
// vendor key algorithm, so it accepts no key: every licence check made through it refuses.
using System;

namespace SeriousBit.Licensing
{
    public class SerialsManager
    {
        private readonly string _userName;
        private readonly string _managerKey;

        public SerialsManager(string userName, string managerKey)
        {
            _userName = userName;
            _managerKey = managerKey;
        }

        /// <summary>Public key the serials are checked against.</summary>
        public string PublicKey { get; set; }

        /// <summary>Serials that are refused even when valid.</summary>
        public int[] BlackList { get; set; }

        /// <summary>Always false: the stand-in validates no serial.</summary>
        public bool IsValid(string key)
        {
            return false;
        }

        /// <summary>A serial that is not valid carries no expiration date.</summary>
        public bool HasExpirationDate(string key)
        {
            return false;
        }

        public DateTime GetExpirationDate(string key)
        {
            throw new ArgumentException("The serial is not valid.", "key");
        }

        /// <summary>A serial that is not valid carries no info.</summary>
        public string GetInfo(string key)
        {
            return null;
        }
    }
}
