using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Belverel.Console.Library.Security
{

    /// <summary>
    /// Implementation of a basic AES Encryptor
    /// </summary>
    /// <remarks>
    /// Use this class to encrypt / decrypt strings using an AES encryption method.
    /// 
    /// Use GenerateEncryptionVector() to generate a unique vector for each encryption job.
    /// </remarks>
    internal class AESEncryptor : IDisposable
    {
        private readonly byte[] Key;
        private readonly byte[] Vector;
        private readonly ICryptoTransform EncryptorTransform;
        private readonly ICryptoTransform DecryptorTransform;
        private readonly UTF8Encoding UTFEncoder;

        /// <summary>
        /// Initializes a new instance of the <see cref="AESEncryptor"/> class.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="Vector">The vector.</param>
        public AESEncryptor(byte[] Key, byte[] Vector)
        {
            this.Key = Key;
            this.Vector = Vector;

            // Both transforms are made up front and reused, so one instance serves one key and
            // vector pair. Dispose releases the transforms.
            using (var aes = Aes.Create()) {
                // With the Aes defaults this is CBC with PKCS7 padding; the key length must be 16,
                // 24 or 32 bytes, or this throws.
                EncryptorTransform = aes.CreateEncryptor(this.Key, this.Vector);
                DecryptorTransform = aes.CreateDecryptor(this.Key, this.Vector);
                UTFEncoder = new UTF8Encoding();
            }
        }

        /// <summary>
        /// Generates the encryption vector for the AES Encrypter.
        /// </summary>
        /// <remarks>
        /// Generate a new vector for each encryption, then pass the unique vector to the encrypter along with
        /// your existing key.
        /// </remarks>
        /// <returns>The Encryption Vector.</returns>
        public static byte[] GenerateEncryptionVector()
        {            
            using (var aes = Aes.Create()) {
                // Each call returns a new random 16-byte vector.
                aes.GenerateIV();
                return aes.IV;
            }
        }

        /// <summary>
        /// Encrypts the specified text value.
        /// </summary>
        /// <param name="TextValue">The text value.</param>
        /// <returns>The encrypted value, ready to store in a string or file etc.</returns>
        public byte[] Encrypt(string TextValue)
        {
            // Translates our text value into a byte array.
            var bytes = UTFEncoder.GetBytes(TextValue);

            // Used to stream the data in and out of the CryptoStream.
            using (var memoryStream = new MemoryStream()) {

                // We will have to write the unencrypted bytes to the stream,
                // then read the encrypted result back from the stream.
                #region Write the encrypted value to the stream
                using (var cryptoStream = new CryptoStream(memoryStream, EncryptorTransform, CryptoStreamMode.Write)) {

                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // The final block must be flushed before reading, or the padded last block is
                    // missing from the stream.
                    cryptoStream.FlushFinalBlock();

                    #endregion

                    #region Read encrypted value back out of the stream

                    // The stream is rewound so all the written ciphertext can be read back.
                    memoryStream.Position = 0;
                    var encrypted = new byte[memoryStream.Length];
                    memoryStream.Read(encrypted, 0, encrypted.Length);

                    #endregion

                    return encrypted;
                }
            }
        }

        /// <summary>
        /// Decrypts the specified encrypted value.
        /// </summary>
        /// <param name="EncryptedValue">The encrypted value.</param>
        /// <returns></returns>
        public string Decrypt(byte[] EncryptedValue)
        {
            // Data that is not whole blocks throws CryptographicException, as .NET's CryptoStream does
            // (Mono's throws ArgumentException from FlushFinalBlock and again from Dispose).
            if (EncryptedValue.Length % DecryptorTransform.InputBlockSize != 0)
                throw new CryptographicException("Length of the data to decrypt is invalid.");

            using (var memoryStream = new MemoryStream()) {

                // Read the bytes back from the stream
                using (var cryptoStream = new CryptoStream(memoryStream, DecryptorTransform, CryptoStreamMode.Write)) {
                    cryptoStream.Write(EncryptedValue, 0, EncryptedValue.Length);
                    // Padding is checked when the final block is flushed, so a wrong key or
                    // damaged data usually throws CryptographicException here.
                    cryptoStream.FlushFinalBlock();

                    memoryStream.Position = 0;
                    var decryptBytes = new byte[memoryStream.Length];
                    memoryStream.Read(decryptBytes, 0, decryptBytes.Length);

                    // Bytes are decoded as UTF-8 to match Encrypt.
                    return UTFEncoder.GetString(decryptBytes);
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (this.EncryptorTransform != null) 
                this.EncryptorTransform.Dispose();

            if (this.DecryptorTransform != null)
                this.DecryptorTransform.Dispose();
        }
    }
}
