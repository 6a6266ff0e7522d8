using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The encryption key page: the certificate ("StoreLocation;Thumbprint") that protects the key,
    /// and the key.
    /// </summary>
    public class EncryptionKeyViewModel
    {
        [Required]
        [DisplayName("Certificate")]
        public string Certificate { get; set; }

        [Required]
        [DisplayName("Encryption Key")]
        public string Key { get; set; }

        public SelectList CertificateList { get; set; }

        public bool IsInstalled { get; set; }
    }
}
