/*
 * Keeps the data encryption keys for the studio. A key is wrapped with the RSA public key of a
 * certificate from the LocalMachine store, using OAEP-SHA256 padding. It is written as a
 * one-element XML file. That file is either the single preferred key file or a per-site file in
 * the machine or user keys folder. GetKeys reads those files back, and GetKeyHint decrypts each
 * key with the certificate's private key to show a masked hint. Keys travel as text in the dashed
 * hex form that FormatKey writes and FromFormattedKey reads. So the certificate, which
 * InstallCertificate can create, must be in the store before InstallKey or GetKeyHint can use it.
 */
namespace Belverel.DataSync.Studio.Actions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;
    using Pluralsight.Crypto;

    internal class ActionToolsEncryptionKeyHelper
    {
        /// <summary>
        /// Fixed path in the common application directory. InstallKey writes it when no URL is
        /// given. GetKeys lists it first and skips it if it also turns up in either keys folder.
        /// </summary>
        private string PreferredKeyFileName => Path.Combine(ProductInfo.CommonApplicationDirectory, $"Belverel.DataSync.Studio.key");

        public string Encrypt(X509Certificate2 Certificate, byte[] bytestoEncrypt)
        {
            // Needs only the public key. The same OAEP-SHA256 padding must be used in Decrypt.
            // With a 4096-bit key, as InstallCertificate creates, OAEP-SHA256 takes at most 512 -
            // 64 - 2 = 446 bytes, so a 32-byte AES key fits easily.
            return Convert.ToBase64String(Certificate.GetRSAPublicKey().Encrypt(bytestoEncrypt, RSAEncryptionPadding.OaepSHA256));
        }

        private string Decrypt(X509Certificate2 certificate, byte[] bytesToDecrypt)
        {
            // Needs the private key of the same certificate. The raw bytes are turned back into
            // dashed hex so the hint matches what the user typed.
            var bytes = certificate.GetRSAPrivateKey().Decrypt(bytesToDecrypt, RSAEncryptionPadding.OaepSHA256);

            return FormatKey(bytes);
        }

        public string GetKeyHint(string thumbprint, string key)
        {
            try
            {
                using (var store = new X509Store(StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);

                    // If no certificate has this thumbprint, cert is null. The next line then
                    // throws a NullReferenceException, which is a SystemException, so the method
                    // ends by returning null.
                    var cert = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();

                    if (!cert.HasPrivateKey || cert.PrivateKey == null)
                        throw new ApplicationException($"The Certificate with thumbprint '{thumbprint}' requires a Private Key to enable Encryption/Decryption.");

                    var decKey = Decrypt(cert, Convert.FromBase64String(key));

                    // Shows only the first two and last two hex digits, for example
                    // "0A1B2C-3D4E5F" becomes "0A***-***5F".
                    return decKey.Substring(0, 2) + "***-***" + decKey.Substring(decKey.Length - 2, 2);
                }
            }
            catch (SystemException)
            {

            }
            catch (ApplicationException)
            {

            }
            // Reached on any SystemException or ApplicationException. This covers a missing
            // certificate, a missing private key, bad Base64, a failed decryption, or a decrypted
            // key shorter than two characters. Callers get null instead of a hint.
            return null;
        }

        public List<ActionToolsEncryptionKeyCertificates> GetCertificates()
        {
            using (var store = new X509Store(StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);

                // The store constructor without a StoreName opens the personal (My) store. Only
                // certificates whose key usage allows key encipherment are offered.
                var certs = store.Certificates.Find(X509FindType.FindByKeyUsage, "KeyEncipherment", false).OfType<X509Certificate2>().Select( cert => new ActionToolsEncryptionKeyCertificates() { Name = cert.SubjectName.Name, Thumbprint = cert.Thumbprint });

                // ToList runs the query while the store is still open, before the using block
                // disposes it.
                return certs.ToList();
            }
        }

        public ActionToolsEncryptionKeyCertificatesInstall InstallCertificate(string name)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);

                int nameIndex = 0;
                // Finds the first unused subject name by adding a counter. If "Sync" and "Sync1"
                // exist, nameIndex ends at 2 and the certificate is named CN=Sync2.
                while (store.Certificates.Find(X509FindType.FindBySubjectName, nameIndex > 0 ? $"{name}{nameIndex}" : name, false).OfType<X509Certificate>().Any()) { nameIndex++; }

                using (CryptContext context = new CryptContext())
                {
                    context.Open();

                    // Creates a 4096-bit certificate with an exportable private key. It is valid
                    // from yesterday until ten years from today, so it is usable at once whatever
                    // the time of day.
                    X509Certificate2 result = context.CreateSelfSignedCertificate(new SelfSignedCertProperties
                    {
                        IsPrivateKeyExportable = true,
                        KeyBitLength = 4096,
                        Name = new X500DistinguishedName(nameIndex > 0 ? $"CN={name}{nameIndex}" : $"CN={name}"),
                        ValidFrom = DateTime.Today.AddDays(-1),
                        ValidTo = DateTime.Today.AddYears(10) 
                    });

                    // Round-trips through PFX so the key can be re-imported with MachineKeySet and
                    // PersistKeySet. This stores the private key in a machine key container that
                    // outlives the CryptContext disposed below.
                    byte[] bytes = result.Export(X509ContentType.Pfx);
                    store.Add(new X509Certificate2(bytes, (string) null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
                    store.Close();

                    // The certificate list is read again after the store is closed, so it includes
                    // the new certificate.
                    return new ActionToolsEncryptionKeyCertificatesInstall
                    {
                        Certificates = GetCertificates(),
                        Name = result.SubjectName.Name,
                        Thumbprint = result.Thumbprint
                    };
                }
            }
        }

        /// <summary>
        /// The key arrives in FormatKey's dashed hex form. Only the public key is used here, yet a
        /// private key is required, which GetKeyHint later needs to decrypt the file.
        /// </summary>
        public void InstallKey(string thumbprint, string key, string url, bool useMachineKeyLocation)
        {
            using (var store = new X509Store(StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);

                var cert = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();

                if (!cert.HasPrivateKey || cert.PrivateKey == null)
                    throw new ApplicationException($"The Certificate with thumbprint '{thumbprint}' requires a Private Key to enable Encryption/Decryption.");

                if (string.IsNullOrEmpty(url))
                {
                    // Store as the current preferred key (this will be deleted once the user changes the key using the studio, this is so we can pass a key to the agent).
                    File.WriteAllText(PreferredKeyFileName, $"<Key name=\"{"default"}\" thumbprint=\"{thumbprint}\">{Encrypt(cert, FromFormattedKey(key))}</Key>");
                }
                else
                {
                    // One file per URL authority (host plus any non-default port). A second key
                    // for the same site overwrites the first. useMachineKeyLocation picks the
                    // machine-wide or the per-user folder.
                    string keyFileName = Path.Combine(useMachineKeyLocation ? ProductInfo.EncryptionKeysFolder : ProductInfo.UserEncryptionKeysFolder, $"{FileCache.UrlToFilePath(new Uri(url).Authority)}.key");

                    string fixUrl = new Uri(url).Authority;

                    // The url attribute holds only the authority, matching the file name above
                    // rather than the full URL.
                    File.WriteAllText(keyFileName, $"<Key url=\"{fixUrl}\" thumbprint=\"{thumbprint}\">{Encrypt(cert, FromFormattedKey(key))}</Key>");
                }
            }
        }

        /// <summary>
        /// A 256-bit key is 32 bytes. FormatKey turns it into ten 3-byte groups and one 2-byte
        /// group, which is 64 hex digits and 10 dashes.
        /// </summary>
        public string GetRandomEncyptionKey()
        {
            using (var aes = new AesCng() { KeySize = 256 })
            {
                aes.GenerateKey();
                return FormatKey(aes.Key);
            }
        }

        /// <summary>
        /// Order is the preferred key first, then machine keys, then user keys. Type records which
        /// place a file came from. A key that cannot be decrypted still appears, with a null
        /// KeyHint.
        /// </summary>
        public IList<ActionToolsEncryptionKeyInfo> GetKeys()
        {
            var keys = new System.Collections.Generic.List<ActionToolsEncryptionKeyInfo>();

            if (File.Exists(PreferredKeyFileName))
                keys.Add(KeyFromFile(PreferredKeyFileName, "MachineKey"));

            var machineKeyInfo = new DirectoryInfo(ProductInfo.EncryptionKeysFolder);

            foreach (var keyFile in machineKeyInfo.GetFiles("*.key"))
            {
                if (!keyFile.FullName.Equals(PreferredKeyFileName, StringComparison.OrdinalIgnoreCase))
                    keys.Add(KeyFromFile(keyFile.FullName, "MachineKey"));
            }

            var userKeyInfo = new DirectoryInfo(ProductInfo.UserEncryptionKeysFolder);

            foreach (var keyFile in userKeyInfo.GetFiles("*.key"))
            {
                if (!keyFile.FullName.Equals(PreferredKeyFileName, StringComparison.OrdinalIgnoreCase))
                    keys.Add(KeyFromFile(keyFile.FullName, "UserKey"));
            }

            return keys;
        }

        /// <summary>
        /// Does nothing for a null or empty name, or for a file that no longer exists.
        /// </summary>
        public void DeleteKey(string keyFileName)
        {
            if (!string.IsNullOrEmpty(keyFileName) && File.Exists(keyFileName))
            {
                File.Delete(keyFileName);
            }
        }

        /// <summary>
        /// Writes uppercase two-digit hex and puts a dash before every third byte after the first.
        /// The bytes 01 02 03 04 become "010203-04".
        /// </summary>
        private string FormatKey(byte[] key)
        {
            var stringBuilder = new StringBuilder();
            int i = 0;
            foreach (var b in key)
            {
                if (i > 0 && i % 3 == 0)
                    stringBuilder.Append("-");
                i++;
                stringBuilder.Append(b.ToString("X2"));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Removes all dashes and parses each pair of hex digits. "010203-04" gives 01 02 03 04. An
        /// odd count of digits makes the last Substring throw.
        /// </summary>
        private byte[] FromFormattedKey(string key)
        {
            var keyStr = key.Replace("-", "");
            return Enumerable.Range(0, keyStr.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(keyStr.Substring(x, 2), 16)).ToArray();
        }

        private ActionToolsEncryptionKeyInfo KeyFromFile(string fileName, string type)
        {
            // With a null XmlResolver, nothing outside the file itself is fetched while loading.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(fileName);

            // The root element is Key. name appears only in the preferred file and url only in
            // per-site files, so the missing attribute reads as null.
            var keyInfo = doc.SelectSingleNode("Key");

            string name = keyInfo.Attributes["name"]?.Value;
            string url = keyInfo.Attributes["url"]?.Value;
            string thumbprint = keyInfo.Attributes["thumbprint"]?.Value;
            string key = keyInfo.InnerText;

            return new ActionToolsEncryptionKeyInfo
            {
                Name = name,
                Url = url,
                Thumbprint = thumbprint,
                DateCreated = File.GetCreationTime(fileName),
                FileName = fileName,
                Type = type,
                KeyHint = GetKeyHint(thumbprint, key)
            };
        }


    }
}
