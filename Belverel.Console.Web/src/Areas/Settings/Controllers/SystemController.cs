/*
 * Edits the application-wide settings. The GET action reads each setting through a helper that
 * supplies a fallback object, fills the view model and builds the drop-down option lists. The POST
 * action writes each value back through the settings service, encrypting the SMTP password and
 * Graph client secret, then calls Update(true) and redirects. On invalid input the option lists
 * are rebuilt and the form is shown again. A separate action shows a usage report built from the
 * connection string, settings and log services.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using Belverel.Console.Web.Controllers;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    /// <summary>
    /// The class needs user rights, but every action here also carries the admin attribute.
    /// </summary>
    [UserAuthorize]
    public class SystemController : DefaultController
    {
        public SystemController(IServiceContainer container) : base(container)
        {
        }

        [AdminAuthorize]
        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Called before any GetSetting read, matching the call the POST makes after writing
            // all values.
            Container.SettingsService.Update(true);

            var model = new SettingsViewModel
            {
                AppTitle = GetSetting(SettingKey.AppTitle).Value,
                Administrator = GetSetting(SettingKey.Administrator).Value,
                DataSyncInstallPath = Container.SettingsService.DataSyncInstallPath,
                ConnectionLibraryPath = GetSetting(SettingKey.ConnectionLibraryPath).Value,

                EndOfDay = GetSetting(SettingKey.EndOfDay).Value,

                LogExpiry = GetSetting(SettingKey.LogExpiry).Value,
                LogLevel = GetSetting(SettingKey.LogLevel).Value,

                MessageQueueRetryCount = GetSetting(SettingKey.MessageQueueRetryCount).Value,
                MessageQueueTimeout = GetSetting(SettingKey.MessageQueueTimeout).Value,
                
                SMTPPassword = GetSetting(SettingKey.SMTPServerPassword).Value,
                SMTPPort = GetSetting(SettingKey.SMTPServerPort).Value,
                SMTPServer = GetSetting(SettingKey.SMTPServerName).Value,
                SMTPUsername = GetSetting(SettingKey.SMTPServerUserName).Value,
                SMTPUseSSL = GetSetting(SettingKey.SMTPUseSSL).Value,

                StartOfDay = GetSetting(SettingKey.StartOfDay).Value,

                SupportEmail = GetSetting(SettingKey.SupportEmail).Value,
                SupportPhone = GetSetting(SettingKey.SupportPhone).Value,

                MessageQueueSleep = GetSetting(SettingKey.MessageQueueThreadSleep).Value,
                BackgroundServiceLoopTimeout = GetSetting(SettingKey.BackgroundServiceLoopTimeout).Value,
                OperationLongPollTimeout = GetSetting(SettingKey.OperationLongPollTimeout).Value,

                Theme = GetSetting(SettingKey.Theme).Value,

                DefaultProjectView = GetSetting(SettingKey.DefaultProjectView).Value,

                SaveChangesets = GetSetting(SettingKey.SaveChangesets).Value,

                Locale = GetSetting(SettingKey.Locale).Value,
                Timezone = GetSetting(SettingKey.Timezone).Value,

                GraphEmailMailbox = GetSetting(SettingKey.GraphEmailMailbox).Value,
                GraphEmailTenantId = GetSetting(SettingKey.GraphEmailTenantId).Value,
                GraphEmailClientId = GetSetting(SettingKey.GraphEmailClientId).Value,

                EnableDataSyncProjectXmlEditor = GetSetting(SettingKey.EnableDataSyncProjectXmlEditor).Value
            };

            // Time zones keep the order the system returns; each option's value is the zone Id and
            // its text the display name.
            model.TimezoneList = new SelectList(TimeZoneInfo.GetSystemTimeZones().Cast<TimeZoneInfo>().Select(s => new { ID = s.Id, Name = s.DisplayName }), "ID", "Name");
            // Only installed Win32 cultures are offered, sorted by display name, with the culture
            // name such as en-GB as the stored value.
            model.LocaleList = new SelectList(CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures).Cast<CultureInfo>().OrderBy(s => s.DisplayName).Select(s => new { ID = s.Name, Name = s.DisplayName }), "ID", "Name");
            model.ThemeList = new SelectList(GetThemeOptions(), "Value", "Text");
            model.ProjectViewList = new SelectList(GetProjectViewOptions(), "Value", "Text");

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Index(SettingsViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                // These calls use the overload without a SettingType; the calls further down name
                // System or Environment explicitly.
                Container.SettingsService.SetSetting(SettingKey.AppTitle, model.AppTitle);
                Container.SettingsService.SetSetting(SettingKey.Administrator, model.Administrator);

                Container.SettingsService.SetSetting(SettingKey.EndOfDay, model.EndOfDay);

                Container.SettingsService.SetSetting(SettingKey.LogExpiry, model.LogExpiry);
                Container.SettingsService.SetSetting(SettingKey.LogLevel, model.LogLevel);

                Container.SettingsService.SetSetting(SettingKey.MessageQueueRetryCount, model.MessageQueueRetryCount);
                Container.SettingsService.SetSetting(SettingKey.MessageQueueTimeout, model.MessageQueueTimeout);

                Container.SettingsService.SetSetting(SettingKey.SMTPServerPort, model.SMTPPort);
                Container.SettingsService.SetSetting(SettingKey.SMTPServerName, model.SMTPServer);
                Container.SettingsService.SetSetting(SettingKey.SMTPServerUserName, model.SMTPUsername);
                Container.SettingsService.SetSetting(SettingKey.SMTPUseSSL, model.SMTPUseSSL);
                Container.SettingsService.SetSetting(SettingKey.StartOfDay, model.StartOfDay);

                Container.SettingsService.SetSetting(SettingKey.SupportEmail, model.SupportEmail);
                Container.SettingsService.SetSetting(SettingKey.SupportPhone, model.SupportPhone);

                Container.SettingsService.SetSetting(SettingKey.MessageQueueThreadSleep, model.MessageQueueSleep);
                Container.SettingsService.SetSetting(SettingKey.BackgroundServiceLoopTimeout, model.BackgroundServiceLoopTimeout);

                Container.SettingsService.SetSetting(SettingKey.OperationLongPollTimeout, model.OperationLongPollTimeout);

                Container.SettingsService.SetSetting(SettingKey.Theme, model.Theme);
                Container.SettingsService.SetSetting(SettingKey.DefaultProjectView, model.DefaultProjectView);
                Container.SettingsService.SetSetting(SettingKey.SaveChangesets, model.SaveChangesets);
                Container.SettingsService.SetSetting(SettingKey.Locale, model.Locale);
                Container.SettingsService.SetSetting(SettingKey.Timezone, model.Timezone);

                Container.SettingsService.SetSetting(SettingType.System, SettingKey.EnableDataSyncProjectXmlEditor, model.EnableDataSyncProjectXmlEditor);

                // An empty library path leaves the stored path unchanged rather than clearing it.
                if (!string.IsNullOrEmpty(model.ConnectionLibraryPath))
                {
                    Container.SettingsService.SetSetting(SettingType.System, SettingKey.ConnectionLibraryPath, model.ConnectionLibraryPath);
                }

                // A blank password field keeps the stored password; a filled one is encrypted by
                // the security service and stored as an Environment setting.
                if (!string.IsNullOrEmpty(model.SMTPPassword))
                {
                    Container.SettingsService.SetSetting(SettingType.Environment, SettingKey.SMTPServerPassword, Container.SecurityService.EncryptString(model.SMTPPassword));
                }

                Container.SettingsService.SetSetting(SettingType.System, SettingKey.GraphEmailMailbox, model.GraphEmailMailbox);
                Container.SettingsService.SetSetting(SettingType.System, SettingKey.GraphEmailTenantId, model.GraphEmailTenantId);
                Container.SettingsService.SetSetting(SettingType.System, SettingKey.GraphEmailClientId, model.GraphEmailClientId);
                // Same rule as the SMTP password: a blank field keeps the existing secret.
                if (!string.IsNullOrEmpty(model.GraphEmailClientSecret))
                {
                    Container.SettingsService.SetSetting(SettingType.Environment, SettingKey.GraphEmailClientSecret, Container.SecurityService.EncryptString(model.GraphEmailClientSecret));
                }

                // Stored as the bool's text, "True" or "False".
                Container.SettingsService.SetSetting(SettingType.System, SettingKey.UseGraphEmail, model.UseGraphEmail.ToString());

                // Runs after every write, just before the redirect to the settings page.
                Container.SettingsService.Update(true);

                return new RedirectResult(NavigateHelper.ToSystemSettings);
            }

            // The posted model carries only the chosen values, so all four option lists are
            // rebuilt before the form is shown again.
            model.TimezoneList = new SelectList(TimeZoneInfo.GetSystemTimeZones().Cast<TimeZoneInfo>().Select(s => new { ID = s.Id, Name = s.DisplayName }), "ID", "Name");
            model.LocaleList = new SelectList(CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures).Cast<CultureInfo>().OrderBy(s => s.DisplayName).Select(s => new { ID = s.Name, Name = s.DisplayName }), "ID", "Name");
            model.ThemeList = new SelectList(GetThemeOptions(), "Value", "Text");
            model.ProjectViewList = new SelectList(GetProjectViewOptions(), "Value", "Text");

            return View(model);
        }

        /// <summary>
        /// Looks a setting up by the enum member's name, e.g. SettingKey.AppTitle becomes
        /// "AppTitle".
        /// </summary>
        private Setting GetSetting(SettingKey key)
        {
            return GetSetting(key.ToString());
        }

        private Setting GetSetting(string key)
        {
            // The fallback object passed here has the key as its name, the User type and a null
            // Value; Index reads .Value directly from whatever comes back.
            return Container.SettingsService.GetSettingObject(key, new Setting { Name = key, Type = SettingType.User, Value = null});
        }

        private IEnumerable<SelectListItem> GetThemeOptions()
        {
            var list = new List<SelectListItem>();

            // The first option has an empty value and stands for the default theme.
            list.Add(new SelectListItem() { Text = "[Default]", Value = string.Empty });

            var info = new DirectoryInfo(Server.MapPath("~/Content/Theme"));

            // Each .css file in ~/Content/Theme becomes an option whose text and value are its
            // name without extension, e.g. dark.css gives dark; the order is whatever GetFiles
            // returns.
            foreach (var file in info.GetFiles("*.css"))
            {
                list.Add(new SelectListItem() { Text = Path.GetFileNameWithoutExtension(file.Name), Value = Path.GetFileNameWithoutExtension(file.Name) });
            }

            return list;
        }

        /// <summary>
        /// A fixed pair of options whose values, List and Card, are what the POST stores as the
        /// default project view.
        /// </summary>
        private IEnumerable<SelectListItem> GetProjectViewOptions()
        {
            return new List<SelectListItem>()
            {
                new SelectListItem() { Text = "List", Value = "List" },
                new SelectListItem() { Text = "Card", Value = "Card" }
            };
        }

        [AdminAuthorize]
        public ActionResult UsageReport()
        {
            // A new report service is built on each request from three of the container's
            // services.
            var reportService = new UsageReportService(Container.ConnectionStringService, Container.SettingsService, Container.LogService);
            var usageReport = reportService.GetUsageReport();

            return View(usageReport);
        }
    }
}
