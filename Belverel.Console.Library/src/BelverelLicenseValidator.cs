using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Checks licence documents signed with the fixed RSA key below and refreshes them online.
    /// </summary>
    internal class BelverelLicenseValidator : BelverelLicenseDefault
    {
        /// <summary>
        /// This is the public key that can be used to validate a license.
        /// </summary>
        private const string PUBLIC_SIGN_XML_KEY =
            "<RSAKeyValue><Modulus>s1wBRWFvNztJ9RbMFvgocxXwUtdCFPDDSardMqkTfiWfiSBYBWrAbEnJqJY/5V4otHlByyxK9Tp5lVMW+M/fMctawwfT+OYrmL3rms2X38OPwq31JcT5xVUfzFyTEjnta4HE2jKyOIQaWAJ25A0Imce5367ZPKrZ5gl7xaH88Sc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Validates a license, you should not need to call this unless you are trying to validate a license to provide an update.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="clientId">The client Id used to validate the license.</param>
        /// <returns>A license if it validated successfully or null.</returns>
        public License Validate(License license, string clientId)
        {
            if (license == null)
                return null;

            if (String.IsNullOrEmpty(license.Document))
                return null;

            // Only the public key is loaded, so signatures can be checked but never made here.
            using (var rsaPublicKey = RSA.Create())
            {
                rsaPublicKey.FromXmlString(PUBLIC_SIGN_XML_KEY);

                // A null XmlResolver stops the parser from fetching external entities or DTDs
                // while loading the document.
                var doc = new XmlDocument { XmlResolver = null };
                // Malformed XML throws here; it is not turned into a null result.
                doc.LoadXml(license.Document);

                if (VerifyXml(doc, rsaPublicKey, false))
                {
                    // The path is relative to the document, so the root element must be License.
                    var node = doc.SelectSingleNode("License/LicenceParameters");

                    if (node != null)
                    {
                        // Null is made an empty string so the type comparisons below cannot throw.
                        var licenseType = GetVal<string>(node, "LicenseType") ?? string.Empty; // Maintenance,Trial,Perpetual

                        //Populate License Properties
                        license.ProductName = GetVal<string>(node, "ProductName");
                        license.Email = GetVal<string>(node, "Email");
                        license.LicenseType = GetVal<string>(node, "LicenseType");
                        license.LicenseInstallType = GetVal<string>(node, "LicenseInstallType");
                        license.LicenseSKU = GetVal<string>(node, "LicenseSKU");
                        // A missing LicenseExpires or DocumentExpires node makes DateTime.Parse
                        // throw, and that is not caught here.
                        license.MaintenanceExpires = GetVal<DateTime>(node, "LicenseExpires");
                        license.DocumentExpires = GetVal<DateTime>(node, "DocumentExpires");
                        // Values from the signed document win; the existing key and ID are kept
                        // only when the node is missing.
                        license.LicenseKey = GetVal<string>(node, "Key") ?? license.LicenseKey;
                        license.ClientID = GetVal<string>(node, "DocumentReferer") ?? license.ClientID;
                        license.UserAgent = GetVal<string>(node, "DocumentUserAgent") ?? string.Empty;

                        // The License Expiry Date (for Ouvvi Keys) is based on the license type
                        // Trial or Subscription will expire if your subscription lapses or the trial is over
                        // Perpetual will expire after 10 Years (support and maintenance may expire but this is converted into a CD/Download Pickup Code (sha-x) that can be re-installed indefinately)
                        if (licenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase) || licenseType.Equals("Trial", StringComparison.OrdinalIgnoreCase))
                        {
                            // These types expire on the maintenance date itself; any other type,
                            // including an empty one, gets 10 more years.
                            license.LicenseExpires = license.MaintenanceExpires;
                        }
                        else
                        {
                            license.LicenseExpires = license.MaintenanceExpires.AddYears(10);
                        }

                        //Ensure the license is valid.
                        if (license.IsValid(clientId))
                            return license;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tries the download license from the Belverel Server.
        /// </summary>
        /// <param name="license">The current license.</param>
        /// <returns>A new updated license, or null if it fails.</returns>
        public License TryDownloadLicense(License license)
        {
            try
            {
                // An 8-second timeout keeps a slow or offline server from holding GetLicense's
                // lock for long.
                var wc = new HttpWebRequestHelper
                {
                    UserAgent = string.Format("Ouvvi/{0} (compatible; Ouvvi {0}; {1};)", 
                        typeof(LicenseValidator).Assembly.GetName().Version.ToString(3),
                        Environment.OSVersion.VersionString),
                    Timeout = TimeSpan.FromMilliseconds(8000) //Timeout after 8 seconds
                };

                wc.AddRequestHeader("Client-ID", license.ClientID);

                // The key is appended to the URL as it is, with no encoding.
                license.Document = wc.PostRequestAsString(null, "https://licensing.example/subscription/entitlement/" + license.LicenseKey);
                // Checked against the licence's own ClientID, so the refreshed document must name
                // the same referer.
                license = this.Validate(license, license.ClientID);

                // Other exceptions, such as malformed XML in the response, are not caught and
                // reach the caller.
                if (license != null && license.IsValid(license.ClientID))
                    return license;
            }
            catch (WebException)
            {
            }

            return null;
        }
    }
}
