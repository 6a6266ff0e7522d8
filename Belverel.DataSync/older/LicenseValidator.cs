namespace Belverel.DataSync
{
    /// <summary>
    /// Provides a Result from the license validation.
    /// </summary>
    public class LicenseValidatorResponse
    {
        /// <summary>
        /// Is the Key we are validating valid?
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Description of why the Key was considered Invalid.
        /// </summary>
        public string ReasonText { get; set; }

        /// <summary>
        /// Indentifier for the Provider that did the validation, Used for verbose logging.
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Create a Simple Result with the Valid is thue
        /// </summary>
        public LicenseValidatorResponse(bool valid)
        {
            // ProviderName and ReasonText stay null with this constructor.
            IsValid = valid;
        }

        /// <summary>
        /// Create a Valid result with the ReasonText and ProviderName.
        /// </summary>
        public LicenseValidatorResponse(bool valid, string providerName, string reasonText)
        {
            // The valid flag is stored as passed, so this constructor also builds invalid results
            // that carry a reason.
            IsValid = valid;
            ProviderName = providerName;
            ReasonText = reasonText;
        }
    }

    /// <summary>
    /// Provides the Metadata for the Key that is requesting validation
    /// </summary>
    public class LicenseValidatorRequestClaim
    {

        /// <summary>
        /// The License key we are to validate.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The License as have been loaded from the Existing XML or by receiving the key from a validation service
        /// </summary>
        public string ClaimXml { get; private set; }

        /// <summary>
        /// Create an instance of a LicenseValidatorRequestClaim.
        /// </summary>
        public LicenseValidatorRequestClaim(string key, string claimXml)
        {
            // Key stays settable after construction, but ClaimXml is fixed here.
            Key = key;
            ClaimXml = claimXml;
        }
        
    }
}
