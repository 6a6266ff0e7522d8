using System;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Security
{
    /// <summary>
    /// Implments an Encrypter
    /// </summary>
    /// <remarks>
    /// This is the default implementation and uses a combination of RSA / AES
    /// </remarks>
    [DebuggerStepThrough]
    public class DefaultSecurityService : ISecurityService
    {
        private const string ENCRYPTION_VALUE_FORMAT = @"#[{0}]#";

        /// <summary>
        /// The Fallback Encrypter
        /// </summary>
        private readonly ISecurityService _FallbackSecurityService;

        /// <summary>
        /// The Certificate Thumbprint.
        /// </summary>
        private readonly string _CertificateThumbprint;

        /// <summary>
        /// The Encryption Key.
        /// </summary>
        private readonly string _EncryptionKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSecurityService"/> class.
        /// </summary>
        /// <param name="connectionStringService">The connection string service.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="fallbackSecurityService">The fallback security service.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public DefaultSecurityService(IConnectionStringService connectionStringService, IDataService dataService, ISecurityService fallbackSecurityService)
        {
            if (connectionStringService == null)
                throw new ArgumentNullException("connectionStringService");

            if (dataService == null)
                throw new ArgumentNullException("dataService");

            _FallbackSecurityService = fallbackSecurityService ?? throw new ArgumentNullException("fallbackSecurityService");
            // Values from the connection string come before the system settings of the same name.
            _CertificateThumbprint = StringHelper.ThisOrThat(connectionStringService.CertificateThumbprint, dataService.GetSystemSetting<string>(SystemSettingKey.EncryptionCertificate, null));
            _EncryptionKey = StringHelper.ThisOrThat(connectionStringService.EncryptionKey, dataService.GetSystemSetting<string>(SystemSettingKey.EncryptionKey, null));
        }

        /// <summary>
        /// The agent's form: the AES key comes from the key service; while it has no key, the fallback
        /// service encrypts.
        /// </summary>
        public DefaultSecurityService(ISecurityKey securityKey, ISecurityService fallbackSecurityService)
        {
            _FallbackSecurityService = fallbackSecurityService ?? throw new ArgumentNullException("fallbackSecurityService");
            _SecurityKey = securityKey ?? throw new ArgumentNullException("securityKey");
        }

        private readonly ISecurityKey _SecurityKey;

        private byte[] _SecurityKeyValue;

        private bool UseFallback
        {
            get
            {
                if (_SecurityKey == null)
                    return string.IsNullOrEmpty(_EncryptionKey) || string.IsNullOrEmpty(_CertificateThumbprint);

                if (_SecurityKeyValue == null)
                {
                    try
                    {
                        _SecurityKeyValue = _SecurityKey.GetKey();
                    }
                    catch (Exception)
                    {
                        // no key file or certificate on this machine
                        return true;
                    }
                }
                return _SecurityKeyValue == null;
            }
        }

        public DefaultSecurityService(string certificateThumbprint, string encryptionKey, ISecurityService fallbackSecurityService)
        {
            _FallbackSecurityService = fallbackSecurityService ?? throw new ArgumentNullException("fallbackSecurityService");
            _CertificateThumbprint = certificateThumbprint;
            _EncryptionKey = encryptionKey;
        }

        // Get the Private + Public Key 
        private byte[] GetPrivateKeyInternal()
        {         
            // The decrypted AES key is cached with no expiry, one entry per certificate and key
            // setting.
            if (_SecurityKey != null)
                return _SecurityKeyValue;

            return Cache.GetCacheItem("DefaultSecurityService.EncryptionKey;" + _CertificateThumbprint + ";" + _EncryptionKey, () => {
                using (var certificate = GetCertificate(_CertificateThumbprint)) {
                    var privateKey = GetPrivateKey(certificate);
                    // The stored EncryptionKey is Base64 of the AES key encrypted with the
                    // certificate's RSA key using OAEP-SHA256.
                    var key = Convert.FromBase64String(_EncryptionKey);
                    return privateKey.Decrypt(key, RSAEncryptionPadding.OaepSHA256);
                }
            }, DateTime.MaxValue);
        }

        /// <summary>
        /// Encrypts the given value.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns></returns>
        public string EncryptString(string plainText)
        {
            // When the key or the thumbprint is not configured, all encryption goes to the
            // fallback service.
            if (UseFallback) {
                return _FallbackSecurityService.EncryptString(plainText);
            }

            var privateKey = GetPrivateKeyInternal();
            // A fresh vector is made for each value and stored in front of the ciphertext, so the
            // same text encrypts differently each time.
            var encryptionVector = AESEncryptor.GenerateEncryptionVector();

            using (var encrypter = new AESEncryptor(privateKey, encryptionVector)) {

                // Encrypt the given byte values.
                var encryptedData = encrypter.Encrypt(plainText);

                // Prefix the byte values with the Encryption Vector
                var valueData = new byte[encryptedData.Length + encryptionVector.Length];
                Array.Copy(encryptionVector, valueData, encryptionVector.Length);
                Array.Copy(encryptedData, 0, valueData, encryptionVector.Length, encryptedData.Length);

                // Return the encrypted value
                return string.Format(ENCRYPTION_VALUE_FORMAT, Convert.ToBase64String(valueData));
            }
        }

        /// <summary>
        /// Gets the encrypted string.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <returns></returns>
        public string GetEncryptedString(string cipherText)
        {
            if (UseFallback) {
                return _FallbackSecurityService.GetEncryptedString(cipherText);
            }                
            
            // The Server Passed nothing
            try {

                // In this path, empty input gives back null, not the empty string.
                if (string.IsNullOrEmpty(cipherText))
                    return null;

                if (TryGetEncryptedValue(cipherText, out string cipher)) {

                    // Get the private key
                    var privateKey = GetPrivateKeyInternal();

                    // Split out the Encryption Vector
                    var rawValueData = Convert.FromBase64String(cipher);
                    // The vector is a fixed 16 bytes, the AES block size, matching what
                    // EncryptString wrote. Data shorter than 16 bytes makes the array length
                    // negative and throws.
                    var encryptionVector = new byte[16];
                    var encryptedData = new byte[rawValueData.Length - encryptionVector.Length];
                    Array.Copy(rawValueData, encryptionVector, encryptionVector.Length);
                    Array.Copy(rawValueData, encryptionVector.Length, encryptedData, 0, rawValueData.Length - encryptionVector.Length);

                    // Decrypt the data
                    using (var decrypter = new AESEncryptor(privateKey, encryptionVector)) {
                        return decrypter.Decrypt(encryptedData);
                    }
                }

                // Fallback
                if (_FallbackSecurityService == null)
                    throw new InvalidOperationException("FallbackEncrypter is NULL");

                // Values without a recognized wrapper go to the fallback service.
                return _FallbackSecurityService.GetEncryptedString(cipherText);

            } catch (FormatException) {
                // pass back, may not be a valid Base64 string
                throw;
            } catch (SystemException) {

                if (_FallbackSecurityService == null)
                    throw;

                return _FallbackSecurityService.GetEncryptedString(cipherText);
            }
        }

        /// <summary>
        /// Loads a Certificate based on the given Thumbprint.
        /// </summary>
        /// <param name="thumbprint">The cert thumbprint.</param>
        /// <returns>A .Net Cert Object</returns>
        private X509Certificate2 GetCertificate(string thumbprint)
        {
            // The thumbprint may be "Location;thumbprint", for example "CurrentUser;AB12..". When
            // the first part is not a StoreLocation name, the whole value is treated as a
            // thumbprint in LocalMachine.
            StringSplit value = new StringSplit(thumbprint, ';');

            X509Certificate2 result;
            if (Enum.TryParse(value.Value1, true, out StoreLocation location)) {
                result = GetCertificate(location, value.Value2);
            } else {
                result = GetCertificate(StoreLocation.LocalMachine, value.Value1);
            }

            if (result == null) {
                throw new ApplicationException(string.Format("The Certificate with thumbprint '{0}' was not found or couldn't be opened.", thumbprint));
            }
            
            if (!result.HasPrivateKey) {
                throw new ApplicationException(string.Format("The Certificate with thumbprint '{0}' requires a Private Key to enable Encryption/Decryption.", thumbprint));
            }

            return result;
        }

        private X509Certificate2 GetCertificate(StoreLocation location, string thumbprint)
        {
            using (var certStore = new X509Store(location)) {
                try {
                    certStore.Open(OpenFlags.ReadOnly);
                    // validOnly is false, so expired or untrusted certificates are still matched.
                    return certStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
                }
                catch (SecurityException) {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the private key from the Certificate
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns></returns>
        private RSA GetPrivateKey(X509Certificate2 certificate)
        {
            try {
                return certificate.GetRSAPrivateKey();
            } catch (CryptographicException ex) {
                // A missing read permission on the private key is reported as its own exception
                // type, so callers can tell it apart.
                throw new SecurityServicePrivateKeyException("Unable to obtain a Private Key from your certificate, please ensure your account has permission to read the certificate Private Key.", ex);
            }
        }
       
        /// <summary>
        /// Tries the get the encrypted value. Checks the pattern of the value to check if the value is passing encrypted cipher.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ciphertext">The ciphertext.</param>
        /// <returns></returns>
        private bool TryGetEncryptedValue(string value, out string ciphertext)
        {
            if (!string.IsNullOrEmpty(value)) {
                // Two wrappers are accepted: the "E-VAL;" prefix, whose 6 characters are removed,
                // and "#[...]#", whose 2 characters are trimmed from each end.
                if (value.StartsWith("E-VAL;", StringComparison.OrdinalIgnoreCase)) {
                    ciphertext = value.Substring(6);
                    return true;
                }

                // "#[]#" gives an empty ciphertext, which leads to a short buffer on decrypt.
                if (value.StartsWith("#[", StringComparison.OrdinalIgnoreCase) && value.EndsWith("]#", StringComparison.OrdinalIgnoreCase)) {
                    ciphertext = value.Substring(2, value.Length - 4);
                    return true;
                }
            }
                     
            ciphertext = value;
            return false;
        }
    }
}
