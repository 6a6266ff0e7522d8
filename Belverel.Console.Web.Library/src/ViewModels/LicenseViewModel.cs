using System;
using System.ComponentModel;
using License = Belverel.Console.Library.Entities.License;
using System.ComponentModel.DataAnnotations;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The licence page: the key entered (or the stored licence's), its client ID and an uploaded
    /// licence document.
    /// </summary>
    public class LicenseViewModel
    {
        [Required]
        [DisplayName("License Key")]
        public string LicenseKey { get; set; }

        public string ClientID { get; set; }

        public string Document { get; set; }

        /// <summary>
        /// Shows the document upload form instead of the key form.
        /// </summary>
        public bool UploadView { get; set; }

        /// <summary>
        /// The stored licence, when there is one.
        /// </summary>
        public License License { get; set; }

        public License ToLicense()
        {
            return new License
            {
                LicenseKey = LicenseKey,
                ClientID = ClientID,
                Document = Document
            };
        }
    }
}
