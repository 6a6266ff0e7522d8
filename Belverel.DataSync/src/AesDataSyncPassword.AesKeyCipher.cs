using System.Security.Cryptography;

namespace Belverel.DataSync
{
    public partial class AesDataSyncPassword
    {
        private sealed partial class AesKeyCipher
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
}
