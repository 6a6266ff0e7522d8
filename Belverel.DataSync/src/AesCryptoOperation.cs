/*
 * Encrypts and decrypts strings with AES under the key from GetKey(), storing each result as
 * Base64 of a 16-byte initialization vector followed by the ciphertext. EncryptString builds an
 * AesTransformHolder for a new vector and prepends that vector to the output. DecryptString splits
 * the decoded buffer back into vector and ciphertext and uses them to build a holder. The holder
 * is created per call and disposed by a using block.
 */
using System;
using System.Security.Cryptography;
using Belverel.DataSync;

internal sealed partial class AesCryptoOperation : ICryptoOperation
{
    static readonly string Salt = "dc86d600-93ad-41ac-bf31-5601aad24ed8";

    public string EncryptString(string plainText)
    {
        var initVectorBytes = AesTransformHolder.CreateSalt();

        using (var aesData = new AesTransformHolder(GetKey(), initVectorBytes))
        {
            // Encrypt the Text
            var cipherTextBytes = aesData.EncryptString(plainText);

            // Unencrypted InitVector + encrypted value, Base64 encoded.
            var fullContents = new byte[cipherTextBytes.Length + initVectorBytes.Length];
            Array.Copy(initVectorBytes, fullContents, initVectorBytes.Length);
            Array.Copy(cipherTextBytes, 0, fullContents, initVectorBytes.Length, cipherTextBytes.Length);

            return Convert.ToBase64String(fullContents);
        }
    }

    public string DecryptString(string base64Value)
    {
        // Values that IsEncryptedValue rejects are returned unchanged, so plain text passes
        // through decryption untouched.
        if (!IsEncryptedValue(base64Value))
            return base64Value;

        var fullContents = Convert.FromBase64String(base64Value);
        // The first 16 bytes are the vector (one AES block); for a 48-byte decoded buffer, bytes
        // 0–15 are the vector and 16–47 the 32 ciphertext bytes.
        var initVectorBytes = new byte[16];
        // A decoded buffer shorter than 16 bytes gives a negative length here and throws
        // OverflowException.
        var cipherTextBytes = new byte[fullContents.Length - initVectorBytes.Length];

        Array.Copy(fullContents, initVectorBytes, initVectorBytes.Length);
        Array.Copy(fullContents, initVectorBytes.Length, cipherTextBytes, 0, fullContents.Length - initVectorBytes.Length);

        using (var _encrypter = new AesTransformHolder(GetKey(), initVectorBytes))
        {
            return _encrypter.DecryptString(cipherTextBytes);
        }
    }

    private sealed partial class AesTransformHolder : IDisposable
    {
        private readonly byte[] _secret;
        private readonly byte[] _initVector;
        private readonly ICryptoTransform _encryptorTransform;
        private readonly ICryptoTransform _decryptorTransform;
        private readonly System.Text.UTF8Encoding _utfEncoder;

        public AesTransformHolder(byte[] secret, byte[] initVector)
        {
            _initVector = initVector;
            _secret = secret;

            // The Aes instance only builds the two transforms; they remain usable after it is
            // disposed and are released in Dispose.
            using (var rijndaelManaged2 = System.Security.Cryptography.Aes.Create())
            {
                _encryptorTransform = rijndaelManaged2.CreateEncryptor(_secret, _initVector);
                _decryptorTransform = rijndaelManaged2.CreateDecryptor(_secret, _initVector);
                _utfEncoder = new System.Text.UTF8Encoding();
            }
        }

        /// <summary>
        /// Releases both transforms, so every holder must be disposed, as the using blocks above
        /// do.
        /// </summary>
        public void Dispose()
        {
            if (_encryptorTransform != null)
                _encryptorTransform.Dispose();

            if (_decryptorTransform != null)
                _decryptorTransform.Dispose();
        }
    }
}
