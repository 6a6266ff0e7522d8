using System;
using System.Diagnostics;
using System.Linq;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Security
{
    /// <summary>
    /// Implments a Default Security Service
    /// </summary>
    /// <remarks>
    /// <b>Overview</b><br/>
    /// The standard IDataSecurityService interface allows you to get different instances / implementations of 
    /// a Security Service based on your own custom environment.
    /// </remarks>    
    [DebuggerStepThrough]
    public class DefaultSecurityServicePlain : ISecurityService
    {  
        private const string ENCRYPTION_VALUE_FORMAT = @"#[{0}]#";

        /// <summary>
        /// The Fallback Encrypter
        /// </summary>
        private readonly ISecurityService FallbackEncrypter;
        private readonly string _EncryptionKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSecurityServicePlain"/> class.
        /// </summary>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <param name="fallbackEncrypter">The fallback encrypter.</param>
        public DefaultSecurityServicePlain(string encryptionKey, ISecurityService fallbackEncrypter)
        {
            FallbackEncrypter = fallbackEncrypter;
            _EncryptionKey = encryptionKey;
        }

        public string GetEncryptedString(string base64Value)
        {
            try {
                // Empty input gives back null.
                if (string.IsNullOrEmpty(base64Value))
                    return null;

                if (TryGetEncryptedValue(base64Value, out string cipher)) {

                    // The key is parsed from hex on every call, never cached.
                    var key = FromFormattedKey(_EncryptionKey);

                    // Split out the Encryption Vector
                    var rawValueData = Convert.FromBase64String(cipher);
                    var encryptionVector = new byte[16];
                    var encryptedData = new byte[rawValueData.Length - encryptionVector.Length];
                    Array.Copy(rawValueData, encryptionVector, encryptionVector.Length);
                    Array.Copy(rawValueData, encryptionVector.Length, encryptedData, 0, rawValueData.Length - encryptionVector.Length);

                    // Decrypt the data
                    using (var decrypter = new AESEncryptor(key, encryptionVector)) {
                        return decrypter.Decrypt(encryptedData);
                    }
                }

                // With no fallback, unwrapped input throws instead of being passed through.
                if (FallbackEncrypter == null)
                    throw new InvalidOperationException("FallbackEncrypter is NULL");

                return FallbackEncrypter.GetEncryptedString(base64Value);

            } catch (FormatException) {
                // pass back, may not be a valid Base64 string
                throw;
            } catch (SystemException) {

                // With no fallback, the original exception is thrown again.
                if (FallbackEncrypter == null)
                    throw;

                return FallbackEncrypter.GetEncryptedString(base64Value);
            }
        }

        /// <summary>
        /// Encrypts the given value.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public string EncryptString(string text)
        {
            // Unlike DefaultSecurityService, there is no check for an empty key here; the key
            // always comes from _EncryptionKey.
            var encryptionVector = AESEncryptor.GenerateEncryptionVector();
            var key =  FromFormattedKey(_EncryptionKey);

            using (var encrypter = new AESEncryptor(key, encryptionVector)) {

                // Encrypt the given byte values.
                var encryptedData = encrypter.Encrypt(text);

                // Prefix the byte values with the Encryption Vector
                var valueData = new byte[encryptedData.Length + encryptionVector.Length];
                Array.Copy(encryptionVector, valueData, encryptionVector.Length);
                Array.Copy(encryptedData, 0, valueData, encryptionVector.Length, encryptedData.Length);

                // Return the encrypted value
                return string.Format(ENCRYPTION_VALUE_FORMAT, Convert.ToBase64String(valueData));
            }
        }

        /// <summary>
        /// Tries the get the encrypted value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ciphertext">The ciphertext.</param>
        /// <returns></returns>
        private bool TryGetEncryptedValue(string value, out string ciphertext)
        {
            if (!string.IsNullOrEmpty(value)) {
                if (value.StartsWith("E-VAL;", StringComparison.OrdinalIgnoreCase)) {
                    ciphertext = value.Substring(6);
                    return true;
                }

                if (value.StartsWith("#[", StringComparison.OrdinalIgnoreCase) && value.EndsWith("]#", StringComparison.OrdinalIgnoreCase)) {
                    ciphertext = value.Substring(2, value.Length - 4);
                    return true;
                }
            }

            ciphertext = value;
            return false;
        }

        private byte[] FromFormattedKey(string key)
        {
            // Dashes are removed, then each pair of hex digits becomes one byte. "0A-1B" gives
            // {0x0A, 0x1B}. An odd digit count throws on the last pair.
            string keyStr = key.Replace("-", "");
            return Enumerable.Range(0, keyStr.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(keyStr.Substring(x, 2), 16)).ToArray();
        }
    }
}
