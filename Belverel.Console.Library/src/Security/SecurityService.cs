using System;
using System.Diagnostics;
using System.Security.Cryptography;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Security
{
    /// <summary>
    /// Implements a Default Security Service
    /// </summary>
    /// <remarks>
    /// <b>Overview</b><br/>
    /// The standard IDataSecurityService interface allows you to get different instances / implementations of 
    /// a Security Service based on your own custom environment.
    /// </remarks>    
    [DebuggerStepThrough]
    public class SecurityService : ISecurityService
    {
        private readonly ISecurityService _SecurityService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityService"/> class.
        /// </summary>
        /// <param name="securityService">The security service.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public SecurityService(ISecurityService securityService)
        {
            _SecurityService = securityService ?? throw new ArgumentNullException("securityService");
        }

        /// <summary>
        /// Encrypts the given string.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns></returns>
        public string EncryptString(string plainText)
        {
            try {

                // Null or empty input is returned unchanged rather than encrypted.
                if (string.IsNullOrEmpty(plainText))
                    return plainText;

                // Check if the string is already encrypted               
                string decryptedText = _SecurityService.GetEncryptedString(plainText);

                // If we have no errors the decrypt must of worked, so re-encrypt it.                
                return _SecurityService.EncryptString(decryptedText);

            } catch (ArgumentNullException) {
                // Each of these exceptions means the input was not ciphertext, so it is encrypted
                // as plain text.
                return _SecurityService.EncryptString(plainText);
            } catch (FormatException) {
                return _SecurityService.EncryptString(plainText);
            } catch (ArithmeticException) {
                return _SecurityService.EncryptString(plainText);
            } catch (CryptographicException) {
                return _SecurityService.EncryptString(plainText);
            }
        }

        /// <summary>
        /// Gets the encrypted string.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <returns></returns>
        public string GetEncryptedString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;

            try {

                // Decryption failures of these four kinds give back the input unchanged, so plain
                // stored values can be read as they are.
                return _SecurityService.GetEncryptedString(cipherText);

            } catch (ArgumentNullException) {
                return cipherText;
            } catch (FormatException) {
                return cipherText;
            } catch (ArithmeticException) {
                return cipherText;
            } catch (CryptographicException) {
                return cipherText;
            }
        }
    }
}
