using System;
using System.Diagnostics;
using Belverel.Console.Library.Helpers;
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
    public class GenericSecurityService : ISecurityService
    {
        private readonly ISecurityKey SecurityKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSecurityService"/> class.
        /// </summary>
        /// <param name="keyService">The key service.</param>
        public GenericSecurityService(ISecurityKey keyService)
        {
            SecurityKey = keyService;
        }

        /// <summary>
        /// Encrypts the given string.
        /// </summary>
        public string EncryptString(string plainText)
        {
            var encryptionVector = AESEncryptor.GenerateEncryptionVector();            
            using (var encrypter = new AESEncryptor(SecurityKey.GetKey(), encryptionVector)) {

                // Encrypt the given byte values.
                var encryptedData = encrypter.Encrypt(plainText);

                // Prefix the byte values with the Encryption Vector
                var valueData = new byte[encryptedData.Length + encryptionVector.Length];
                Array.Copy(encryptionVector, valueData, encryptionVector.Length);
                Array.Copy(encryptedData, 0, valueData, encryptionVector.Length, encryptedData.Length);

                // Unlike the other services, this output has no "#[...]#" wrapper, so their
                // TryGetEncryptedValue checks do not recognize it.
                return Base64Helper.GetBase64String(valueData);
            }
        }

        /// <summary>
        /// Gets the encrypted string.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <returns></returns>
        public string GetEncryptedString(string cipherText)
        {
            // There are no null or format checks; any decoding or decrypt error reaches the
            // caller. The SecurityService wrapper catches the common kinds.
            var rawValueData = Base64Helper.GetBytes(cipherText);
            var key = SecurityKey.GetKey();                       
            
            // Split out the Encryption Vector
            var encryptionVector = new byte[16];
            // A value shorter than the vector throws OverflowException here, which the SecurityService
            // wrapper takes as plain text (Mono throws OutOfMemoryException for a negative array size).
            var encryptedData = new byte[checked((uint)(rawValueData.Length - encryptionVector.Length))];
            Array.Copy(rawValueData, encryptionVector, encryptionVector.Length);
            Array.Copy(rawValueData, encryptionVector.Length, encryptedData, 0, rawValueData.Length - encryptionVector.Length);

            using (var decrypter = new AESEncryptor(key, encryptionVector)) {
                return decrypter.Decrypt(encryptedData);
            }
        }
    }
}
