using System;
using System.Security.Cryptography;

/// <summary>
/// Key and cipher half of <see cref="AesCryptoOperation"/>: AES with a 16 byte random IV in front of the cipher text.
/// </summary>
internal sealed partial class AesCryptoOperation
{
    private static byte[] _key;

    /// <summary>
    /// The built-in key: derived from <see cref="Salt"/> (PBKDF2, 256 bit), so every installation gets the same key.
    /// </summary>
    private static byte[] GetKey()
    {
        if (_key == null)
        {
            using (var derive = new Rfc2898DeriveBytes(Salt, new Guid(Salt).ToByteArray(), 10000))
            {
                _key = derive.GetBytes(32);
            }
        }
        return _key;
    }

    /// <summary>
    /// True when the value is Base64 holding an IV and at least one whole AES block.
    /// </summary>
    private static bool IsEncryptedValue(string value)
    {
        if (string.IsNullOrEmpty(value) || value.Length % 4 != 0)
            return false;

        byte[] bytes;
        try
        {
            bytes = Convert.FromBase64String(value);
        }
        catch (FormatException)
        {
            return false;
        }
        return bytes.Length >= 32 && bytes.Length % 16 == 0;
    }

    private sealed partial class AesTransformHolder
    {
        public static byte[] CreateSalt()
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return salt;
        }

        public byte[] EncryptString(string plainText)
        {
            var bytes = _utfEncoder.GetBytes(plainText);
            return _encryptorTransform.TransformFinalBlock(bytes, 0, bytes.Length);
        }

        public string DecryptString(byte[] cipherText)
        {
            return _utfEncoder.GetString(_decryptorTransform.TransformFinalBlock(cipherText, 0, cipherText.Length));
        }
    }
}
