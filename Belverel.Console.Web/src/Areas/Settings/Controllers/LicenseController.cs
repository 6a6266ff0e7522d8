/*
 * Shows and replaces the product licence. The entered key is upper-cased and trimmed, and a client
 * ID is derived from it and the database connection string. The licence is then either read from
 * an uploaded file and validated, or downloaded. A licence that is valid for that client ID has
 * its key, client ID and document written to three system settings before the redirect to the
 * licence page.
 */
using System.IO;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using Belverel.Console.Web.Controllers;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [AdminAuthorize]
    public class LicenseController : DefaultController
    {
        public LicenseController(IServiceContainer container) : base(container)
        {
        }

        /// <summary>
        /// Shows the stored licence, if any, with the key form.
        /// </summary>
        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            var license = LicenseValidator.GetLicense(Container.ConnectionStringService, Container.DataService);

            // With no stored licence every field is null, so the form starts empty.
            return View(new LicenseViewModel { LicenseKey = license?.LicenseKey, ClientID = license?.ClientID, License = license });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(LicenseViewModel model, bool upload)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                model.LicenseKey = model.LicenseKey.ToUpperInvariant().Trim();
                model.ClientID = LicenseValidator.LicenseGetClientID(model.LicenseKey, Container.ConnectionStringService.DBConnectionString);

                if (upload)
                {
                    if (Request.Files.Count > 0)
                    {
                        // Only the first posted file is read, as text, into the model's document.
                        using (var sr = new StreamReader(Request.Files[0].InputStream))
                        {
                            model.Document = sr.ReadToEnd();
                        }

                        var license = LicenseValidator.Validate(model.ToLicense(), Container.ConnectionStringService.DBConnectionString);

                        if (license != null && license.IsValid(model.ClientID))
                        {
                            Container.DataService.SetSystemSetting(SystemSettingKey.LicenseKey, license.LicenseKey);
                            Container.DataService.SetSystemSetting(SystemSettingKey.LicenseClientID, license.ClientID);
                            Container.DataService.SetSystemSetting(SystemSettingKey.LicenseDocument, license.Document);

                            return new RedirectResult(NavigateHelper.ToLicenses);
                        }
                    }

                    // Reached when no file was sent or the file did not validate; the form comes
                    // back in upload mode without the key error message.
                    model.UploadView = upload;
                    return View(model);
                }
                else
                {
                    // Without the upload flag the licence is fetched for the entered key; a failed
                    // or invalid result falls through to the error below.
                    var license = LicenseValidator.TryDownloadLicense(model.ToLicense());

                    if (license != null && license.IsValid(model.ClientID))
                    {
                        Container.DataService.SetSystemSetting(SystemSettingKey.LicenseKey, license.LicenseKey);
                        Container.DataService.SetSystemSetting(SystemSettingKey.LicenseClientID, license.ClientID);
                        Container.DataService.SetSystemSetting(SystemSettingKey.LicenseDocument, license.Document);

                        return new RedirectResult(NavigateHelper.ToLicenses);
                    }
                }
            }

            // Also reached when the model state is invalid, before any normalisation or lookup.
            ModelState.AddModelError("LicenseKey", "License Key is not valid.");
            return View(model);
        }
    }
}
