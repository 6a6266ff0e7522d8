/*
 * Runs first-time installation, schema upgrades and per-host agent registration for the web
 * console from one MVC controller. Index GET and POST both call ApplyModel to fill the setup form
 * from the connection string, the site's authentication mode and a live probe of the database. A
 * valid POST with setup set calls Setup, which runs setup.sql batch by batch and then inserts
 * system settings, configuration rows, the first admin user and default triggers. Upgrade picks
 * one script from the posted schema level and either returns its text or runs it. Config adds
 * agent service rows and an agent user for a host, then redirects back with the results as query
 * parameters.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Security;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// Upgrade and Config carry AdminAuthorize. Index has no such attribute and instead redirects
    /// home once SettingsService reports the instance as configured, so the install form cannot run
    /// a second time over a configured database.
    /// </summary>
    public class SetupController : Controller
    {

        /// <summary>
        /// Created with the controller. Every action reads its settings, data and connection string
        /// services from this one container, and every DynamicModels call is given its
        /// ConnectionStringService.
        /// </summary>
        protected readonly IServiceContainer Container = new ServiceContainer();

        public SetupController()
        {
            // Set in the constructor so that every view this controller renders has the
            // application title.
            ViewBag.AppTitle = Resources.Resources.ApplicationName;
        }

        public ActionResult Index()
        {
            if (Container.SettingsService.IsConfigured)
            {
                return new RedirectResult(NavigateHelper.ToHome);
            }

            // A user already signed in under forms authentication is signed out and sent home
            // instead of being shown the install form.
            if (Request.IsAuthenticated && HttpContextHelper.AuthenticationMode() == AuthenticationMode.Forms)
            {
                FormsAuthentication.SignOut();
                return new RedirectResult(NavigateHelper.ToHome);
            }

            // DatabaseTables starts at -1 and DatabaseExists at false. ApplyModel replaces them
            // only when its database probe succeeds, so -1 remains when no connection string is
            // set or when the probe throws a DbException.
            var viewModel = new SetupViewModel
            {
                Locale = System.Globalization.CultureInfo.CurrentCulture.Name,
                Timezone = TimeZoneInfo.Local.Id,
                DatabaseExists = false,
                DatabaseTables = -1
            };

            // ApplyModel must run before AuthMode is chosen below, because it sets
            // FormsAuthenticationEnabled from the site's authentication mode.
            ApplyModel(viewModel);

            // Preselects Forms when the site uses forms authentication and Windows otherwise.
            viewModel.AuthMode = viewModel.FormsAuthenticationEnabled ? AuthMode.Forms : AuthMode.Windows;

            return View(viewModel);
        }

        /// <summary>
        /// The setup flag separates a real install submit from a post that only re-renders the
        /// form. Validation and installation run only when it is true. Otherwise the model is
        /// refreshed by ApplyModel and shown again.
        /// </summary>
        [HttpPost]
        public ActionResult Index(SetupViewModel model, bool setup)
        {
            if (Container.SettingsService.IsConfigured)
            {
                return new RedirectResult(NavigateHelper.ToHome);
            }

            // ApplyModel overwrites the environment fields and rebuilds the select lists.
            // Validation, Setup and the re-rendered view therefore see server values rather than
            // posted ones.
            ApplyModel(model);

            if (setup)
            {
                // Forms mode needs only a username here, and Setup stores no password for a Forms
                // admin. Local mode below needs a username, a password and a matching
                // confirmation.
                if (model.FormsAuthenticationEnabled && string.IsNullOrWhiteSpace(model.FormsAdminUsername))
                {
                    ModelState.AddModelError("FormsAdminUsername", "Invalid Username");
                }

                if (model.AuthMode == AuthMode.Local)
                {
                    if (string.IsNullOrWhiteSpace(model.FormsAdminUsername))
                    {
                        ModelState.AddModelError("FormsAdminUsername", "Invalid Username");
                    }

                    if (string.IsNullOrWhiteSpace(model.FormsAdminPassword))
                    {
                        ModelState.AddModelError("FormsAdminPassword", "Invalid Password");
                    }

                    if (string.IsNullOrWhiteSpace(model.FormsAdminConfirmPassword))
                    {
                        ModelState.AddModelError("FormsAdminConfirmPassword", "Invalid Password");
                    }
                    // string.Equals here is ordinal and case-sensitive, and two nulls compare
                    // equal. Two empty fields therefore pass this check, but they have already
                    // failed the whitespace checks above.
                    if (!string.Equals(model.FormsAdminPassword, model.FormsAdminConfirmPassword))
                    {
                        ModelState.AddModelError("FormsAdminConfirmPassword", "Password Mismatch");
                    }

                }
            }

            // ModelState.IsValid also includes model binding errors, so a badly bound post blocks
            // installation even when the checks above pass.
            if (ModelState.IsValid && setup)
            {
                // This one GUID is stored twice by Setup: as the InstanceId system setting and as
                // the InstanceId configuration row.
                var instanceid = Guid.NewGuid().ToString();

                // Under Windows authentication the admin is the current Windows identity and any
                // typed username is ignored. Otherwise the admin is the Forms username. Setup uses
                // Identity as the Windows admin's name, as the SupportEmail default and as
                // UpdatedBy on every default trigger.
                model.Identity = model.WindowsAuthenticationEnabled ? Thread.CurrentPrincipal.Identity.Name : model.FormsAdminUsername;

                // No exception is caught here, so a failing batch or insert in Setup propagates
                // out of the action after the earlier steps have already run.
                Setup(model, instanceid);

                return new RedirectResult(NavigateHelper.ToHome);
            }

            return View(model);
        }

        /// <summary>
        /// Compares the stored schema version with SchemaVersion.Version and checks whether the
        /// connected login may create tables. When the instance is unconfigured, CurrentSchemaLevel
        /// is the literal NOT_SET, which makes MigrationRequired true for any other required
        /// version.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Upgrade()
        {

            var viewModel = new SetupUpgradeViewModel
            {
                RequiredSchemaLevel = SchemaVersion.Version,
                CurrentSchemaLevel = (Container.SettingsService.IsConfigured)
                    ? Container.SettingsService.GetSetting<string>(SettingKey.SchemaVersion)
                    : "NOT_SET"
            };

            if (Thread.CurrentPrincipal.Identity != null)
            {
                viewModel.IsAuthenticated = Thread.CurrentPrincipal.Identity.IsAuthenticated;
                viewModel.Identity = Thread.CurrentPrincipal.Identity.Name;
            }

            // This is a plain string comparison, so "3.0" against "3.00" also counts as a required
            // migration.
            viewModel.MigrationRequired = !viewModel.RequiredSchemaLevel.Equals(viewModel.CurrentSchemaLevel);

            viewModel.DatabaseConnectionString = Container.ConnectionStringService.DBConnectionString;
            viewModel.DatabaseConnectionStringIsSet = string.IsNullOrEmpty(viewModel.DatabaseConnectionString) == false;

            if (viewModel.DatabaseConnectionStringIsSet)
            {
                // Keys are compared ignoring case, so "data source" in the connection string still
                // matches the lookups below.
                var parts = GetConnectionStringAsDictionary(viewModel.DatabaseConnectionString);

                if (parts.ContainsKey("Data Source"))
                {
                    // Only this exact LocalDB instance name fills the server, database and user
                    // fields. Unlike ApplyModel, this action does not query the server for them,
                    // so for any other server they stay unset.
                    if (parts["Data Source"] != null && parts["Data Source"].Equals("(LocalDb)\\MSSQLLocalDB", StringComparison.OrdinalIgnoreCase))
                    {
                        viewModel.IsLocalDb = true;
                        viewModel.ServerName = parts["Data Source"];
                        // AttachDbFilename is preferred over Initial Catalog. If neither key is
                        // present, the dictionary indexer throws KeyNotFoundException.
                        viewModel.DatabaseName = parts.ContainsKey("AttachDbFilename") ? parts["AttachDbFilename"] : parts["Initial Catalog"];
                        viewModel.DatabaseUser = $"{Environment.UserDomainName}\\{Environment.UserName}";
                    }
                }

                // Check Create DB Permissions
                viewModel.DatabaseCreateTablePermission = Convert.ToBoolean(DynamicModels.Any(Container.ConnectionStringService).Scalar("SELECT HAS_PERMS_BY_NAME(db_name(), 'DATABASE', 'CREATE TABLE')"));

                // Test if DB_Owner
                if (viewModel.DatabaseCreateTablePermission == false)
                {
                    // The db_owner query runs only when the CREATE TABLE check returned false.
                    // Either query returning true sets the flag.
                    viewModel.DatabaseCreateTablePermission = Convert.ToBoolean(DynamicModels.Any(Container.ConnectionStringService).Scalar("SELECT IS_ROLEMEMBER ('db_owner')"));
                }

                // Reached only when both permission queries returned without throwing, because
                // nothing in this action catches their exceptions.
                viewModel.DatabaseExists = true;
            }

            return View(viewModel);
        }


        /// <summary>
        /// Applies one script chosen by the posted CurrentSchemaLevel. A level not listed leaves
        /// the script name empty and just re-renders the view. When both flags are set, script wins
        /// and returns the script text as plain text without running it.
        /// </summary>
        [HttpPost]
        [AdminAuthorize]
        public ActionResult Upgrade(SetupUpgradeViewModel model, bool upgrade, bool script)
        {
            var upgradeScriptFile = string.Empty;

            // Most levels map to a script named after themselves, for example 2.14 to
            // upgrade-2-14.sql. The exceptions are 2.19, which maps to upgrade-3-0.sql, and 3.0,
            // which maps to upgrade-3-1.sql.
            switch (model.CurrentSchemaLevel)
            {
                case "2.14":
                    upgradeScriptFile = "upgrade-2-14.sql";
                    break;
                case "2.15":
                    upgradeScriptFile = "upgrade-2-15.sql";
                    break;
                case "2.16":
                    upgradeScriptFile = "upgrade-2-16.sql";
                    break;
                case "2.17":
                    upgradeScriptFile = "upgrade-2-17.sql";
                    break;
                case "2.18":
                    upgradeScriptFile = "upgrade-2-18.sql";
                    break;
                case "2.19":
                    upgradeScriptFile = "upgrade-3-0.sql";
                    break;
                case "3.0":
                    upgradeScriptFile = "upgrade-3-1.sql";
                    break;
            }

            if (string.IsNullOrEmpty(upgradeScriptFile) == false)
            {
                if (script)
                {
                    // The file name comes only from the switch above, never directly from the
                    // request. Server.MapPath resolves it under the site's Views/Setup folder.
                    return new ContentResult { ContentType = "text/plain", Content = System.IO.File.ReadAllText(Server.MapPath("~/Views/Setup/" + upgradeScriptFile)) };
                }

                if (upgrade)
                {
                    // Splits the script on lines holding only GO, in any case and with optional
                    // trailing whitespace, because GO is a batch separator and not a statement the
                    // server runs. GO must follow a newline, so a GO on the very first line is not
                    // split off. For example, text ending in "\nGO\r\n" splits at "\nGO\r", and
                    // the leftover "\n" is skipped as blank.
                    foreach (var cmd in Regex.Split(System.IO.File.ReadAllText(Server.MapPath("~/Views/Setup/" + upgradeScriptFile)), @"\nGO\s*?\r|\nGO\s*?\n|\nGO\s*?\z", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (!string.IsNullOrWhiteSpace(cmd))
                        {
                            DynamicModels.Any(Container.ConnectionStringService).Execute(cmd);
                        }
                    }

                    // Only the 2.19 step also inserts the InstanceId, AuthMode and SharedKey
                    // system settings. AuthMode is Forms or Windows, taken from the site's
                    // authentication mode rather than from any posted value.
                    if (model.CurrentSchemaLevel == "2.19")
                    {
                        SystemAdd(SystemSettingKey.InstanceId, Guid.NewGuid().ToString());
                        SystemAdd(SystemSettingKey.AuthMode, (HttpContextHelper.AuthenticationMode() == AuthenticationMode.Forms) ? AuthMode.Forms.ToString() : AuthMode.Windows.ToString());
                        // A newly constructed HMACSHA256 generates a random 64-byte key, and its
                        // Base64 text becomes the shared key.
                        SystemAdd(SystemSettingKey.SharedKey, Convert.ToBase64String(new HMACSHA256().Key));
                    }

                    Container.SettingsService.Update(true);

                    return new RedirectResult(NavigateHelper.ToHome);
                }
            }

            return View(model);
        }

        /// <summary>
        /// Entry point for registering an agent host. An unconfigured instance is sent to setup. A
        /// host that already has service rows goes straight back to redirectUrl with config,
        /// services, operation, state and target as query parameters. Only a host with no rows gets
        /// the registration form.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Config(string hostname, string username, string licenseKey, string operation, string state, string redirectUrl)
        {
            var isConfigured = Container.SettingsService.IsConfigured;
            // The count is 0 when the instance is unconfigured, so no service query runs before
            // setup.
            var serviceCount = isConfigured ? Container.DataService.ServicesGetList(hostname).Count() : 0;

            if (isConfigured == false)
            {
                return new RedirectResult(NavigateHelper.ToSetup);
            }

            // isConfigured is always true here because of the redirect above, so only serviceCount
            // decides.
            if (isConfigured && serviceCount == 0)
            {
                var viewModel = new SetupConfigViewModel
                {
                    AuthMode = Container.DataService.GetSystemSetting(SystemSettingKey.AuthMode, AuthMode.Windows),
                    Hostname = hostname,
                    RedirectUrl = redirectUrl,
                    Username = username,
                    LicenseKey = licenseKey,
                    Operation = operation,
                    State = state
                };
                if (viewModel.AuthMode == AuthMode.Local || viewModel.AuthMode == AuthMode.HMAC)
                {
                    // Local and HMAC agents get a generated name: Agent_ followed by the GUID's
                    // hash code in lowercase hex. It has at least four digits, and a negative hash
                    // code prints as eight.
                    viewModel.Username = "Agent_" + Guid.NewGuid().GetHashCode().ToString("x4");
                }

                return View(viewModel);
            }

            // ToUrl keeps only the scheme, authority and path of redirectUrl, drops any existing
            // query or fragment, and leaves out parameters whose values are null or empty.
            return new RedirectResult(ToUrl(redirectUrl, new Dictionary<string, string>
            {
                { "config", isConfigured.ToString()},
                { "services", serviceCount.ToString()},
                { "operation", operation},
                { "state", state },
                { "target", HttpContext.GetBaseUrlString()}
            }));
        }

        /// <summary>
        /// Validation runs in two passes. The field rules below are added only when binding
        /// succeeded, and the inserts run only if ModelState is still valid after them.
        /// </summary>
        [AdminAuthorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Config(SetupConfigViewModel model)
        {
            if (ModelState.IsValid)
            {
                // Forms, Local and HMAC need a username here. The Windows username is not checked.
                if ((model.AuthMode == AuthMode.Forms) || (model.AuthMode == AuthMode.Local) || (model.AuthMode == AuthMode.HMAC))
                {
                    if (string.IsNullOrEmpty(model.Username))
                    {
                        ModelState.AddModelError("Username", "Username is Required");
                    }
                }
                Uri redirectUri;
                if (!Uri.TryCreate(model.RedirectUrl, UriKind.Absolute, out redirectUri) || !(redirectUri.IsLoopback || string.Equals(redirectUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase)))
                {
                    ModelState.AddModelError("RedirectUrl", "Invalid Redirect Url");
                }
                // Only Forms takes a password from the form. Local and HMAC get a random one
                // below, and Windows gets none.
                if (model.AuthMode == AuthMode.Forms)
                {
                    if (string.IsNullOrEmpty(model.Password))
                    {
                        ModelState.AddModelError("Password", "Password is Required");
                    }
                    if (string.IsNullOrEmpty(model.ConfirmPassword))
                    {
                        ModelState.AddModelError("ConfirmPassword", "ConfirmPassword is Required");
                    }
                    if (!string.Equals(model.Password, model.ConfirmPassword))
                    {
                        ModelState.AddModelError("Password", "Password and Confirm Password must match.");
                        ModelState.AddModelError("ConfirmPassword", "Password and Confirm Password must match.");
                    }
                }
            }

            if (ModelState.IsValid)
            {

                // Adds five identical Agent Service rows for the host, then one maintenance
                // service row. Nothing checks for existing rows, so each successful submit adds
                // six more.
                for (var i = 0; i < 5; i++)
                {
                    DynamicModels.ServiceModel(Container.ConnectionStringService).Insert(new
                    {
                        Hostname = model.Hostname,
                        Name = "Agent Service",
                        UpdateTimeStamp = 0,
                        Type = "Belverel.Console.Services.AgentService, Belverel.Console.Services"
                    });
                }

                DynamicModels.ServiceModel(Container.ConnectionStringService).Insert(new
                {
                    Hostname = model.Hostname,
                    Name = "Agent Maintenance Service",
                    UpdateTimeStamp = 0,
                    Type = "Belverel.Console.Services.AgentMaintenanceService, Belverel.Console.Services"
                });


                if (model.AuthMode == AuthMode.Windows)
                {
                    // The user row is inserted only when no row with this LogonName exists, so
                    // registering a second host under the same name reuses the user. Operation is
                    // set either way.
                    if (DynamicModels.UserModel(Container.ConnectionStringService).All(where: "LogonName=@0", args: model.Username).Count() == 0)
                    {
                        DynamicModels.UserModel(Container.ConnectionStringService).Insert(new
                        {
                            Name = model.Username,
                            LogonName = model.Username,
                            Role = Convert.ToInt32(UserRole.AdminRole),
                            IsActive = 1,
                            CreateTime = DateTime.UtcNow,
                            LastTime = DateTime.UtcNow
                        });
                    }

                    model.Operation = "install_service_windows";
                }

                if ((model.AuthMode == AuthMode.HMAC) || (model.AuthMode == AuthMode.Local))
                {
                    // A new 24-character password is generated on every submit. Its hash is stored
                    // only when the user row is created, while the plain value travels back in the
                    // redirect's password parameter.
                    model.Password = GetRandomString(24);

                    if (DynamicModels.UserModel(Container.ConnectionStringService).All(where: "LogonName=@0", args: model.Username).Count() == 0)
                    {
                        DynamicModels.UserModel(Container.ConnectionStringService).Insert(new
                        {
                            Name = model.Username,
                            LogonName = model.Username,
                            Password = Crypto.HashPassword(model.Password),
                            Type = 3,
                            Role = Convert.ToInt32(UserRole.AdminRole),
                            Options = Convert.ToInt32(UserOptions.None),
                            IsActive = 1,
                            CreateTime = DateTime.UtcNow,
                            LastTime = DateTime.UtcNow
                        });
                    }

                    // Local, HMAC and Forms all report install_service_forms and Windows reports
                    // install_service_windows. The caller receives this as the operation
                    // parameter.
                    model.Operation = "install_service_forms";
                }

                if (model.AuthMode == AuthMode.Forms)
                {
                    if (DynamicModels.UserModel(Container.ConnectionStringService).All(where: "LogonName=@0", args: model.Username).Count() == 0)
                    {
                        DynamicModels.UserModel(Container.ConnectionStringService).Insert(new
                        {
                            Name = model.Username,
                            LogonName = model.Username,
                            Type = 4,
                            Role = Convert.ToInt32(UserRole.AdminRole),
                            Options = 0,
                            IsActive = 1,
                            CreateTime = DateTime.UtcNow,
                            LastTime = DateTime.UtcNow
                        });
                    }

                    model.Operation = "install_service_forms";
                }


                // The license key is optional. When present, the client id comes from
                // LicenseGetClientID using the key and connection string. The three license
                // settings are stored only if a license downloads and IsValid accepts it for that
                // client id. A null or rejected license stores nothing, and the redirect still
                // happens.
                if (string.IsNullOrEmpty(model.LicenseKey) == false)
                {

                    // Upper-cases and then trims, so " ab-12 " becomes "AB-12".
                    model.LicenseKey = model.LicenseKey.ToUpperInvariant().Trim();
                    model.ClientID = LicenseValidator.LicenseGetClientID(model.LicenseKey, Container.ConnectionStringService.DBConnectionString);

                    var license = LicenseValidator.TryDownloadLicense(new License
                    {
                        LicenseKey = model.LicenseKey,
                        ClientID = model.ClientID
                    });

                    if (license != null)
                    {
                        if (license.IsValid(model.ClientID))
                        {
                            Container.DataService.SetSystemSetting(SystemSettingKey.LicenseKey, license.LicenseKey);
                            Container.DataService.SetSystemSetting(SystemSettingKey.LicenseClientId, license.ClientID);
                            Container.DataService.SetSystemSetting(SystemSettingKey.LicenseDocument, license.Document);
                        }
                    }
                }

                // Recomputed after the inserts so the redirect reports the host's new service
                // count.
                var isConfigured = Container.SettingsService.IsConfigured;
                var serviceCount = isConfigured ? Container.DataService.ServicesGetList(model.Hostname).Count() : 0;

                // Unlike the GET redirect, this one also carries username and password. ToUrl
                // omits empty values, so a Windows registration with no posted password sends
                // none.
                return new RedirectResult(
                    ToUrl(model.RedirectUrl, new Dictionary<string, string>
                    {
                        { "config", isConfigured.ToString()},
                        { "services", serviceCount.ToString()},
                        { "operation", model.Operation},
                        { "state", model.State },
                        { "username", model.Username },
                        { "password", model.Password },
                        { "target", HttpContext.GetBaseUrlString()}
                    }));
            }

            // Reached on validation failure. The view is rendered from the posted model with the
            // errors added above.
            return View(model);
        }

        /// <summary>
        /// Fills the server-side parts of SetupViewModel: the authentication flags, the select
        /// lists, the current Windows identity, the connection details and a live probe of the
        /// database. When the probe query succeeds, its server, user and database values replace
        /// the LocalDB values set just before it.
        /// </summary>
        private void ApplyModel(SetupViewModel model)
        {
            model.DataSyncInstallPath = Container.ConnectionStringService.DataSyncInstallPath;
            model.FormsAuthenticationEnabled = HttpContextHelper.AuthenticationMode() == AuthenticationMode.Forms;
            model.WindowsAuthenticationEnabled = HttpContextHelper.AuthenticationMode() == AuthenticationMode.Windows;

            // Time zones keep the system's order, and cultures are sorted by display name. Both
            // lists use the id as the value and the display name as the text.
            model.TimezoneList = new SelectList(TimeZoneInfo.GetSystemTimeZones().Cast<TimeZoneInfo>().Select(s => new { ID = s.Id, Name = s.DisplayName }), "ID", "Name");
            model.LocaleList = new SelectList(CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures).Cast<CultureInfo>().OrderBy(s => s.DisplayName).Select(s => new { ID = s.Name, Name = s.DisplayName }), "ID", "Name");
            model.UserTypeList = UserViewModel.GetUserTypeList(Container.UserAuthenticationService.GetSupporttedUserTypes());

            // Which authentication modes are offered depends on whether forms authentication is
            // active.
            model.AuthModeList = SetupViewModel.GetAuthModeList(model.FormsAuthenticationEnabled);

            // The identity is read only under Windows authentication. Under Forms, Index POST sets
            // Identity from FormsAdminUsername instead.
            if ((model.WindowsAuthenticationEnabled) && (Thread.CurrentPrincipal.Identity != null))
            {
                model.IsAuthenticated = Thread.CurrentPrincipal.Identity.IsAuthenticated;
                model.Identity = Thread.CurrentPrincipal.Identity.Name;
            }

            model.DatabaseConnectionString = Container.ConnectionStringService.DBConnectionString;
            model.DatabaseConnectionStringIsSet = string.IsNullOrEmpty(Container.ConnectionStringService.DBConnectionString) == false;

            if (model.DatabaseConnectionStringIsSet)
            {
                var parts = GetConnectionStringAsDictionary(model.DatabaseConnectionString);

                if (parts.ContainsKey("Data Source"))
                {
                    var datasource = parts["Data Source"];
                    if ((datasource != null) && (datasource.Equals(@"(LocalDb)\MSSQLLocalDB", StringComparison.OrdinalIgnoreCase)))
                    {
                        model.ServerName = parts["Data Source"];
                        model.DatabaseName = parts.ContainsKey("AttachDbFilename") ? parts["AttachDbFilename"] : parts["Initial Catalog"];
                        model.DatabaseUser = $"{Environment.UserDomainName}\\{Environment.UserName}";
                    }
                }
            }

            // As in Upgrade, the database is only probed once a connection string is set: SqlConnection.Open
            // throws InvalidOperationException, not a DbException, on an empty one.
            if (model.DatabaseConnectionStringIsSet)
            try
            {
                // Returns the server name, login and current database in one row. The loop copies
                // the last row's values; with no rows, the earlier values stand.
                var db = DynamicModels.Any(Container.ConnectionStringService).Query("SELECT @@SERVERNAME AS ServerName, SYSTEM_USER AS UserName, DB_NAME() AS DatabaseName");

                foreach (var row in db)
                {
                    model.DatabaseUser = (string)row["UserName"];
                    model.DatabaseName = (string)row["DatabaseName"];
                    model.ServerName = (string)row["ServerName"];
                }

                // Counts user tables through sysobjects. Since Index starts this at -1, a value of
                // 0 means the database was reached but holds no user tables.
                model.DatabaseTables = Convert.ToInt32(DynamicModels.Any(Container.ConnectionStringService).Scalar("SELECT COUNT(*) FROM sysobjects WHERE OBJECTPROPERTY(id, N'IsUserTable') = 1"));
                // Set only after the identity query and the table count have both succeeded.
                model.DatabaseExists = true;
                model.DatabaseCreateTablePermission = Convert.ToBoolean(DynamicModels.Any(Container.ConnectionStringService).Scalar("SELECT HAS_PERMS_BY_NAME(db_name(), 'DATABASE', 'CREATE TABLE')"));
                // When the Configuration table is absent, the IF selects nothing. The as-cast
                // turns anything that is not a string into null, which makes DatabaseConfigured
                // false.
                model.SchemaVersion = DynamicModels.Any(Container.ConnectionStringService).Scalar(@"IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'[Configuration]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) SELECT [Value] FROM [Configuration] WHERE [Name]='SchemaVersion'") as string;
                model.DatabaseConfigured = string.IsNullOrEmpty(model.SchemaVersion) == false;
            }
            catch (DbException dbException)
            {
                // Only DbException is caught. Its message is shown on the form, and the fields set
                // before the failure keep their values.
                model.ErrorMessage = dbException.Message;
            }


        }

        /// <summary>
        /// Runs every batch of setup.sql first, then inserts three system settings, the
        /// configuration rows, at most one admin user and seven default triggers. The inserted
        /// values come from the form (Timezone, Locale, Identity and the admin fields) and from the
        /// request's base URL.
        /// </summary>
        private void Setup(SetupViewModel model, string instanceid)
        {
            foreach (var cmd in Regex.Split(System.IO.File.ReadAllText(Server.MapPath("~/Views/Setup/setup.sql")), @"\nGO\s*?\r|\nGO\s*?\n|\nGO\s*?\z", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(cmd))
                {
                    DynamicModels.Any(Container.ConnectionStringService).Execute(cmd);
                }
            }

            // The system settings hold the instance id, the name of the chosen AuthMode and a
            // Base64 shared key built from a fresh HMACSHA256 key.
            SystemAdd(SystemSettingKey.InstanceId, instanceid);
            SystemAdd(SystemSettingKey.AuthMode, model.AuthMode.ToString());
            SystemAdd(SystemSettingKey.SharedKey, Convert.ToBase64String(new HMACSHA256().Key));

            // The first argument is a type number stored as given. Every value is stored as a
            // string, so for example SaveChangeSets gets "False" from false.ToString().
            ConfigAdd(1, "InstanceId", "The unique Ouvvi Instance ID.", instanceid);
            ConfigAdd(1, "LogExpiry", "The number of days before the log entry is deleted.", "30");
            ConfigAdd(1, "LogLevel", "Which events should be written to the Log file.", "30");
            ConfigAdd(1, "MessageQueueTimeout", "The number of minutes to wait before a step is triggered to be retried.", "240");
            ConfigAdd(1, "MessageQueueRetryCount", "The number of times a step is retried before the step fails.", "2");

            // Timestamps are UTC now in the round-trip "o" format, which keeps full precision and
            // the Z suffix.
            ConfigAdd(0, "LastTriggerTime", "", DateTime.UtcNow.ToString("o"));
            ConfigAdd(1, "DataSyncSnapshotPath", "The folder to store Data Sync Snapshot files.", null);
            ConfigAdd(1, "SMTPServer", "SMTP Server name for Email.", "smtp.office365.com");
            ConfigAdd(1, "SMTPPort", "SMTP Server Port.", "587");
            ConfigAdd(1, "SMTPUseSSL", "SMTP Server uses SSL.", "True");
            ConfigAdd(0, "ServiceCredentials", "", null);
            ConfigAdd(2, "CommandTimeOut", "Default SQL command timeout in seconds.", "90");
            // SupportEmail starts as model.Identity, the admin name chosen in Index POST.
            ConfigAdd(1, "SupportEmail", "The email address of the Support desk.", model.Identity);
            ConfigAdd(1, "StartOfDay", "Time for Start of Day operations.", "08:00:00");
            ConfigAdd(1, "EndOfDay", "Time for End of Day operations.", "18:00:00");
            ConfigAdd(1, "Administrator", "The name of the System Administrator.", "Administrator");
            ConfigAdd(1, "SupportPhone", "The phone number of the Support desk.", null);
            ConfigAdd(1, "SMTPUsername", "SMTP Server username.", null);
            ConfigAdd(1, "SMTPPassword", "SMTP Server password.", null);
            ConfigAdd(0, "SchemaVersion", "", SchemaVersion.Version);
            ConfigAdd(0, "LastTriggerConfigChange", "", DateTime.UtcNow.ToString("o"));
            ConfigAdd(1, "MessageQueueSleep", "The number of seconds to wait before a step is triggered to be retried.", "30");
            ConfigAdd(1, "AppTitle", "Title to Display in Menubar", "Ouvvi");
            ConfigAdd(1, "TriggerServiceLoopTimeout", "Number of seconds between each background trigger service poll.", "15"); // Seconds
            ConfigAdd(1, "BackgroundServiceLoopTimeout", "Number of seconds between each background service poll.", "300"); // Seconds
            ConfigAdd(0, "Theme", "The CSS Theme to apply to the UI", "Blue");
            ConfigAdd(1, "SaveChangeSets", "Default Save Changeset Option", false.ToString());
            ConfigAdd(1, "OperationLongPollTimeout", "Number of seconds before the operation API poll times out.", "10"); // Seconds
            ConfigAdd(1, "Timezone", "Specify the standard time zone.", model.Timezone);
            ConfigAdd(1, "Locale", "Select a locale from the list to specify the way the site displays numbers, dates, and time.", model.Locale);
            ConfigAdd(2, "ThisServiceEndpoint", "The URL of this Instance.", HttpContext.GetBaseUrlString());
            ConfigAdd(1, "DefaultProjectView", "The default view to use for the Project List.", "Card");

            // Windows authentication takes precedence over the selected AuthMode. Otherwise a
            // Forms admin is stored without a password and a Local admin with a hashed one. Any
            // other AuthMode inserts no user.
            if (model.WindowsAuthenticationEnabled)
            {
                DynamicModels.UserModel(Container.ConnectionStringService).Insert(new
                {
                    Name = model.Identity,
                    LogonName = model.Identity,
                    Role = Convert.ToInt32(UserRole.AdminRole),
                    IsActive = 1,
                    CreateTime = DateTime.UtcNow,
                    LastTime = DateTime.UtcNow
                });
            }
            else if (model.AuthMode == AuthMode.Forms)
            {
                DynamicModels.UserModel(Container.ConnectionStringService).Insert(new
                {
                    Name = model.FormsAdminUsername,
                    LogonName = model.FormsAdminUsername,
                    Type = 4,
                    Role = Convert.ToInt32(UserRole.AdminRole),
                    Options = 2,
                    IsActive = 1,
                    CreateTime = DateTime.UtcNow,
                    LastTime = DateTime.UtcNow
                });
            }
            else if (model.AuthMode == AuthMode.Local)
            {
                DynamicModels.UserModel(Container.ConnectionStringService).Insert(new
                {
                    Name = model.FormsAdminUsername,
                    LogonName = model.FormsAdminUsername,
                    Password = Crypto.HashPassword(model.FormsAdminPassword),
                    Type = 0,
                    Role = Convert.ToInt32(UserRole.AdminRole),
                    Options = 3,
                    IsActive = 1,
                    CreateTime = DateTime.UtcNow,
                    LastTime = DateTime.UtcNow
                });
            }

            // StartTime and EndTime in these triggers hold {{StartOfDay}} and {{EndOfDay}}
            // placeholders named after the configuration rows above, rather than fixed times.
            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "Start of Day Trigger",
                Description = "This is the <strong>Start of Day</strong> Trigger.",
                Type = "Belverel.Console.Triggers.TimeTrigger, Belverel.Console.Triggers",
                Configuration = @"<Trigger Months=""4095"" Occurrence=""Every"" Days=""62"" StartTime=""{{StartOfDay}}""></Trigger>",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity,
            });

            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "End of Day Trigger",
                Description = "This is the <strong>End of Day</strong> Trigger.",
                Type = "Belverel.Console.Triggers.TimeTrigger, Belverel.Console.Triggers",
                Configuration = @"<Trigger Months=""4095"" Occurrence=""Every"" Days=""62"" StartTime=""{{EndOfDay}}""></Trigger>",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity,
            });

            // Interval is written as hh:mm:ss text. The four interval triggers use 00:05:00,
            // 00:10:00, 00:30:00 and 01:00:00.
            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "5 Minute Trigger",
                Description = "This is the <strong>5 Minute Interval Trigger</strong> Trigger.",
                Type = "Belverel.Console.Triggers.TimeIntervalTrigger, Belverel.Console.Triggers",
                Configuration = @"<Trigger Days=""62"" StartTime=""{{StartOfDay}}"" EndTime=""{{EndOfDay}}"" Interval=""00:05:00""></Trigger>",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity,
            });

            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "10 Minute Trigger",
                Description = "This is the <strong>10 Minute Interval Trigger</strong> Trigger.",
                Type = "Belverel.Console.Triggers.TimeIntervalTrigger, Belverel.Console.Triggers",
                Configuration = @"<Trigger Days=""62"" StartTime=""{{StartOfDay}}"" EndTime=""{{EndOfDay}}"" Interval=""00:10:00""></Trigger>",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity,
            });

            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "30 Minute Trigger",
                Description = "This is the <strong>30 Minute Interval Trigger</strong> Trigger.",
                Type = "Belverel.Console.Triggers.TimeIntervalTrigger, Belverel.Console.Triggers",
                Configuration = @"<Trigger Days=""62"" StartTime=""{{StartOfDay}}"" EndTime=""{{EndOfDay}}"" Interval=""00:30:00""></Trigger>",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity,
            });

            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "60 Minute Trigger",
                Description = "This is the <strong>60 Minute Interval Trigger</strong> Trigger.",
                Type = "Belverel.Console.Triggers.TimeIntervalTrigger, Belverel.Console.Triggers",
                Configuration = @"<Trigger Days=""62"" StartTime=""{{StartOfDay}}"" EndTime=""{{EndOfDay}}"" Interval=""01:00:00""></Trigger>",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity
            });

            DynamicModels.TriggersModel(Container.ConnectionStringService).Insert(new
            {
                Name = "Project Failure Trigger",
                Description = "This trigger runs when a Project returns a <b>failure</b> status.",
                Type = "Belverel.Console.Triggers.OuvviProjectErrorTrigger, Belverel.Console.Triggers",
                Configuration = "<Trigger />",
                CreatedTimestamp = DateTime.UtcNow,
                CreatedBy = "System",
                UpdatedTimestamp = DateTime.UtcNow,
                UpdatedBy = model.Identity
            });

        }

        /// <summary>
        /// Every call inserts a new row without checking for an existing key. Both Setup and the
        /// 2.19 upgrade add these rows this way.
        /// </summary>
        private void SystemAdd(SystemSettingKey key, string value)
        {
            DynamicModels.SystemSettingModel(Container.ConnectionStringService).Insert(new
            {
                Key = key.ToString(),
                Value = value
            });
        }

        /// <summary>
        /// Writes one configuration row with the arguments as given. A null value and an empty
        /// description are passed through unchanged.
        /// </summary>
        private void ConfigAdd(int type, string name, string description, string value)
        {
            DynamicModels.ConfigurationModel(Container.ConnectionStringService).Insert(new
            {
                Type = type,
                Name = name,
                Description = description,
                Value = value
            });
        }

        /// <summary>
        /// Splits on ';', drops empty segments and parses each remaining segment with StringSplit
        /// on '='. Later duplicate keys overwrite earlier ones, and lookups ignore case. For
        /// example, "Data Source=(LocalDb)\MSSQLLocalDB;Initial Catalog=X;" gives two entries.
        /// Segments whose first part is null are skipped.
        /// </summary>
        private Dictionary<string, string> GetConnectionStringAsDictionary(string value)
        {
            var output = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var parts = from x in value.Split(';')
                        where !string.IsNullOrEmpty(x)
                        select new StringSplit(x, '=');

            foreach (var p in parts)
            {
                if ((p != null) && (p.Value1 != null))
                {
                    output[p.Value1] = p.Value2;
                }
            }

            return output;
        }

        /// <summary>
        /// Draws four bytes per character from the system RandomNumberGenerator and uses the
        /// unsigned value modulo the table length of 82 as the index. For example, a value of 100
        /// picks index 18. The result always has exactly length characters.
        /// </summary>
        private static string GetRandomString(int length)
        {
            const string characters = @"01234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ[];:.,-()!$%£*#'`?/";
            var output = string.Empty;
            using (var rnd = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (var i = 0; i < length; i++)
                {
                    rnd.GetBytes(buffer);
                    output += characters.Substring((int)(BitConverter.ToUInt32(buffer, 0) % (uint)characters.Length), 1);
                }
            }
            return output;
        }

        private static string ToUrl(string url, IDictionary<string, string> parameters)
        {
            var output = new Uri(url).GetLeftPart(UriPartial.Path) + "?";
            var first = false;
            foreach (var key in parameters.Keys)
            {
                var param = parameters[key];
                if (!string.IsNullOrEmpty(param))
                {
                    if (first)
                    {
                        output += "&";
                    }

                    output = output + key + "=" + Uri.EscapeDataString(param);
                    first = true;
                }
            }

            return output;
        }
    }
}
