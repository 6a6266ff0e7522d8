/*
 * Supplies a symmetric key that is stored encrypted in an XML key file under the common
 * application data folder and unwrapped with the RSA private key of a certificate in the Windows
 * certificate store. The constructor picks the key file and reads its certificate thumbprint and
 * encrypted key text into two fields. GetKey later finds the certificate by that thumbprint,
 * decrypts the text and hands the result to the cache. IsConfigured reports whether both fields
 * were read, and GetKey depends on both being set.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Security;

namespace Belverel.Console.Services
{
    public class AgentSecurityKeyService : ISecurityKey
    {
        /// <summary>
        /// Relative folder under CommonApplicationData that holds both the preferred key file and
        /// the EncryptionKeys folder.
        /// </summary>
        private const string SETTINGS_PATH = @"Belverel\DataSyncStudio30";
        /// <summary>
        /// Both fields are filled only by GetAesService; the thumbprint names the certificate and
        /// the key holds the Base64 text of the RSA-encrypted key bytes.
        /// </summary>
        private string _certificateThumbprint;
        private string _encryptionKey;

        public bool IsConfigured => (!string.IsNullOrEmpty(_encryptionKey) && !string.IsNullOrEmpty(_certificateThumbprint));

        /// <summary>
        /// Looks for a per-host key file first and then the shared preferred file; when both exist,
        /// the preferred file is read last and its values replace the per-host ones. When neither
        /// exists the fields stay null and IsConfigured is false.
        /// </summary>
        public AgentSecurityKeyService(IConnectionStringService connectionStringService)
        {
            if (connectionStringService == null)
                throw new ArgumentNullException(nameof(connectionStringService));

            var ouvviServiceUrl = connectionStringService.OuvviServiceUrl;

            if (!string.IsNullOrEmpty(ouvviServiceUrl))
            {
                var hostName = UrlToFilePath(new Uri(ouvviServiceUrl).Authority) + ".key";

                // Reading EncryptionKeysFolder creates that folder if it is missing, so
                // constructing the service can write to disk.
                var specificKeyFileName = Path.Combine(EncryptionKeysFolder, hostName);

                if (File.Exists(specificKeyFileName))
                {
                    GetAesService(specificKeyFileName);
                }
            }

            if (File.Exists(PreferredKeyFileName))
            {
                GetAesService(PreferredKeyFileName);
            }
        }

        public byte[] GetKey()
        {
            // The cache entry name includes the thumbprint, so keys unwrapped with different
            // certificates use different entries; the factory below does the certificate lookup
            // and decryption that produce the cached value.
            return Cache.GetCacheItem($"CertificateSecurityKeyService/{_certificateThumbprint}", () =>
            {
                using (var certificate = GetCertificate(_certificateThumbprint))
                {
                    var privateKey = GetPrivateKey(certificate);
                    var encryptedKey = Convert.FromBase64String(_encryptionKey);
                    // Decryption succeeds only if the stored bytes were encrypted with this
                    // certificate's public key using OAEP with SHA-256 padding.
                    var key = privateKey.Decrypt(encryptedKey, RSAEncryptionPadding.OaepSHA256);

                    return key;
                }
            }, DateTime.MaxValue);
        }

        public byte[] EncryptKey(string key, string thumbprint)
        {
            return null;
        }

        private void GetAesService(string keyFileName)
        {
            // Clearing XmlResolver keeps the loader from fetching external DTDs or entities
            // referenced by the key file.
            XmlDocument xDoc = new XmlDocument { XmlResolver = null };
            xDoc.Load(keyFileName);

            // The XPath "Key" matches a root element named Key; if it is absent, both fields
            // become null and IsConfigured turns false.
            var node = xDoc.SelectSingleNode("Key");
            _certificateThumbprint = node?.Attributes?["thumbprint"]?.Value;
            _encryptionKey = node?.InnerText;
        }

        private static string CommonApplicationDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SETTINGS_PATH);

        private static string PreferredKeyFileName => Path.Combine(CommonApplicationDirectory, "Belverel.DataSync.Studio.key");

        private static string EncryptionKeysFolder
        {
            get
            {
                var encryptionKeysFolder = Path.Combine(CommonApplicationDirectory, "EncryptionKeys");

                if (!Directory.Exists(encryptionKeysFolder))
                {
                    Directory.CreateDirectory(encryptionKeysFolder);
                }

                return encryptionKeysFolder;
            }
        }

        /// <summary>
        /// Searches the machine store before the current user's store and returns only a
        /// certificate that has a private key, throwing ApplicationException when none is found or
        /// the key is missing.
        /// </summary>
        private static X509Certificate2 GetCertificate(string thumbprint)
        {
            // Look for local machine certificate first
            var certificate = GetCertificate(StoreLocation.LocalMachine, thumbprint);

            // Check User Profile if not found locally
            if (certificate == null)
            {
                certificate = GetCertificate(StoreLocation.CurrentUser, thumbprint);
            }

            if (certificate == null)
            {
                throw new ApplicationException($"The Certificate with thumbprint '{thumbprint}' was not found or couldn't be opened.");
            }

            if (!certificate.HasPrivateKey)
            {
                throw new ApplicationException($"The Certificate with thumbprint '{thumbprint}' requires a Private Key to enable Encryption/Decryption.");
            }

            return certificate;
        }

        private static X509Certificate2 GetCertificate(StoreLocation location, string thumbprint)
        {
            using (var store = new X509Store(location))
            {
                try
                {
                    // The thumbprint search below passes validOnly as false, so expired or
                    // untrusted certificates still match.
                    store.Open(OpenFlags.ReadOnly);

                    // Find the certificate matching the thumbprint of the encryption key.
                    var certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

                    return certs.OfType<X509Certificate2>().FirstOrDefault();
                }
                catch (SecurityException)
                {
                    // A store the process may not open yields null, letting the caller fall
                    // through to the next store location.
                    return null;
                }
            }
        }

        /// <summary>
        /// Converts a CryptographicException from reading the key into
        /// SecurityServicePrivateKeyException, keeping the original as the inner exception.
        /// </summary>
        private static RSA GetPrivateKey(X509Certificate2 certificate)
        {
            try
            {
                return certificate.GetRSAPrivateKey();
            }
            catch (CryptographicException ex)
            {
                throw new SecurityServicePrivateKeyException("Unable to obtain a Private Key from your certificate, please ensure your account has permission to read the certificate Private Key.", ex);
            }
        }

        /// <summary>
        /// Turns a URL fragment into a file-name stem: a leading http or https prefix is removed,
        /// any character outside letters, digits, underscore and hyphen becomes a hyphen, then
        /// leading and trailing hyphens are trimmed. Inner runs are kept, so "[::1]:80" becomes
        /// "---1--80" and then "1--80".
        /// </summary>
        private static string UrlToFilePath(string value)
        {
            if (value.StartsWith("https"))
            {
                return UrlToFilePath(value.Substring(5));
            }

            if (value.StartsWith("http"))
            {
                return UrlToFilePath(value.Substring(4));
            }

            var url = string.Empty;

            foreach (char c in value)
            {
                if ("abcdefghijklmnopqrstuvwxyz_-01234567890".IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) != -1)
                {
                    url += c;
                }
                else
                {
                    url += "-";
                }
            }

            while (url.StartsWith("-"))
            {
                url = url.Substring(1);
            }

            while (url.EndsWith("-"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            return url;
        }

    }
}
