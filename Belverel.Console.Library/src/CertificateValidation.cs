/*
 * Installs a process-wide TLS certificate callback. It accepts any server certificate for requests
 * registered with Add, and for every other request only when there are no policy errors.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

#endregion

namespace Belverel.Console.Library
{
    public static class CertificateValidation
    {
        private static readonly List<WebRequest> requestList = new List<WebRequest>();

        public static void Add(WebRequest request)
        {
            requestList.Add(request);
        }

        public static void Remove(WebRequest request)
        {
            requestList.RemoveAll(r => r == request);
        }

        public static void Setup()
        {
            // Replaces any callback set earlier, and the registered list has effect only after
            // this call.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateCheck;
        }

        private static bool RemoteCertificateCheck(object o, X509Certificate cert, X509Chain chain,
            SslPolicyErrors errors)
        {
            // Membership is tested by reference against the sender object the callback receives.
            if (requestList.Contains<object>(o)) return true;

            return errors == SslPolicyErrors.None;
        }
    }
}
