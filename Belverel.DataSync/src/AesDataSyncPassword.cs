/*
 * Encrypts and decrypts strings with an AES key that is stored RSA-encrypted as Base64 and
 * unwrapped with the RSA private key of a certificate found by thumbprint. Encryption writes
 * Base64 of a 16-byte vector plus ciphertext, wrapped in '#' characters. Decryption accepts that
 * form or a "^^:" prefix. Other values, and most system errors, go to a fallback ICryptoOperation,
 * which is AesCryptoOperation in the two-argument constructor. The certificate is looked up and
 * the key unwrapped again on every call; only the constructor strings are kept.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Belverel.DataSync
{
    public partial class AesDataSyncPassword : ICryptoOperation
    {
        private readonly ICryptoOperation _passwordService;
        private readonly string _encryptionKey;
        private readonly string _encryptionKeyValue;
        private string _key;

        /// <summary>
        /// The chained constructor already calls Init, so Init runs twice here with the same
        /// thumbprint.
        /// </summary>
        public AesDataSyncPassword(string certificateThumbprint, string encryptionKey) : this(certificateThumbprint, encryptionKey, new AesCryptoOperation())
        {
            Init(certificateThumbprint);
        }

        public AesDataSyncPassword(string certificateThumbprint, string encryptionKey, ICryptoOperation fallbackEncrypter)
        {
            Init(certificateThumbprint);

            this._passwordService = fallbackEncrypter;
            // Despite its name, this field holds the certificate thumbprint.
            this._encryptionKey = certificateThumbprint;
            // Base64 of the AES key encrypted with the certificate's RSA public key.
            this._encryptionKeyValue = encryptionKey;
        }

        void Init(string certificateThumbprint)
        {
            _key = certificateThumbprint;
        }

        public string Key
        {
            get { return _key; }
        }


        public string DecryptString(string base64Value)
        {
            try
            {
                // Null or empty input yields null, not the empty input.
                if (string.IsNullOrEmpty(base64Value))
                    return null;

                string value;

                // "^^:abc" and "#abc#" both give value "abc"; any other input leaves this false.
                if (TryParseCertificatePrefixedValue(base64Value, out value))
                {
                    using (var certificate = GetCertificate(_encryptionKey))
                    {
                        var rsa = GetRsa(certificate);
                        var encryptedKeyBytes = Convert.FromBase64String(_encryptionKeyValue);
                        // The padding must match the one used when the stored key was wrapped, or
                        // Decrypt throws CryptographicException.
                        var key = rsa.Decrypt(encryptedKeyBytes, RSAEncryptionPadding.OaepSHA256);

                        var buffer = Convert.FromBase64String(value);
                        var initVectorBytes = new byte[16];
                        var cipherTextBytes = new byte[buffer.Length - initVectorBytes.Length];

                        Array.Copy(buffer, initVectorBytes, initVectorBytes.Length);
                        Array.Copy(buffer, initVectorBytes.Length, cipherTextBytes, 0, buffer.Length - initVectorBytes.Length);

                        using (var _encrypter = new AesKeyCipher(key, initVectorBytes))
                        {
                            return _encrypter.DecryptString(cipherTextBytes);
                        }
                    }
                }

                // Only unmarked values reach this point; they can only be decrypted by the
                // fallback.
                if (_passwordService == null)
                    throw new InvalidOperationException("The encrypted value was encrypted with a certificate, but the certificate could not be located.");

                return _passwordService.DecryptString(base64Value);
            }
            catch (FormatException)
            {
                // FormatException derives from SystemException, so this catch must come first to
                // make bad Base64 propagate instead of reaching the fallback.
                throw;
            }
            catch (SystemException)
            {
                // CryptographicException, OverflowException from a too-short buffer and the
                // InvalidOperationException above land here. ApplicationException and
                // AesPrivateKeyException are not SystemExceptions, so a missing certificate or
                // unreadable key still propagates.
                if (_passwordService == null)
                    throw;

                // The fallback receives the original string, markers included.
                return _passwordService.DecryptString(base64Value);
            }
        }

        /// <summary>
        /// Encryption also needs the private key, because the AES key must first be unwrapped with
        /// RSA.
        /// </summary>
        public string EncryptString(string text)
        {
            using (var certificate = GetCertificate(_encryptionKey))
            {
                var rsa = GetRsa(certificate);
                var encryptedKeyBytes = Convert.FromBase64String(_encryptionKeyValue);
                var key = rsa.Decrypt(encryptedKeyBytes, RSAEncryptionPadding.OaepSHA256);                
              
                var initVectorBytes = AesKeyCipher.CreateSalt();
                using (var _encrypter = new AesKeyCipher(key, initVectorBytes))
                {
                    var cipherTextBytes = _encrypter.EncryptString(text);

                    var fullContents = new byte[cipherTextBytes.Length + initVectorBytes.Length];
                    Array.Copy(initVectorBytes, fullContents, initVectorBytes.Length);
                    Array.Copy(cipherTextBytes, 0, fullContents, initVectorBytes.Length, cipherTextBytes.Length);

                    // '#' is not a Base64 character, so the wrapping can be detected without
                    // ambiguity by TryParseCertificatePrefixedValue.
                    return $"#{Convert.ToBase64String(fullContents)}#";
                }
            }
        }

        X509Certificate2 GetCertificate(string thumbprint)
        {
            // The machine store is searched before the current user's store.
            var certificate = GetCertificate(StoreLocation.LocalMachine, thumbprint);
            if (certificate == null)
                certificate = GetCertificate(StoreLocation.CurrentUser, thumbprint);

            if (certificate == null)
                throw new ApplicationException($"Could not find encryption certificate with Thumbprint '{thumbprint}'. Either the certificate is not installed on this machine, or the application doesn't have permission to access it.");

            // A certificate without a private key cannot unwrap the AES key, so it is rejected
            // before any RSA call.
            if (!certificate.HasPrivateKey)
                throw new ApplicationException($"Encryption certificate with Thumbprint '{thumbprint}' does not have a private key. The private key is required to decrypt this data source.");

            return certificate;
        }

        X509Certificate2 GetCertificate(StoreLocation location, string thumbprint)
        {
            using (var store = new X509Store(location))
            {
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    // validOnly is false, so expired or untrusted certificates still match; no
                    // match gives null.
                    return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
                }
                catch (System.Security.SecurityException)
                {
                    // A store that cannot be opened for security reasons counts as not found, so
                    // the caller tries the next location or throws.
                    return null;
                }
            }
        }

        RSA GetRsa(X509Certificate2 certificate)
        {
            try
            {
                return certificate.GetRSAPrivateKey();
            }
            catch (CryptographicException ex)
            {
                // Wraps the failure so callers can distinguish a key-access problem from other
                // cryptographic errors.
                throw new AesPrivateKeyException("An error occurred while retrieving the private key from the Encryption Key certificate.", ex);
            }
        }

        bool TryParseCertificatePrefixedValue(string input, out string value)
        {
            if (!string.IsNullOrEmpty(input))
            {
                if (input.StartsWith("^^:", StringComparison.OrdinalIgnoreCase))
                {
                    value = input.Substring(3); // Remove prefix
                    return true;
                }

                if (input.StartsWith("#", StringComparison.OrdinalIgnoreCase) && input.EndsWith("#", StringComparison.OrdinalIgnoreCase))
                { 
                    value = input.Substring(1, input.Length - 2); // Remove prefix and postfix
                    return true;
                }
            }

            // On no match, value carries the unchanged input.
            value = input;
            return false;
        }

        private sealed partial class AesKeyCipher : IDisposable
        {
            private readonly byte[] _secret;
            private readonly byte[] _initVector;
            private readonly ICryptoTransform _encryptorTransform;
            private readonly ICryptoTransform _decryptorTransform;
            private readonly System.Text.UTF8Encoding _utfEncoder;

            /// <summary>
            /// Same construction as AesTransformHolder: one key and vector feed both transforms, so
            /// an instance can encrypt or decrypt.
            /// </summary>
            public AesKeyCipher(byte[] secret, byte[] initVector)
            {
                _initVector = initVector;
                _secret = secret;

                using (var rijndaelManaged2 = System.Security.Cryptography.Aes.Create())
                {
                    _encryptorTransform = rijndaelManaged2.CreateEncryptor(_secret, _initVector);
                    _decryptorTransform = rijndaelManaged2.CreateDecryptor(_secret, _initVector);
                    _utfEncoder = new System.Text.UTF8Encoding();
                }
            }

            public void Dispose()
            {
                if (_encryptorTransform != null)
                    _encryptorTransform.Dispose();

                if (_decryptorTransform != null)
                    _decryptorTransform.Dispose();
            }
        }
    }
}
