/*
 * Accepts a license only when it carries one fixed AWS key and the machine proves it is a matching
 * AWS instance; otherwise every check returns null. The proof runs in a fixed order. First, a
 * local certificate file must match a pinned thumbprint. Next, that certificate's RSA key must
 * verify the signature on the instance identity document. Then the document's private IP must
 * belong to this host, and the metadata product code must match. Only then is a fresh one-month
 * subscription license built from the input's ID and ClientID, and TryDownloadLicense rechecks it
 * with IsValid.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library.Entities;
using Belverel.DataSync;

namespace Belverel.Console.Library
{
    internal class AwsLicenseValidator : BelverelLicenseDefault
    {
        #region Constants

        /// <summary>
        /// Instance metadata endpoints on the link-local address, fetched over plain HTTP; they
        /// only answer from inside an EC2 instance.
        /// </summary>
        private const string document_url = "http://169.254.169.254/latest/dynamic/instance-identity/document";
        private const string signature_url = "http://169.254.169.254/latest/dynamic/instance-identity/signature";
        private const string product_codes_url = "http://169.254.169.254/latest/meta-data/product-codes";

        /// <summary>
        /// Matched with ordinal, case-sensitive Equals.
        /// </summary>
        private const string aws_licensekey = "AWS-3C5E-3B52-04B9-FEF8-B42F-Q";
        /// <summary>
        /// Matched case-insensitively against the certificate's hex thumbprint, so it pins one
        /// exact certificate file.
        /// </summary>
        private const string aws_certificate_thumbprint = "65740D058412371D8A04B8F48BB797B8BA8F6A53";
        private const string aws_productcode = "dog6f69apoe15i904u588w53u";

        #endregion

        #region Fields

        /// <summary>
        /// Each of the three metadata requests is bounded by this timeout, so off AWS the calls
        /// fail instead of hanging.
        /// </summary>
        private readonly HttpWebRequestHelper WebRequestHelper = new HttpWebRequestHelper { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Encoding encoding = new UTF8Encoding();

        #endregion

        #region Methods

        public License Validate(License license, string clientId)
        {
            // A null input returns null rather than throwing.
            if (license == null) return null;

            // The file check comes last, so the disk is only touched for the AWS key.
            if (!string.IsNullOrEmpty(license.LicenseKey) 
                && license.LicenseKey.Equals(aws_licensekey)  
                && File.Exists(GlobalAWSFileName))
            {
                var certificate = new X509Certificate2(GlobalAWSFileName);

                if (!certificate.Thumbprint.Equals(aws_certificate_thumbprint, StringComparison.OrdinalIgnoreCase)) return null;

                var json = WebRequestHelper.GetRequestAsString(document_url);

                // An empty or whitespace reply means no metadata service answered.
                if (string.IsNullOrWhiteSpace(json)) return null;

                var signature = WebRequestHelper.GetRequestAsString(signature_url);

                if (string.IsNullOrWhiteSpace(signature)) return null;

                // Convert Certificate to use a RSA Crypto Provider for Signature Verification
                var rsaPublicKey = (RSACryptoServiceProvider)certificate.PublicKey.Key;

                // Verifies a SHA-256 signature over the UTF-8 bytes of the document text exactly
                // as received; a signature that is not valid Base64 makes Convert throw
                // FormatException.
                if (rsaPublicKey.VerifyData(encoding.GetBytes(json), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signature)))
                {
                    // Verify this instance has the same IP address as the allocated instance.
                    var document = JToken.Parse(json);

                    // A document without a privateIp field is rejected.
                    if (document["privateIp"] == null)
                        return null;

                    var privateIp = document["privateIp"].ToObject<string>();

                    // Collects the host's IPv4 addresses as strings for an exact text comparison.
                    var ipAddress = Dns.GetHostEntry(Dns.GetHostName())
                        .AddressList
                        .Where(l => l.AddressFamily == AddressFamily.InterNetwork)
                        .Select(p => p.ToString());

                    if (!ipAddress.Contains(privateIp))
                    {
                        return null;
                    }

                    // Now we are running on Amazon, and we own the Certificate so it must be from Amazon
                    // we need to check for the valid product code.

                    var product_codes = WebRequestHelper.GetRequestAsString(product_codes_url);

                    if (string.IsNullOrWhiteSpace(product_codes)) return null;

                    // The whole reply must equal the code, so any extra text, such as further
                    // codes or a trailing newline, fails the check.
                    if (!product_codes.Equals(aws_productcode)) return null;

                    // This is an Valid AWS License. We can now build out license details.

                    license = new License
                    {
                        ID = license.ID,
                        LicenseKey = aws_licensekey,
                        ClientID = license.ClientID,
                        DocumentExpires = DateTimeHelper.Today.AddMonths(1),
                        Document = "<License></License>",
                        MaintenanceExpires = DateTimeHelper.Today.AddMonths(1),
                        LicenseInstallType = "Server",
                        LicenseSKU = "Server",
                        ProductName = "Data Synchronisation Studio (AWS) - Server Edition",
                        LicenseExpires = DateTimeHelper.Today.AddMonths(1),
                        Email = "aws@licensing.example",
                        LicenseType = "Subscription"
                    };

                    // All three expiry dates are one month from today, so the license must be
                    // revalidated at least monthly.
                    if (license.IsValid(license.ClientID))
                    {
                        return license;
                    }
                }
            }

            return null;
        }

        public License TryDownloadLicense(License license)
        {
            var result = Validate(license, license.ClientID);

            // The rebuilt license keeps the input's ClientID, so this second IsValid call uses the
            // same client ID.
            if (result != null && result.IsValid(license.ClientID))
            {
                return result;
            }

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed file name under the common application directory; Validate loads it as an X.509
        /// certificate.
        /// </summary>
        public string GlobalAWSFileName => Path.Combine(CommonApplicationDirectory, @"Belverel.DataSync.Studio.aws");

        #endregion
    }
}
