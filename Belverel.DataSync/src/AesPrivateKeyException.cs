using System;
using System.Security.Cryptography;

namespace Belverel.DataSync
{
    /// <summary>
    /// Private Key Exception. This error means that the Identity running the process does not have access to the private key.
    /// </summary>
    [Serializable]
    public class AesPrivateKeyException : Exception
    {
        public AesPrivateKeyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
