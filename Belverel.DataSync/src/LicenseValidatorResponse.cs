/*
 * Holds a validation outcome: whether it passed, plus an optional provider name and reason text.
 * Every property has a public setter, so the result can be changed after construction.
 */
namespace Belverel.DataSync
{
    public class LicenseValidatorResponse
    {
        private bool _valid;
        private string _reasonText;
        private string _providerName;

        /// <summary>
        /// Leaves ProviderName and ReasonText null, so readers should allow for missing text.
        /// </summary>
        public LicenseValidatorResponse(bool valid)
        {
            IsValid = valid;
        }

        public LicenseValidatorResponse(bool valid, string providerName, string reasonText)
        {
            IsValid = valid;
            ProviderName = providerName;
            ReasonText = reasonText;
        }

        /// <summary>
        /// IsValid is the only value that both constructors set.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _valid;
            }
            set
            {
                _valid = value;
            }
        }

        public string ReasonText
        {
            get
            {
                return _reasonText;
            }
            set
            {
                _reasonText = value;
            }
        }

        public string ProviderName
        {
            get
            {
                return _providerName;
            }
            set
            {
                _providerName = value;
            }
        }
    }
}
