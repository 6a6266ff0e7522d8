/*
 * Carries the logon form. Data-annotation validation requires a username and password of up to 255
 * characters, and the password renders as a password field. ErrorMessage and ReturnURL have no
 * rules.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class LogonViewModel
    {
        public string ErrorMessage { get; set; }

        [Required]
        [DisplayName("Username")]
        [StringLength(255)]
        public string Username { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [DisplayName("Password")]
        [StringLength(255)]
        public string Password { get; set; }

        public string ReturnURL { get; set; }
    }
}
