/*
 * Builds signed JWT client assertions for connections that prove their identity to a token
 * endpoint with an X.509 certificate. Subclasses set TokenUrl, ClientId and CertificateThumbprint.
 * The parameterless SignJwt checks that a certificate is configured, LoadCertificate finds it in a
 * Windows certificate store, and the overload taking a certificate builds and signs the token.
 * CertificateThumbprint also acts as a location string: a store location and a store name may come
 * before the thumbprint or subject name, separated by backslashes.
 */
using Microsoft.IdentityModel.Tokens;
using Belverel.Console.Library;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionOAuthCertificateGenericViewModel : ConnectionGenericViewModel
    {
        public string TokenUrl { get; set; }
        public string ClientId { get; set; }
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Added to the current UTC time to form the exp claim. With the default of five minutes, a
        /// token signed at 10:00:00 UTC expires at 10:05:00 UTC.
        /// </summary>
        protected TimeSpan JwtClockValid { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// True whenever any text is set. Whether a matching certificate exists is only checked
        /// later, by LoadCertificate.
        /// </summary>
        public bool IsCertificateConfigured
        {
            get
            {
                return !string.IsNullOrEmpty(CertificateThumbprint);
            }
        }

        /// <summary>
        /// Loads the configured certificate and signs with it. Throws ArgumentOutOfRangeException
        /// when no thumbprint is set, and LoadCertificate throws the same exception type when no
        /// usable certificate is found.
        /// </summary>
        protected string SignJwt()
        {
            if (IsCertificateConfigured)
            {
                var cert = LoadCertificate();
                return SignJwt(cert);
            }
            throw new ArgumentOutOfRangeException(nameof(CertificateThumbprint));
        }

        protected string SignJwt(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // ClientId serves as both issuer and subject, and TokenUrl as audience, so the token
            // endpoint can tie the assertion to this client and to itself.
            var issuer = ClientId;
            var audience = TokenUrl;

            var dtExpire = DateTime.UtcNow.Add(JwtClockValid);

            // The header built from these credentials takes its signing algorithm and key
            // identifier from the certificate.
            var signingCredentials = new X509SigningCredentials(certificate);

            var header = new JwtHeader(signingCredentials);

            // jti is a new GUID on every call, so no two assertions repeat. exp and iat are whole
            // seconds since the Unix epoch; with the default lifetime, exp lies about 300 seconds
            // after iat.
            var payload = new JwtPayload(){
                { "iss", issuer },
                { "sub", issuer },
                { "aud", audience },
                { "exp", new DateTimeOffset(dtExpire).ToUnixTimeSeconds() },
                { "jti", Guid.NewGuid().ToString() },
                { "iat", new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds() },
            };


            var signedJwtToken = new JwtSecurityToken(header, payload);
            var tokenHandler = new JwtSecurityTokenHandler();
            // WriteToken signs with the certificate's private key at this point and returns the
            // compact header.payload.signature string.
            return tokenHandler.WriteToken(signedJwtToken);
        }

        /// <summary>
        /// Splits CertificateThumbprint into a store location, a store name and a search value,
        /// then searches LocalMachine before CurrentUser. In each store it tries a thumbprint match
        /// and then a subject-name match. It keeps only certificates that have a private key and
        /// are inside their validity window, and it prefers the one that expires last.
        /// </summary>
        protected X509Certificate2 LoadCertificate()
        {
            // LocalMachine is searched unless the text starts with CurrentUser, so a value with no
            // location prefix is searched in both locations.
            bool getStoreLocalMachine()
            {
                //eg, LocalMachine\My\4d7e0574c3690a8e6bec92237ab4945566ad768a
                if (CertificateThumbprint.StartsWith("CurrentUser"))
                {
                    return false;
                }
                return true;
            }
            // CurrentUser is skipped only when the text starts with LocalMachine.
            bool getStoreCurrentUser()
            {
                //eg, LocalMachine\My\4d7e0574c3690a8e6bec92237ab4945566ad768a
                if (CertificateThumbprint.StartsWith("LocalMachine"))
                {
                    return false;
                }
                return true;
            }
            // Traces: CurrentUser\My\abc gives My. Root\abc gives Root, because its first segment
            // is not a location. LocalMachine\abc has only two parts and falls back to My, and so
            // does a value with no backslash.
            string getStoreName()
            {
                //eg, CurrentUser\My\4d7e0574c3690a8e6bec92237ab4945566ad768a
                // OR LocalMachine\My\4d7e0574c3690a8e6bec92237ab4945566ad768a
                var parts = CertificateThumbprint.Split('\\');
                if (parts.Length > 1)
                {
                    if (parts[0] == "CurrentUser" || parts[0] == "LocalMachine")
                    {
                        if (parts.Length > 2)
                        {
                            return parts[1];
                        }
                    }
                    else
                    {
                        return parts[0];
                    }
                }
                return "My";
            }
            // The search value is always the last segment, or the whole text when there is no
            // backslash. For example, CurrentUser\My\abc gives abc.
            string getName()
            {
                //eg, CurrentUser\My\4d7e0574c3690a8e6bec92237ab4945566ad768a
                // OR LocalMachine\My\4d7e0574c3690a8e6bec92237ab4945566ad768a
                var parts = CertificateThumbprint.Split('\\');
                if (parts.Length > 1)
                {
                    return parts[parts.Length - 1];
                }
                return CertificateThumbprint;
            }

            if (getStoreLocalMachine())
            {
                using (var certStore = new X509Store(getStoreName(), StoreLocation.LocalMachine))
                {
                    // OpenExistingOnly makes opening fail rather than create a store that does not
                    // exist.
                    certStore.Open(OpenFlags.OpenExistingOnly);

                    // validOnly is false, so certificates come back without a chain-trust check.
                    // The Where clause below then filters them by private key and by local-time
                    // validity.
                    var certs = certStore.Certificates.Find(X509FindType.FindByThumbprint, getName(), false);

                    // The loop returns its first element, which is the qualifying certificate with
                    // the latest NotAfter.
                    foreach (var cert in certs.OfType<X509Certificate2>().Where(c => c.HasPrivateKey && DateTime.Now > c.NotBefore && DateTime.Now < c.NotAfter).OrderByDescending(p => p.NotAfter))
                    {
                        return cert;
                    }

                    // If no thumbprint matches, the same search value is tried as a subject name,
                    // so the configured text may name the certificate instead of giving its
                    // thumbprint.
                    var certssubj = certStore.Certificates.Find(X509FindType.FindBySubjectName, getName(), false);

                    foreach (var cert in certssubj.OfType<X509Certificate2>().Where(c => c.HasPrivateKey && DateTime.Now > c.NotBefore && DateTime.Now < c.NotAfter).OrderByDescending(p => p.NotAfter))
                    {
                        return cert;
                    }
                }
            }

            // Reached only when LocalMachine was skipped or had no match. Repeats both searches in
            // the current user's store.
            if (getStoreCurrentUser())
            {
                using (var certStore = new X509Store(getStoreName(), StoreLocation.CurrentUser))
                {
                    certStore.Open(OpenFlags.OpenExistingOnly);

                    var certs = certStore.Certificates.Find(X509FindType.FindByThumbprint, getName(), false);

                    foreach (var cert in certs.OfType<X509Certificate2>().Where(c => c.HasPrivateKey && DateTime.Now > c.NotBefore && DateTime.Now < c.NotAfter).OrderByDescending(p => p.NotAfter))
                    {
                        return cert;
                    }

                    var certssubj = certStore.Certificates.Find(X509FindType.FindBySubjectName, getName(), false);

                    foreach (var cert in certssubj.OfType<X509Certificate2>().Where(c => c.HasPrivateKey && DateTime.Now > c.NotBefore && DateTime.Now < c.NotAfter).OrderByDescending(p => p.NotAfter))
                    {
                        return cert;
                    }
                }
            }

            // Reached when neither location yields a usable certificate.
            throw new ArgumentOutOfRangeException("Certificate '" + CertificateThumbprint + "' not found in the certificate store.");
        }

    }
}
