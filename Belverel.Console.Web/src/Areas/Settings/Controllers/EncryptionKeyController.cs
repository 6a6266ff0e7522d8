/*
 * Lets an administrator install the data-encryption key by choosing a certificate that has a
 * private key and entering the key as hex. The key bytes are RSA-encrypted with the certificate's
 * public key and stored in a system setting, together with the certificate's store location and
 * thumbprint. The cached key entry is then expired so that the next read reloads it. The GET Index
 * and an invalid post both build the certificate list and report whether a key is already stored.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Security;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [AdminAuthorize]
    public class EncryptionKeyController : DefaultController
    {
        public EncryptionKeyController(IServiceContainer container) : base(container)
        {

        }

        [AdminAuthorize]
        public ActionResult Index()
        {
            var model = new EncryptionKeyViewModel();
            model.CertificateList = new SelectList(GetCertificateViewOptions(), "Value", "Text");
            model.IsInstalled = !String.IsNullOrEmpty(Container.DataService.GetSystemSetting(SystemSettingKey.EncryptionServiceCertificateEncryptionKey, default(string)));
            return View(model);
        }

        [AdminAuthorize, HttpPost, ValidateAntiForgeryToken]
        public ActionResult Index(EncryptionKeyViewModel model)
        {
            if (ModelState.IsValid)
            {
                // The posted value has the form Location;Thumbprint as built by
                // GetCertificateViewOptions, for example LocalMachine followed by a semicolon and
                // the thumbprint, and the location part is parsed case-insensitively into a
                // StoreLocation.
                var certificateParts = new StringSplit(model.Certificate, ';');

                using (var store = new X509Store((StoreLocation)Enum.Parse(typeof(StoreLocation), certificateParts.Value1, true)))
                {
                    store.Open(OpenFlags.ReadOnly);
                    // validOnly is false, so the lookup does not filter certificates on chain
                    // validity.
                    var certs = store.Certificates.Find(X509FindType.FindByThumbprint, certificateParts.Value2, false).OfType<X509Certificate2>();
                    var match = certs.FirstOrDefault();

                    // Without a private key the stored ciphertext could not be decrypted later, so
                    // the request ends in an exception instead of saving.
                    if (match.HasPrivateKey && match.PrivateKey != null)
                    {
                        Container.DataService.SetSystemSetting(SystemSettingKey.EncryptionServiceCertificateName, model.Certificate);
                        // Only the RSA ciphertext of the key bytes, as Base64, goes into the
                        // setting.
                        Container.DataService.SetSystemSetting(SystemSettingKey.EncryptionServiceCertificateEncryptionKey, Encrypt(match, FromFormattedKey(model.Key)));
                        Belverel.Console.Library.Cache.ExpireCacheItem("DefaultSecurityService.EncryptionKey");
                        return Redirect(NavigateHelper.ToEncryptionKeyInstalled());
                    }
                    throw new ApplicationException(string.Format("The Certificate with thumbprint '{0}' requires a Private Key to enable Encryption/Decryption.", certificateParts.Value2));
                }
            }
            else
            {
                model.CertificateList = new SelectList(GetCertificateViewOptions(), "Value", "Text");
                model.IsInstalled = !String.IsNullOrEmpty(Container.DataService.GetSystemSetting(SystemSettingKey.EncryptionServiceCertificateEncryptionKey, default(string)));
                return View(model);
            }
        }

        [AdminAuthorize]
        public ActionResult Installed()
        {
            return View();
        }

        /// <summary>
        /// Collects certificates from LocalMachine and then CurrentUser that allow key encipherment
        /// and have a private key. A store that raises SecurityException is skipped, so the list
        /// holds whatever could be read, possibly nothing. Machine entries show the subject and
        /// thumbprint; user entries show only the subject.
        /// </summary>
        private IEnumerable<SelectListItem> GetCertificateViewOptions()
        {
            var options = new List<SelectListItem>();

            try
            {
                using (var store = new X509Store(StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);

                    options.AddRange(store.Certificates.Find(X509FindType.FindByKeyUsage, "KeyEncipherment", false)
                        .OfType<X509Certificate2>()
                        .Where(c => c.HasPrivateKey)
                        .Select(cert => new SelectListItem { Text = cert.SubjectName.Name + " [" + cert.Thumbprint + "]", Value = String.Format("{0};{1}", StoreLocation.LocalMachine, cert.Thumbprint) }));
                }
            }
            catch (System.Security.SecurityException)
            {
                // We could not access the store.
            }

            try
            {
                using (var store = new X509Store(StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);

                    options.AddRange(store.Certificates.Find(X509FindType.FindByKeyUsage, "KeyEncipherment", false)
                        .OfType<X509Certificate2>()
                        .Where(c => c.HasPrivateKey)
                        .Select(cert => new SelectListItem { Text = cert.SubjectName.Name, Value = String.Format("{0};{1}", StoreLocation.CurrentUser, cert.Thumbprint) }));
                }
            }
            catch (System.Security.SecurityException)
            {
                // We could not access the store.
            }

            return options;
        }

        private byte[] FromFormattedKey(string key)
        {
            // Accepts hex with optional dashes and turns each pair of digits into a byte, so
            // "0A-FF-10" becomes "0AFF10" and then bytes 0x0A, 0xFF, 0x10. An odd digit count
            // makes the last Substring throw ArgumentOutOfRangeException, and a non-hex pair makes
            // Convert.ToByte throw FormatException.
            string keyStr = key.Replace("-", "");

            // From: https://stackoverflow.com/questions/311165/how-do-you-convert-a-byte-array-to-a-hexadecimal-string-and-vice-versa
            return Enumerable.Range(0, keyStr.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(keyStr.Substring(x, 2), 16))
                             .ToArray();
        }

        private string Encrypt(X509Certificate2 Certificate, byte[] bytestoEncrypt)
        {
            // OAEP padding with SHA-256 limits the plaintext to the modulus size minus 66 bytes,
            // which is 190 bytes for a 2048-bit key.
            var rsa = Certificate.GetRSAPublicKey();

            return Convert.ToBase64String(rsa.Encrypt(bytestoEncrypt, System.Security.Cryptography.RSAEncryptionPadding.OaepSHA256));
        }
    }
}
