/*
 * Recovers a data-encryption key by decrypting the Base64 value from the connection string service
 * with the RSA private key of a certificate in a Windows certificate store. GetCertificate splits
 * the thumbprint setting into a store location and a thumbprint, looks the certificate up
 * read-only and requires a private key before GetPrivateKey opens it. The decrypted bytes go
 * through Cache.GetCacheItem under a key built from the tenant ID and thumbprint, with
 * DateTime.MaxValue as the expiry. EncryptKey returns null in this implementation.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Security
{
    public class CertificateSecurityKeyService : ISecurityKey
    {
        private readonly string _certificateThumbprint;
        private readonly string _encryptionKey;
        private readonly string _tid;

        /// <summary>
        /// True only when both values are non-empty. GetKey itself does not check this.
        /// </summary>
        public bool IsConfigured
        {
            get { return !string.IsNullOrEmpty(_encryptionKey) && !string.IsNullOrEmpty(_certificateThumbprint); }
        }

        public CertificateSecurityKeyService(IConnectionStringService connectionStringService)
        {
            if (connectionStringService == null)
            {
                throw new ArgumentNullException("connectionStringService");
            }

            _tid = connectionStringService.TID;
            _certificateThumbprint = connectionStringService.CertificateThumbprint;
            _encryptionKey = connectionStringService.EncryptionKey;
        }

        public byte[] GetKey()
        {
            // The cache key joins TID, a fixed class marker and the full thumbprint setting. This
            // gives two tenants that share a certificate separate entries.
            return Cache.GetCacheItem(_tid + "/CertificateSecurityKeyService/" + _certificateThumbprint, () =>
            {
                // The certificate is disposed once Decrypt has returned its bytes.
                using (var cert = GetCertificate(_certificateThumbprint))
                {
                    var privateKey = GetPrivateKey(cert);
                    var bytes = Convert.FromBase64String(_encryptionKey);
                    // Decrypts with OAEP SHA-256 padding, so the stored value must have been
                    // encrypted with this certificate's public key and the same padding. Otherwise
                    // Decrypt throws a CryptographicException.
                    return privateKey.Decrypt(bytes, RSAEncryptionPadding.OaepSHA256);
                }
            }, DateTime.MaxValue);
        }

        public byte[] EncryptKey(string key, string thumbprint)
        {
            return null;
        }

        /// <summary>
        /// Value1 of the split setting is parsed case-insensitively as a StoreLocation, so
        /// "localmachine" matches LocalMachine, and Value2 is the thumbprint. An unknown location
        /// name makes Enum.Parse throw before any store is opened.
        /// </summary>
        private static X509Certificate2 GetCertificate(string thumbprint)
        {
            var certDetails = new StringSplit(thumbprint, ';');
            var cert = GetCertificate((StoreLocation)Enum.Parse(typeof(StoreLocation), certDetails.Value1, true), certDetails.Value2);

            // A null here covers both a certificate that is not found and a store the account may
            // not open. GetCertificate turns a SecurityException into null, so both cases give the
            // same message.
            if (cert == null)
            {
                throw new ApplicationException("The Certificate with thumbprint '" + thumbprint + "' was not found or couldn't be opened.");
            }

            if (!cert.HasPrivateKey)
            {
                throw new ApplicationException("The Certificate with thumbprint '" + thumbprint + "' requires a Private Key to enable Encryption/Decryption.");
            }

            return cert;
        }

        /// <summary>
        /// Find is called with validOnly set to false, so expired or untrusted certificates still
        /// match. The first match is returned, or null if none matches.
        /// </summary>
        private static X509Certificate2 GetCertificate(StoreLocation location, string thumbprint)
        {
            using (var store = new X509Store(location))
            {
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    return store.Certificates
                        .Find(X509FindType.FindByThumbprint, thumbprint, false)
                        .OfType<X509Certificate2>()
                        .FirstOrDefault();
                }
                catch (SecurityException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A CryptographicException from reading the key, such as one caused by missing permission
        /// on the private key, is rethrown as SecurityServicePrivateKeyException with the original
        /// as the inner exception.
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
    }
}
