using System;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Raised when Azure AD refuses the application's client credentials during sign-in, so the
    /// caller can send the administrator to complete the Azure AD setup.
    /// </summary>
    public class AzureADClientCredentialsException : Exception
    {
        public AzureADClientCredentialsException() { }

        public AzureADClientCredentialsException(string message) : base(message) { }

        public AzureADClientCredentialsException(string message, Exception exception) : base(message, exception) { }
    }
}
