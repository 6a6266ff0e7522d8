using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The change password form.
    /// </summary>
    public class ChangePasswordViewModel
    {
        [DisplayName("Username")]
        public string Username { get; set; }

        [Required]
        [DisplayName("Current Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required]
        [DisplayName("New Password")]
        [DataType(DataType.Password)]
        public string NewPassword { get; set; }

        [Required]
        [DisplayName("Confirm New Password")]
        [DataType(DataType.Password)]
        public string ConfirmNewPassword { get; set; }

        public bool MustChangePassword { get; set; }

        public string ReturnURL { get; set; }

        public string ErrorMessage { get; set; }
    }
}
