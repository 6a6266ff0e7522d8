/*
 * Switches process-wide server certificate checking for ServicePointManager connections. Passing
 * true installs a callback that accepts every certificate whatever its errors, and passing false
 * clears the callback. The setting applies to every such connection in the process, including the
 * license download.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Belverel.DataSync
{
    public static class CertificateValidation
    {
        public static void SetCertificateMode(bool mode)
        {
            if (mode)
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateCheckOff);
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        static bool RemoteCertificateCheckOff(object o, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return true;
        }
    }
}
