/*
 * Collects a user name, an optional domain and a password for a project. The Compare rule fails
 * validation unless ConfirmPassword equals Password. Every entered field is capped at 255
 * characters, while ProjectID and Name carry no rules.
 */
using System.ComponentModel.DataAnnotations;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectCredentialViewModel
    {
        public int ProjectID { get; set; }

        public string Name { get; set; }

        [Required]
        [StringLength(255)]
        [Display(Name = "Username")]
        public string UserName { get; set; }

        [StringLength(255)]
        [Display(Name = "Domain")]
        public string Domain { get; set; }

        [Required]
        [StringLength(255)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        [Required]
        [StringLength(255)]
        [DataType(DataType.Password)]
        [Display(Name = "Confirm Password")]
        [Compare("Password")]
        public string ConfirmPassword { get; set; }
    }
}
