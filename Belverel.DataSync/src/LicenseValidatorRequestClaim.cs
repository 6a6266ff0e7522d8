/*
 * Pairs a lookup key with a claim's XML text. The key can be changed later, while the XML is set
 * once by the constructor and then only read.
 */
namespace Belverel.DataSync
{
    public class LicenseValidatorRequestClaim
    {
        private string _key;
        private string _claimXml;

        public LicenseValidatorRequestClaim(string key, string claimXml)
        {
            Key = key;
            SetClaimXml(claimXml);
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string ClaimXml
        {
            get { return _claimXml; }  
        }

        private void SetClaimXml(string data)
        {
            _claimXml = data;
        }
    }
}
