/*
 * Recovers a data-encryption key that is stored encrypted, and encrypts keys into the same format.
 * The master key is hex text read from the "key" entry of the secret named by a certificate
 * thumbprint, fetched through the secret value service and turned into bytes by FromFormattedKey.
 * Both directions use AES with a 16-byte IV placed in front of the ciphertext. The constructor
 * reads the thumbprint and the Base64 encrypted key once from the connection string service.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Security
{
    public class AwsSecurityKeyService : ISecurityKey
    {
        private readonly ISecretValueService _secretValueService;
        private readonly string _certificateThumbprint;
        private readonly string _encryptionKey;

        /// <summary>
        /// True only when both values are non-empty. Otherwise GetKey returns null before calling
        /// the secret service.
        /// </summary>
        public bool IsConfigured
        {
            get { return !string.IsNullOrEmpty(_encryptionKey) && !string.IsNullOrEmpty(_certificateThumbprint); }
        }

        public AwsSecurityKeyService(IConnectionStringService connectionStringService, ISecretValueService secretValueService)
        {
            if (connectionStringService == null)
            {
                throw new ArgumentNullException("connectionStringService");
            }

            _secretValueService = secretValueService ?? throw new ArgumentNullException(nameof(secretValueService));
            _certificateThumbprint = connectionStringService.CertificateThumbprint;
            _encryptionKey = connectionStringService.EncryptionKey;
        }

        /// <summary>
        /// Decodes _encryptionKey from Base64 and splits off its first 16 bytes as the IV. It then
        /// decrypts the rest with AES under the master key. For example, a 32-byte key encrypted by
        /// Encrypt pads to 48 bytes of ciphertext, so the stored value decodes to 64 bytes: a
        /// 16-byte IV plus 48 bytes, which decrypt back to 32.
        /// </summary>
        public byte[] GetKey()
        {
            if (!IsConfigured)
            {
                return null;
            }

            // translate encryption key

            var encryptionKey = FromFormattedKey(_secretValueService.GetSecretValueAsDictionary(_certificateThumbprint)["key"]);
            var key = Convert.FromBase64String(_encryptionKey);
            var iv = new byte[16];
            // If the decoded value is shorter than 16 bytes, the size here is negative and
            // creating the array throws.
            var chiperText = new byte[key.Length - iv.Length];

            Array.Copy(key, iv, iv.Length);
            Array.Copy(key, iv.Length, chiperText, 0, key.Length - iv.Length);

            using (var aes = new AesCng() { KeySize = 256 })
            {
                var transform = aes.CreateDecryptor(encryptionKey, iv);
                using (var ostream = new MemoryStream())
                using (var cstream = new CryptoStream(ostream, transform, CryptoStreamMode.Write))
                {
                    cstream.Write(chiperText, 0, chiperText.Length);
                    // FlushFinalBlock decrypts the last block and strips its padding. Reading
                    // ostream before this call would return incomplete output.
                    cstream.FlushFinalBlock();
                    return ostream.ToArray();
                }
            }
        }

        /// <summary>
        /// Takes the key as hex text, with dashes allowed, and encrypts it under the master key
        /// from the secret for the given thumbprint. The result has the same IV-first layout that
        /// GetKey expects after Base64 decoding.
        /// </summary>
        public byte[] EncryptKey(string key, string thumbprint)
        {
            var encryptionKey = FromFormattedKey(_secretValueService.GetSecretValueAsDictionary(thumbprint)["key"]);
            var bytesToEncrypt = FromFormattedKey(key);

            return Encrypt(encryptionKey, bytesToEncrypt);
        }

        private static byte[] Encrypt(byte[] encryptionKey, byte[] bytesToEncrypt)
        {
            using (var aes = new AesCng() { KeySize = 256 })
            {
                // A fresh random IV is made on each call, so encrypting the same key twice gives
                // different bytes. The IV is stored in the first 16 output bytes so decryption can
                // recover it.
                aes.GenerateIV();
                var iv = aes.IV;
                var transform = aes.CreateEncryptor(encryptionKey, iv);
                using (var ostream = new MemoryStream())
                using (var cstream = new CryptoStream(ostream, transform, CryptoStreamMode.Write))
                {
                    cstream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
                    cstream.FlushFinalBlock();
                    var encrypted = ostream.ToArray();
                    var completeEnctypted = new byte[encrypted.Length + iv.Length];
                    Array.Copy(iv, completeEnctypted, iv.Length);
                    Array.Copy(encrypted, 0, completeEnctypted, iv.Length, encrypted.Length);

                    return completeEnctypted;
                }
            }
        }

        /// <summary>
        /// Removes dashes and reads each pair of hex digits as one byte. For example, "0A-FF"
        /// becomes "0AFF" and then the bytes 0x0A and 0xFF. An odd digit count makes the last
        /// Substring throw, and a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        private static byte[] FromFormattedKey(string key)
        {
            var keyStr = key.Replace("-", "");

            return Enumerable.Range(0, keyStr.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(keyStr.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
