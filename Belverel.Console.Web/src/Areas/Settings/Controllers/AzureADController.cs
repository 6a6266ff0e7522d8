/*
 * Lets an administrator view and save the Azure AD sign-in settings, which are kept as four system
 * setting keys. The GET action reads those keys into the view model, and the POST action writes
 * the same keys back. After saving, the POST action builds an AzureADUserAuthenticationService and
 * redirects the browser to the URL it returns.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    public class AzureADController : DefaultController
    {
        public AzureADController(IServiceContainer container)
            : base(container)
        {

        }

        /// <summary>
        /// The redirect URL is always rebuilt from the current request, so any value posted in the
        /// form is overwritten.
        /// </summary>
        /// <summary>
        /// Shows the stored Azure AD settings.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Index()
        {
            // These are the same four keys that the POST action writes, so anything saved there
            // shows up here on the next visit.
            var config = Container.DataService.GetSystemSetting(new[] { SystemSettingKey.AAD, SystemSettingKey.AADClientID, SystemSettingKey.AADTenantID, SystemSettingKey.AADRedirectUrl });

            // When no redirect URL is stored, the form proposes the site's base URL plus
            // "/account/callback". That is the same value the POST action would compute for this
            // request.
            return View(new AzureADConfigurationViewModel
            {
                AAD = config.GetSetting<string>(SystemSettingKey.AAD),
                ClientID = config.GetSetting<string>(SystemSettingKey.AADClientID),
                TenantID = config.GetSetting<string>(SystemSettingKey.AADTenantID),
                RedirectUrl = config.GetSetting<string>(SystemSettingKey.AADRedirectUrl) ?? HttpContext.GetBaseUrlString() + "/account/callback"
            });
        }

        [HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Index(AzureADConfigurationViewModel model)
        {
            model.RedirectUrl = HttpContext.GetBaseUrlString() + "/account/callback";

            if (ModelState.IsValid)
            {
                // Settings are saved before the sign-in redirect, so the setup round trip reads
                // the values just entered.
                Container.DataService.SetSystemSetting(SystemSettingKey.AAD, model.AAD);
                Container.DataService.SetSystemSetting(SystemSettingKey.AADClientID, model.ClientID);
                Container.DataService.SetSystemSetting(SystemSettingKey.AADTenantID, model.TenantID);
                Container.DataService.SetSystemSetting(SystemSettingKey.AADRedirectUrl, model.RedirectUrl);

                // The service is built for this request from the container's services, after the
                // new settings are stored.
                var internalSecurityService = new AzureADUserAuthenticationService(Container.ConnectionStringService, Container.DataService, Container.LogService, Container.SecurityService);

                return new RedirectResult(internalSecurityService.GetRedirectUrl(null, "azuread-setup"));
            }

            // On invalid input nothing is saved, and the form is shown again with the redirect URL
            // already replaced.
            return View(model);
        }
    }
}
