using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The Azure AD sign-in settings.
    /// </summary>
    public class AzureADConfigurationViewModel
    {
        [Required]
        [DisplayName("Azure AD Instance")]
        public string AAD { get; set; }

        [Required]
        [DisplayName("Client ID")]
        public string ClientID { get; set; }

        [Required]
        [DisplayName("Tenant ID")]
        public string TenantID { get; set; }

        [DisplayName("Redirect Url")]
        public string RedirectUrl { get; set; }
    }
}
