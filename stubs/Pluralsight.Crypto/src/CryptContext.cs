// Stand-in for Pluralsight.Crypto (CryptContext, SelfSignedCertProperties): the published library wraps the
// Win32 CryptoAPI and no package registry serves it. This one makes the same self-signed certificate with
// .NET's CertificateRequest (RSA key of the asked length, SHA-256, the given subject and validity).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Pluralsight.Crypto
{
    public class SelfSignedCertProperties
    {
        public DateTime ValidFrom { get; set; } = DateTime.Today.AddDays(-1);
        public DateTime ValidTo { get; set; } = DateTime.Today.AddYears(1);
        public X500DistinguishedName Name { get; set; } = new X500DistinguishedName("CN=Self-Signed");
        public int KeyBitLength { get; set; } = 4096;
        public bool IsPrivateKeyExportable { get; set; }
    }

    public class CryptContext : IDisposable
    {
        private bool opened;

        public void Open()
        {
            opened = true;
        }

        public X509Certificate2 CreateSelfSignedCertificate(SelfSignedCertProperties properties)
        {
            if (!opened)
                throw new InvalidOperationException("Open the context first.");

            using (var rsa = RSA.Create(properties.KeyBitLength))
            {
                var request = new CertificateRequest(properties.Name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (var certificate = request.CreateSelfSigned(properties.ValidFrom, properties.ValidTo))
                {
                    var flags = X509KeyStorageFlags.PersistKeySet | (properties.IsPrivateKeyExportable ? X509KeyStorageFlags.Exportable : 0);
                    return new X509Certificate2(certificate.Export(X509ContentType.Pfx), (string)null, flags);
                }
            }
        }

        public void Dispose()
        {
            opened = false;
        }
    }
}
