/*
 * Exposes encryption and decryption of data-source values through an ICryptoOperation,
 * AesCryptoOperation by default. EncryptValue first decrypts and then encrypts, so an already
 * encrypted value is not wrapped twice. DecyptValue returns the input unchanged when decryption
 * fails with one of the caught exception types. Null and empty values pass through both methods.
 */
using Belverel.DataSync.Interfaces;
using System;
using System.Security.Cryptography;

namespace Belverel.DataSync
{
    public class DefaultSecurityService : IDataSourceSecurityService
    {
        private readonly ICryptoOperation _passwordService;

        public DefaultSecurityService()
        {
            _passwordService = new AesCryptoOperation();
        }

        public DefaultSecurityService(ICryptoOperation passwordService)
        {
            _passwordService = passwordService;
        }

        public string Key
        {
            get { return "data"; }
        }

        /// <summary>
        /// Encode the value using the Crytographic service. Default is AesCryptoOperation.
        /// </summary>
        public string EncryptValue(string plainText)
        {
            try
            {
                if (string.IsNullOrEmpty(plainText))
                    return plainText;

                // With the default operation, plain "abc" comes back unchanged from DecryptString
                // and is then encrypted; an encrypted value is decrypted to its plain text and
                // encrypted again.
                return _passwordService.EncryptString(_passwordService.DecryptString(plainText));
            }
            catch (ArgumentNullException)
            {
                // Any caught exception, from either step, leads to encrypting the raw input
                // directly.
                return _passwordService.EncryptString(plainText);
            }
            catch (FormatException)
            {
                return _passwordService.EncryptString(plainText);
            }
            catch (ArithmeticException)
            {
                // Covers the OverflowException raised when a decoded buffer is shorter than the
                // 16-byte vector.
                return _passwordService.EncryptString(plainText);
            }
            catch (CryptographicException)
            {
                return _passwordService.EncryptString(plainText);
            }
        }

        public string DecyptValue(string cipherText)
        {
            if (String.IsNullOrEmpty(cipherText))
                return cipherText;
            try
            {
                return _passwordService.DecryptString(cipherText);
            }
            catch (ArgumentNullException)
            {
                // Returning the input means callers cannot tell a failed decryption from a plain
                // value.
                return cipherText;
            }
            catch (FormatException)
            {
                return cipherText;
            }
            catch (ArithmeticException)
            {
                return cipherText;
            }
            catch (CryptographicException)
            {
                return cipherText;
            }
        }
    }
}
