using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Belverel.DataSync
{
    public static class CertificateValidation
    {
        /// <summary>
        /// Set Default or Disable SSL Certificate Validation
        /// </summary>
        /// <param name="mode">True - Ignore</param>
        public static void SetCertificateMode(bool mode)
        {
            // The callback is process-wide on ServicePointManager, so it affects every
            // HttpWebRequest connection in the AppDomain.
            if (mode)
            {
                ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
            }
            else
            {
                // Null restores the framework's default certificate checks.
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        /// <summary>
        ///  Ignore SSL Certificate Handling Errors
        /// </summary>
        private static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Every certificate is accepted, whatever policy errors are reported.
            return true;
        }

    }
}
