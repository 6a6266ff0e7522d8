/*
 * Maintains the web access list, which is stored as one system setting holding semicolon-separated
 * CIDR entries. Index shows the stored entries, and the edit form adds blank rows for new ones.
 * The edit post checks each row against a pattern, saves the non-blank rows back into the setting
 * and logs the change as a security event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using Belverel.Console.Web.Controllers;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [AdminAuthorize]
    public class IPFilterController : DefaultController
    {
        private static readonly Regex CidrV4RegEx = new Regex(@"^([0-9]{1,3}\.){3}[0-9]{1,3}(\/([0-9]|[1-2][0-9]|3[0-2]))$", RegexOptions.Compiled);

        public IPFilterController(IServiceContainer container) : base(container)
        {
        }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();
            // A missing setting gives an empty list, and empty pieces are dropped, so "a;;b"
            // yields two entries.
            var values = Container.DataService.GetSystemSetting<string>(SystemSettingKey.WebACLList, null)?.Split(new[] {';'}, System.StringSplitOptions.RemoveEmptyEntries) ?? new string[] { };
            var model = new List<string>(values);

            return View(model);
        }

        public ActionResult Edit()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();
            var values = Container.DataService.GetSystemSetting<string>(SystemSettingKey.WebACLList, null)?.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries) ?? new string[] { };
            var model = new List<string>(values);

            if (model.Count == 0)
            {
                // Guess we should force an IP/32 here just in case. Don't want to lock anyone out!
                model.Add(IPAddressHelper.GetIPAddress(this.HttpContext) + "/32");
            }

            //Add 5 blank lines
            model.Add(string.Empty);
            model.Add(string.Empty);
            model.Add(string.Empty);
            model.Add(string.Empty);
            model.Add(string.Empty);

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(IList<string> model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            for (int i = 0; i < model.Count; i++)
            {
                if (!string.IsNullOrEmpty(model[i]) && !CidrV4RegEx.IsMatch(model[i]))
                {
                    // The key "[i]" matches the name the list binder gives row i, so the error
                    // shows beside that row.
                    ModelState.AddModelError($"[{i}]", "Invalid");
                }
            }

            if (ModelState.IsValid)
            {
                var list = model.Where(p => !string.IsNullOrEmpty(p)).ToArray();
                // When every row is blank the setting is stored as null, and the next edit form
                // seeds the caller's address again.
                var value = (list == null || list.Length == 0) ? null : string.Join(";", list);
                Container.DataService.SetSystemSetting(SystemSettingKey.WebACLList, value);
                Container.LogService.LogEvent(LogSeverity.Security, "IPFilter", $"IP Access Filter changed by user {HttpContextHelper.UserName}", value);
                return RedirectToAction("Index");
            }

            // On errors the posted rows are shown again as they were, without extra blank rows.
            return View(model);
        }
    }
}
