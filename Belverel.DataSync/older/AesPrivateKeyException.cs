/*
 * Exception type with a message and inner exception, marked serializable.
 */
using System;

namespace Belverel.DataSync
{
    [Serializable]
    public class AesPrivateKeyException: Exception
    {
        public AesPrivateKeyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
