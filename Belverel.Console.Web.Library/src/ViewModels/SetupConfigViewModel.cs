/*
 * Carries the setup configuration form: the auth mode, redirect URL, host name, license key,
 * client ID, credentials, and operation and state strings. Data annotations mark only RedirectUrl
 * and Hostname as required. Password and ConfirmPassword are plain properties, and nothing in this
 * class compares them.
 */
using Belverel.Console.Library.Interfaces;
using System.ComponentModel.DataAnnotations;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class SetupConfigViewModel
    {
        public AuthMode AuthMode { get; set; }

        [Required]
        public string RedirectUrl { get; set; }

        [Required]
        public string Hostname { get; set; }
        public string Username { get; set; }
        public string LicenseKey { get; set; }
        public string ClientID { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Operation { get; set; }
        public string State { get; set; }
    }
}
