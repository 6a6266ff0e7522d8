/*
 * Lists, edits and deletes application settings through Container.SettingsService, limited to the
 * Public, Private, PrivateConnectionString and PrivateEncrypted types. Settings of any other type
 * are not listed, and Edit and Delete leave them alone. On save, the posted visibility number
 * picks the setting type and how the value is transformed before it is stored.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System.Linq;
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [UserAuthorize]
    public class UserSettingsController : DefaultController
    {
        public UserSettingsController(IServiceContainer container) : base (container) { }
        
        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            Container.SettingsService.Update(true);

            // Only the four editable types are listed, sorted by name.
            var view = Container.SettingsService.GetSettings().Where(w => w.Type == SettingType.Public ||  w.Type == SettingType.Private ||  w.Type == SettingType.PrivateConnectionString ||  w.Type == SettingType.PrivateEncrypted).OrderBy(o=> o.Name).Select(p => new SettingViewModel(p));

            return View(view);
        }

        [AdminAuthorize]
        public ActionResult Edit(string id)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            // An unknown id yields a new Public setting with that name, so the same dialog can
            // create a setting.
            var vm = new SettingViewModel(Container.SettingsService.GetSettingObject(id, new Setting() {Name = id, Type = SettingType.Public}));

            // A setting of any other type is not editable here and sends the user back to the
            // settings list.
            if (vm.Type == SettingType.Public || vm.Type == SettingType.Private || vm.Type == SettingType.PrivateConnectionString || vm.Type == SettingType.PrivateEncrypted)
                return PartialView(vm);

            return new RedirectResult(NavigateHelper.ToUserSettings);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Edit(SettingViewModel model, int visibility)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            if (ModelState.IsValid)
            {
                // visibility 0 to 3 picks Public, Private, PrivateConnectionString or
                // PrivateEncrypted; any other number saves nothing but still redirects.
                switch (visibility)
                {
                    case 0:
                        Container.SettingsService.SetSetting(SettingType.Public, model.Name, model.Description, model.Value);
                        break;
                    case 1:
                        Container.SettingsService.SetSetting(SettingType.Private, model.Name, model.Description, model.Value);
                        break;
                    case 2:
                        // The stored value is the SafeConnectionString produced by
                        // SecureSqlConnectionString from the typed value, not the typed text
                        // itself.
                        var connectionString = new SecureSqlConnectionString(Container.SecurityService, model.Value);
                        Container.SettingsService.SetSetting(SettingType.PrivateConnectionString, model.Name, model.Description, connectionString.SafeConnectionString);
                        break;
                    case 3:
                        // The stored value is the output of the security service's EncryptString,
                        // not the typed text.
                        var password = Container.SecurityService.EncryptString(model.Value);
                        Container.SettingsService.SetSetting(SettingType.PrivateEncrypted, model.Name, model.Description, password);
                        break;
                }
                
                return new RedirectResult(NavigateHelper.ToUserSettings);
            }

            // Invalid input re-renders the view with the posted model instead of redirecting.
            return View(model);
        }

        [HttpPost]
        [AdminAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(string id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            if (delete)
            {
                // The null default means an unknown id yields null, so nothing is deleted.
                var setting = Container.SettingsService.GetSettingObject(id, null);

                if (setting != null)
                {
                    if (setting.Type == SettingType.Public || setting.Type == SettingType.Private || setting.Type == SettingType.PrivateEncrypted || setting.Type == SettingType.PrivateConnectionString)
                    {
                        Container.SettingsService.DeleteSetting(setting);
                    }
                }

            }

            return new RedirectResult(NavigateHelper.ToUserSettings);
        }
    }
}
