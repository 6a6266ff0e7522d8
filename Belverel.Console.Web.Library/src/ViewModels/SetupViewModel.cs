/*
 * Holds the data for the setup page: the chosen auth mode, user type, locale and timezone, the
 * database connection and permission status, the admin credentials for forms login, and the select
 * lists the view binds to. Besides auto-properties it has one derived flag. It also has a static
 * factory for the auth-mode dropdown, whose choices depend on whether forms authentication is
 * enabled.
 */
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Entities;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class SetupViewModel
    {
        public AuthMode AuthMode { get; set; }

        public UserType UserType { get; set; }

        public SelectList TimezoneList { get; set; }

        public SelectList LocaleList { get; set; }

        public SelectList UserTypeList { get; set; }

        public SelectList AuthModeList { get; set; }

        public string Locale { get; set; }

        public string Timezone { get; set; }

        public string DatabaseConnectionString { get; set; }

        public int DatabaseTables { get; set; }

        public bool DatabaseConnectionStringIsSet { get; set; }

        public bool DatabaseCreateTablePermission { get; set; }

        public bool DatabaseConfigured { get; set; }

        public bool DatabaseExists { get; set; }

        public string DatabaseUser { get; set; }

        public string DatabaseName { get; set; }

        public string ServerName { get; set; }

        public bool IsAuthenticated { get; set; }

        public string Identity { get; set; }

        public string SchemaVersion { get; set; }

        public string DataSyncInstallPath { get; set; }

        public string ErrorMessage { get; set; }

        public bool FormsAuthenticationEnabled { get; set; }

        public bool WindowsAuthenticationEnabled { get; set; }

        public string FormsAdminUsername { get; set; }
        public string FormsAdminPassword { get; set; }
        public string FormsAdminConfirmPassword { get; set; }

        /// <summary>
        /// True when forms authentication is on, or when Windows authentication is on and the user
        /// is authenticated. For example, Windows enabled with IsAuthenticated false gives false.
        /// </summary>
        public bool IsSiteAuthenticationChecked => FormsAuthenticationEnabled || (WindowsAuthenticationEnabled && IsAuthenticated);

        public string LicenseKey { get; set; }

        /// <summary>
        /// With forms authentication enabled, the list offers Windows and Internal accounts;
        /// otherwise it offers only Windows Integrated. Item values are the enum names, so a posted
        /// value binds back to AuthMode by name.
        /// </summary>
        public static SelectList GetAuthModeList(bool formsAuthenticationEnabled)
        {
            return formsAuthenticationEnabled ? new SelectList(new[]
            {
                new SelectListItem { Text = "Windows Accounts", Value = AuthMode.Windows.ToString()},
                new SelectListItem { Text = "Internal Accounts", Value = AuthMode.Internal.ToString()}
            }, "Value", "Text") :
            new SelectList(new[]
            {
                new SelectListItem { Text = "Windows Integrated", Value = AuthMode.WindowsIntegrated.ToString()}
            }, "Value", "Text");
        }
    }
}
