/*
 * Raised by DefaultSecurityService when reading a certificate's RSA private key fails, keeping the
 * CryptographicException as its inner exception.
 */
using System;

namespace Belverel.Console.Library.Security
{
    public class SecurityServicePrivateKeyException : Exception
    {
        public SecurityServicePrivateKeyException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
