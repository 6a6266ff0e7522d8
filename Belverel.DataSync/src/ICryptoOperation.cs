namespace Belverel.DataSync
{
    /// <summary>
    /// Provides operations to encypt and decrypt a string
    /// </summary>
    public interface ICryptoOperation
    {
        /// <summary>
        /// Decrypts a string value
        /// </summary>
        /// <param name="base64Value">Encrypted String</param>
        /// <returns>Plain-text string</returns>
        string DecryptString(string base64Value);

        /// <summary>
        /// Encrypts a plain-text string
        /// </summary>
        /// <param name="text">Plain-text string</param>
        /// <returns>Encrypted string</returns>
        string EncryptString(string text);
    }
}
