using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Configuration;
using Belverel.Console.Web.Installer.Install;
using Belverel.Console.Web.Installer.WebServer;
using Belverel.Console.Web.Installer.WebServer.Middleware;
using SimpleHttpServer = Belverel.Console.Web.Installer.WebServer.SimpleHttpServer;

namespace Belverel.Console.Web.Installer
{
    public partial class FInstaller : Form
    {
        /// <summary>
        /// All tenants by name, compared case-insensitively, so "Default" and "default" are one
        /// entry. Each list row's Tag holds the key used to look its tenant up again.
        /// </summary>
        private readonly IDictionary<string, TenantConfiguration> configurations = new Dictionary<string, TenantConfiguration>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Read once when the form is built; it supplies the default tenant path, the product
        /// version and path shown in the status bar, and the license file location.
        /// </summary>
        private readonly EnvironmentConfiguration environmentConfiguration = Helper.GetEnvironmentConfiguration();
        /// <summary>
        /// Local listener that receives the browser redirect after a tenant's setup page finishes;
        /// created in SetUp and stopped when the form closes.
        /// </summary>
        private SimpleHttpServer server;
        /// <summary>
        /// Built from the static CommonApplicationDirectory because a field initializer cannot
        /// reference instance members.
        /// </summary>
        private readonly ServiceRepository repository = new ServiceRepository(CommonApplicationDirectory);
        /// <summary>
        /// Replaced in SetUp by a random port before the server starts; BeginStart embeds it in the
        /// redirect URL, so both must agree.
        /// </summary>
        private int port = 9000;
        // Only the site this program sends the browser to learns this per-run path, so no other page or program can call back.
        private readonly string apiPath = "/api/" + GetRandomString();
        
        /// <summary>
        /// InitializeComponent must run before SetUp, because SetUp configures the image lists,
        /// list views and status label that the designer creates.
        /// </summary>
        public FInstaller()
        {
            InitializeComponent();
            
            SetUp();
        }

        /// <summary>
        /// Loads icons, wires list events, prepares the shared data folder, loads saved tenants,
        /// fills the list and starts the callback listener, ending with no unsaved changes.
        /// </summary>
        private void SetUp()
        {
            UIFontHelper.SetFont(this);
            UIFontHelper.SetFont(MainMenuStrip);
            
            var currentAssembly = typeof(FInstaller).Assembly;

            // Both image lists use 32-bit colour and 16x16 images so the embedded PNGs keep their
            // transparency.
            imageList1.ColorDepth = ColorDepth.Depth32Bit;
            imageList1.ImageSize = new Size(16, 16);

            // Order matters: UpdateConfigurations uses index 0 for a valid tenant and 1 for an
            // invalid one.
            imageList1.Images.Add(Image.FromStream(currentAssembly.GetManifestResourceStream("Belverel.Console.Web.Installer.Images.0.png")));
            imageList1.Images.Add(Image.FromStream(currentAssembly.GetManifestResourceStream("Belverel.Console.Web.Installer.Images.1.png")));

            imageListStatus.ColorDepth = ColorDepth.Depth32Bit;
            imageListStatus.ImageSize = new Size(16, 16);

            // Order matters: AddLog maps Information, Success and Error to indexes 0, 1 and 2 of
            // this list.
            imageListStatus.Images.Add(Image.FromStream(currentAssembly.GetManifestResourceStream("Belverel.Console.Web.Installer.Images.status0.png"))); 
            imageListStatus.Images.Add(Image.FromStream(currentAssembly.GetManifestResourceStream("Belverel.Console.Web.Installer.Images.status1.png"))); 
            imageListStatus.Images.Add(Image.FromStream(currentAssembly.GetManifestResourceStream("Belverel.Console.Web.Installer.Images.status2.png"))); 

            toolStripStatusLabel3.Text = environmentConfiguration.OuvviVersion;
            toolStripStatusLabel3.ToolTipText = environmentConfiguration.OuvviPath;
            toolStripStatusLabel3.AutoToolTip = true;

            listViewLog.FullRowSelect = true;
            listViewTenants.FullRowSelect = true;

            listViewTenants.MouseUp += ListViewTenants_MouseUp;
            listViewTenants.DoubleClick += ListViewTenants_DoubleClick;

            listViewTenants.SelectedIndexChanged += ListViewTenants_SelectedIndexChanged;

            // The title reflects which runtime the build targets, overriding the designer's fixed
            // text.
            Text = string.Format("Ouvvi {0} - Deployment Manager", EnvironmentConfiguration.NET48 ? "V6" : "V8");

            // Shared folder under CommonApplicationData; WriteOauthServiceCredentialFile writes
            // its credential files into this same folder.
            var ouvviApplicationDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Belverel\Ouvvi");

            // Only a newly created folder gets the extra access rule; an existing folder keeps its
            // current permissions.
            if (!Directory.Exists(ouvviApplicationDir))
            {
                // Setup Ouvvi Common Application Data folder if it doesnt exist
                var directory = Directory.CreateDirectory(ouvviApplicationDir);

                try
                {
                    // Allow authenticated users to write to the folder.
                    var security = directory.GetAccessControl();
                    // InheritOnly means the Modify right applies to files and subfolders created
                    // inside, not to the folder entry itself.
                    security.AddAccessRule(new FileSystemAccessRule(
                        "NT AUTHORITY\\Authenticated Users",
                        FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.InheritOnly,
                        AccessControlType.Allow));

                    // If setting the rule fails with either caught exception, the folder still
                    // exists with its default permissions and start-up continues.
                    directory.SetAccessControl(security);
                }
                // Workaround for non-windows platforms.
                catch (PlatformNotSupportedException) { }
                catch (UnauthorizedAccessException) { }
            }

            // A later saved entry with the same case-insensitive name replaces an earlier one
            // instead of throwing.
            foreach (var config in repository.GetConfigurations())
            {
                configurations[config.Name] = config;
            }

            UpdateConfigurations();
            
            // Port is drawn from 10000 to 49999; a clock-seeded Random gives a different value on
            // most runs.
            port = new Random(Environment.TickCount).Next(10000, 50000);
            server = new SimpleHttpServer(port);
            server.UseUnhandledExceptionMiddleware();
            // Registers the callback handler only for the per-run path; the browser reaches it
            // after the tenant's setup page redirects back with the query values read below.
            server.UseGet(apiPath, (e, context) =>
            {
                var config = context.Request.QueryString["config"];
                var services = context.Request.QueryString["services"];
                var users = context.Request.QueryString["users"];
                var operation = context.Request.QueryString["operation"];
                var state = context.Request.QueryString["state"];
                var target = context.Request.QueryString["target"];
                
                // The operation branches run only when "config" parses as true; any other value,
                // or a missing one, falls through to a plain redirect to target.
                if (bool.TryParse(config, out bool b) && b)
                {
                    // "state" carries the tenant name that BeginStart sent out, so the callback
                    // finds the same in-memory configuration.
                    if (this.configurations.TryGetValue(state, out TenantConfiguration tenant))
                    {
                        // The ServiceRunning flag is the one cached by the last refresh, so a
                        // service started elsewhere since then gets a second start request.
                        if (operation == "start_service")
                        {
                            if (tenant != null && !tenant.ServiceRunning)
                            {
                                Helper.StartService(tenant.ServiceConfiguration.ServiceName);
                            }

                            // This handler can run off the UI thread; UpdateConfigurations
                            // marshals itself with Invoke before touching controls.
                            UpdateConfigurations();
                            
                            context.Response.Redirect(new Uri(new Uri(target), "/services").ToString());

                            return;
                        }
                        else if (operation == "install_service_forms")
                        {
                            // username is clientId password is clientSecret 
                            string username = context.Request.QueryString["username"];
                            // These values come straight from the query string and are written to
                            // disk as the client id and secret.
                            string password = context.Request.QueryString["password"];
                            
                            // The credential file is written before the service is started, so it
                            // is on disk when the service starts; the token URL is the tenant's
                            // service address with its path replaced by /oauth/token.
                            WriteOauthServiceCredentialFile(tenant.WebConfiguration.ServiceUrl, new Uri(tenant.WebConfiguration.ServiceUri, "/oauth/token").ToString(), username, password);

                            if (tenant != null && !tenant.ServiceRunning)
                            {
                                Helper.StartService(tenant.ServiceConfiguration.ServiceName);
                            }
                            
                            UpdateConfigurations();
                            
                            context.Response.Redirect(new Uri(new Uri(target), "/services").ToString());

                            return;
                        }
                        else if (operation == "install_service_windows")
                        {   
                            // Do not do anything here, just start the service.
                            if (tenant != null && !tenant.ServiceRunning)
                            {
                                Helper.StartService(tenant.ServiceConfiguration.ServiceName);
                            }
                            
                            UpdateConfigurations();

                            context.Response.Redirect(new Uri(new Uri(target), "/services").ToString());

                            return;
                        }
                    }
                }
                
                // Reached for a false config flag, an unknown tenant or an unlisted operation: the
                // browser just returns to target.
                context.Response.Redirect(target);
            });

            // Loading and listing saved tenants is not an edit, so the form opens with nothing to
            // save.
            IsDirty = false;
        }

        /// <summary>
        /// Set by add, import and remove; cleared by Save and by the first-run default, which saves
        /// immediately. FormClosing prompts only when it is set.
        /// </summary>
        private bool IsDirty { get; set; }

        /// <summary>
        /// Start and Stop are enabled from the cached Installed and ServiceRunning flags, so they
        /// reflect the last refresh, not the live service state.
        /// </summary>
        private void ListViewTenants_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewTenants.SelectedItems.Count == 1)
            {
                // With exactly one row selected, the row's Tag key gives the tenant; zero or
                // several selected rows clear the selection and disable all three buttons.
                SelectedTenantConfiguration = configurations[(string)listViewTenants.SelectedItems[0].Tag];
            }
            else
            {
                SelectedTenantConfiguration = null;
            }

            buttonStartService.Enabled = SelectedTenantConfiguration != null && SelectedTenantConfiguration.Installed && SelectedTenantConfiguration.ServiceConfiguration != null && !SelectedTenantConfiguration.ServiceRunning;
            buttonStopService.Enabled = SelectedTenantConfiguration != null && SelectedTenantConfiguration.Installed && SelectedTenantConfiguration.ServiceConfiguration != null && SelectedTenantConfiguration.ServiceRunning;
            buttonDeleteTenant.Enabled = SelectedTenantConfiguration != null;
        }
        private void ListViewTenants_DoubleClick(object sender, EventArgs e)
        {
            if (listViewTenants.SelectedItems.Count == 1)
            {
                var config = configurations[(string)listViewTenants.SelectedItems[0].Tag];

                // Service-only tenants and web tenants use different edit dialogs; the chosen
                // dialog copies its values into the same object only when the user presses OK.
                if (config.IsServiceInstall)
                {
                    using (var f = new FServiceConfig(config))
                    {
                        if (f.ShowDialog(this) == DialogResult.OK)
                        {
                            f.UpdateConfiguration(config);
                            UpdateConfigurations();
                        }
                    }     
                }
                else
                {                    
                    using (var f = new FConfig(config))
                    {
                        if (f.ShowDialog(this) == DialogResult.OK)
                        {
                            f.UpdateConfiguration(config);
                            UpdateConfigurations();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a fresh context menu on each right-click, offering only actions that match the
        /// tenant's cached install and service state.
        /// </summary>
        private void ListViewTenants_MouseUp(object sender, MouseEventArgs e)
        {
            // if right button and only one item selected
            if (e.Button == MouseButtons.Right && listViewTenants.SelectedItems.Count == 1 && configurations.TryGetValue((string)listViewTenants.SelectedItems[0].Tag, out var config))
            {
                // Every later Add checks Count first so a separator is only inserted between
                // groups, never at the top.
                var menu = new ContextMenuStrip();

                menu.Font = this.Font;

                if (!config.Installed)
                {
                    // Install runs on the thread pool; EndInstall refreshes the list, which also
                    // puts the cursor back to the default.
                    menu.Items.AddRange(new []
                    {
                        new ToolStripMenuItem("Install", null, async (o, args) =>
                        {
                            Cursor = Cursors.WaitCursor;
                            await BeginInstall(config);
                            EndInstall();
                        })
                    });
                }

                if (config.Installed)
                {
                    // Start and Stop are offered only for installed tenants that name a service.
                    if (!String.IsNullOrEmpty(config?.ServiceConfiguration?.ServiceName))
                    {
                        if (config.ServiceRunning)
                        {
                            menu.Items.Add(new ToolStripMenuItem("Stop Service", null, async (o, args) =>
                            {
                                Cursor = Cursors.WaitCursor;
                                await BeginStop(config);
                                EndStop();
                            }));
                        }
                        else if (!config.ServiceRunning)
                        {
                            // For web tenants this start goes through the browser round trip in
                            // BeginStart; the actual service start happens later in the callback
                            // handler.
                            menu.Items.Add(new ToolStripMenuItem("Start Service", null, async (o, args) =>
                            {
                                Cursor = Cursors.WaitCursor;
                                await BeginStart(config);
                                EndStart();
                            }));

                            // Credentials can be set by hand only while the service is stopped,
                            // for Forms authentication or service-only installs.
                            if (config.AuthMode == AuthMode.Forms || config.IsServiceInstall)
                            {                                
                                menu.Items.Add(new ToolStripSeparator());
                                menu.Items.Add(new ToolStripMenuItem("Set Service Ouvvi Credentials", null, (o, args) =>
                                {
                                    using (var f = new FOAuthConfiguration())
                                    {
                                        // Prefilled with the tenant's service address with its
                                        // path replaced by /oauth/token; the user may change it
                                        // before OK.
                                        f.TokenUrl = new Uri(config.ServiceUri, "/oauth/token").ToString();
                                        if (f.ShowDialog(this) == DialogResult.OK)
                                        {
                                            WriteOauthServiceCredentialFile(config.ServiceUrl, f.TokenUrl, f.ClientId, f.ClientSecret);
                                        }
                                    }
                                    // Refreshes the list and cursor whether or not the dialog was
                                    // confirmed.
                                    EndStart();
                                }));
                            }
                        }
                    }
                }
                
                if (config.WebConfiguration != null)
                {
                    if (menu.Items.Count > 0)
                    {
                        menu.Items.Add(new ToolStripSeparator());
                    }

                    menu.Items.AddRange(new []
                    {
                        new ToolStripMenuItem("Browse", null, (o, args) =>
                        {
                            // Opens the tenant URL through the shell so the default browser
                            // handles it.
                            Process.Start(new ProcessStartInfo { FileName = config.WebConfiguration.ServiceUrl, UseShellExecute = true });
                        })
                    });
                }

                if (menu.Items.Count > 0)
                {
                    menu.Items.Add(new ToolStripSeparator());
                }
                
                // Update, UnInstall and the two shortcuts are added for every tenant whatever its
                // state, so the menu is never empty when shown.
                menu.Items.AddRange(new ToolStripItem[]
                {
                    
                    new ToolStripMenuItem("Update", null, async (o, args) =>
                    {
                        Cursor = Cursors.WaitCursor;
                        await BeginUpdateInstall(config);
                        EndInstall();
                    }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("UnInstall", null, async (o, args) =>
                    {
                        Cursor = Cursors.WaitCursor;
                        await BeginUnInstall(config);
                        EndInstall();
                    }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Show in Windows Explorer", null, (o, args) =>
                    {
                        // Explorer's /select switch opens the parent folder with the tenant path
                        // highlighted; the quotes keep paths with spaces intact.
                        Process.Start("explorer.exe", "/select,\"" + config.TenantPath + "\"");
                    }),
                    new ToolStripMenuItem("Open Service Control Manager", null, (o, args) =>
                    {
                        Process.Start(new ProcessStartInfo("services.msc") { UseShellExecute = true });
                    })
                });

                // Show the context menu
                if (menu.Items.Count > 0)
                {
                    menu.Show(listViewTenants, new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Picks the installer for web tenants or for service-only tenants; either one reports
        /// progress through AddLog.
        /// </summary>
        private Installer GetInstaller(TenantConfiguration config)
        {
            if (!config.IsServiceInstall)
            {
                return InstallerSetup.GetInstaller(environmentConfiguration, config, AddLog);
            }

            return ServiceInstallerSetup.GetInstaller(environmentConfiguration, config, AddLog);
        }

        /// <summary>
        /// Same split as GetInstaller, but returns the installers used for updating an existing
        /// tenant.
        /// </summary>
        private Installer GetUpdateInstaller(TenantConfiguration config)
        {
            if (!config.IsServiceInstall)
            {
                return UpdateSetup.GetUpdateInstaller(environmentConfiguration, config, AddLog);
            }

            return ServiceUpdateSetup.GetUpdateInstaller(environmentConfiguration, config, AddLog);
        }

        /// <summary>
        /// Rebuilds the tenant list from the dictionary and re-reads each tenant's status, which
        /// clears the selection and disables the selection-based buttons until the user selects
        /// again.
        /// </summary>
        private void UpdateConfigurations()
        {
            // Callers on worker or listener threads re-enter here on the UI thread, and the caller
            // waits until the refresh ends.
            if (InvokeRequired)
            {
                Invoke(new Action(UpdateConfigurations));
                return;
            }
            
            listViewTenants.Items.Clear();

            buttonStartService.Enabled = false;
            buttonStopService.Enabled = false;
            buttonDeleteTenant.Enabled = false;
            SelectedTenantConfiguration = null;
            
            foreach (var name in configurations.Keys)
            {
                var config = configurations[name];

                var item = listViewTenants.Items.Add(config.Name);
                // Sub-items must follow the column order set in the designer: Path, Website,
                // AppPool Username, Url, Service Name, Service Status, Service Username, Version.
                item.SubItems.Add(config.TenantPath);
                item.SubItems.Add(config?.WebConfiguration?.Name);
                item.SubItems.Add(config?.WebConfiguration?.Username);
                item.SubItems.Add(config.ServiceUrl);
                item.SubItems.Add(config?.ServiceConfiguration?.ServiceName);

                var status = Helper.Validate(config);

                // Status text is shown only for installed tenants that have a service; otherwise
                // an empty cell keeps the later columns aligned.
                if (status.Installed && config.ServiceConfiguration != null)
                {
                    item.SubItems.Add(status.ServiceRunning ? "Running" : "Stopped");
                }
                else
                {
                    item.SubItems.Add(String.Empty);
                }

                item.SubItems.Add(config?.ServiceConfiguration?.Username);
                item.SubItems.Add(status.Version);
                
                // The dictionary key, not the display text, is stored so lookups survive list
                // sorting.
                item.Tag = name;
                item.ImageIndex = status.IsValid ? 0 : 1;

                // Cache Settings.
                config.Installed = status.Installed;
                // These cached flags drive menu choices and button states until the next refresh.
                config.ServiceRunning = status.ServiceRunning;
            }

            // Every End method, the callback handler and the service buttons rely on this to leave
            // the wait cursor.
            Cursor = Cursors.Default;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            menuSave_Click(sender, e);
        }

        private void menuSave_Click(object sender, EventArgs e)
        {
            // Writes every in-memory tenant, including ones never installed; removed tenants
            // simply drop out of the saved set.
            repository.SaveConfigurations(configurations.Values);
            IsDirty = false;
        }

        private void menuInstallIISComponents_Click(object sender, EventArgs e)
        {
            // A temporary .ps1 file named from a GUID hash code, so repeated runs get different
            // names.
            var file = Path.Combine(Path.GetTempPath(), String.Format("{0}.ps1", Guid.NewGuid().GetHashCode()));

            using (var stream = new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                using (var writer = new StreamWriter(stream))
                {
                    // Core SQLEXPRESS Requires .NET Framework 4.8
                    writer.WriteLine("# Install .NET Framework 4.8");
                    // The first line enables the ASP.NET 4.x extended feature; the next two build
                    // the IIS feature list and enable all of them in one call.
                    writer.WriteLine("Enable-WindowsOptionalFeature -Online -FeatureName NetFx4Extended-ASPNET45");
                    writer.WriteLine("$features = (\"IIS-WebServerRole\", \"IIS-WebServer\", \"IIS-CommonHttpFeatures\", \"IIS-HttpErrors\", \"IIS-ApplicationDevelopment\", \"IIS-NetFxExtensibility45\", \"IIS-WindowsAuthentication\", \"IIS-ISAPIExtensions\", \"IIS-ISAPIFilter\", \"IIS-ASPNET45\")");
                    writer.WriteLine("# Enable IIS Features");
                    writer.WriteLine("Enable-WindowsOptionalFeature -Online -FeatureName $features");
                    // pause keeps the PowerShell window open so the user can read the results.
                    writer.WriteLine("pause");
                }

                // The stream is closed before PowerShell starts, so the script is complete and no
                // longer locked by FileShare.None.
                stream.Close();
            }
            
            // Bypass lets this unsigned script run whatever the machine's execution policy is; the
            // window runs independently and is not awaited.
            Process.Start(new ProcessStartInfo("Powershell.exe", @"-ExecutionPolicy Bypass -File """ + file + @""""));
        }
        
        private void menuInstallSQLExpress_Click(object sender, EventArgs e)
        {
            // Launches the bundled SQL Express installer from the product folder without waiting
            // for it.
            Process.Start(new ProcessStartInfo(Path.Combine(environmentConfiguration.DataSyncPath, "SQLExpressInstaller.exe")));
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // finally restores the cursor even if a tenant status check throws during the refresh.
            Cursor = Cursors.WaitCursor;

            try
            {
                UpdateConfigurations();
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void menuNewTenant_Click(object sender, EventArgs e)
        {
            buttonNewTenant_Click(sender, e);
        }

        private void buttonNewTenant_Click(object sender, EventArgs e)
        {
            // Used only for the web port below, giving a value from 8000 to 19999.
            var rand = new Random(Environment.TickCount);

            // Defaults for a new web tenant: network service accounts, a fresh 64-character
            // signature key and encryption with a trusted server certificate.
            var conf = new TenantConfiguration
            {
                Path = environmentConfiguration.DefaultOuvviTenantPath,
                Name = "NewTenant",
                MessageSignatureKey = GetRandomString(),
                WebConfiguration = new WebConfiguration
                {
                    Username = NTAccountHelper.NetworkServiceAccountName,
                    Password = "password",
                    Port = rand.Next(8000, 20000)
                },
                ServiceConfiguration = new ServiceConfiguration
                {
                    Username = NTAccountHelper.NetworkServiceAccountName,
                    Password = "password"
                },
                DatabaseConfiguration = new DatabaseConfiguration
                {
                    Encrypt = true,
                    TrustServerCertificate = true
                }
            };

            using (var f = new FConfig(conf))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    f.UpdateConfiguration(conf);
                    // The name is known only after the dialog, so the duplicate check comes here;
                    // on a clash the entered settings are discarded.
                    if (configurations.ContainsKey(conf.Name))
                    {
                        MessageBox.Show(this, "A configuration named " + conf.Name + " already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    configurations.Add(conf.Name, conf);

                    UpdateConfigurations();
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Returns 64 characters, each chosen by reading four bytes from the cryptographic
        /// generator as an unsigned integer and taking it modulo the alphabet length.
        /// </summary>
        static string GetRandomString()
        {
            const float pwdLength = 64.0f;
            const string allowedChars = "01234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string rString = string.Empty;

            using (var rng = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];

                // The float length compares with the int counter, so the loop runs for i = 0
                // through 63.
                for (int i = 0; i < pwdLength; i++)
                {
                    rng.GetBytes(buffer);
                    var index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)allowedChars.Length);
                    rString += allowedChars.Substring(index, 1);
                }
            }

            return rString;
        }

        private void buttonImportTenant_Click(object sender, EventArgs e)
        {
            menuImportTenant_Click(sender, e);
        }

        private void menuImportTenant_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Select root folder of existing Tenant.";

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // A null result leaves the list untouched; a tenant whose name already exists
                    // replaces it without the warning that New Tenant gives.
                    var config = Helper.ImportTenant(dialog.SelectedPath);
 
                    if (config != null)
                    {
                        configurations[config.Name] = config;

                        UpdateConfigurations();
                        IsDirty = true;
                    }
                }
            }
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonDeleteTenant_Click(object sender, EventArgs e)
        {
            // Removes the tenant only from this configuration; nothing installed for it is
            // touched, and the change persists only after Save.
            if (listViewTenants.SelectedItems.Count == 1 && configurations.TryGetValue((string)listViewTenants.SelectedItems[0].Tag, out var config))
            {
                if (MessageBox.Show("Are you sure you wish to remove the Tenant " + config.Name + " from your configuration?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    configurations.Remove(config.Name);
                    UpdateConfigurations();
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Log callback handed to installers; it can be called from worker threads and marshals
        /// itself to the UI thread.
        /// </summary>
        private void AddLog(InstallStageLogSeverity severity, string category, string message)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<InstallStageLogSeverity, string, string>(AddLog), severity, category, message);
                return;
            }

            var item = new ListViewItem();
            item.Text = category;
            item.SubItems.Add(message);

            // Severities outside these three add the row without an icon.
            switch (severity)
            {
                case InstallStageLogSeverity.Information:
                    item.ImageIndex = 0;
                    break;
                case InstallStageLogSeverity.Success:
                    item.ImageIndex = 1;
                    break;
                case InstallStageLogSeverity.Error:
                    item.ImageIndex = 2;
                    break;
            }

            // Inserted at the top so the newest message is always first.
            listViewLog.Items.Insert(0, item);
        }

        /// <summary>
        /// Runs the update on the thread pool so the form stays responsive; the caller's await
        /// resumes on the UI thread for EndInstall.
        /// </summary>
        private Task BeginUpdateInstall(TenantConfiguration config)
        {
            return Task.Run(() =>
            {
                return
                    GetUpdateInstaller(config).Install();
            });
        }
        
        private Task BeginInstall(TenantConfiguration config)
        {
            return Task.Run(() =>
            {
                return
                    GetInstaller(config).Install();
            });
        }

        /// <summary>
        /// Uninstall goes through the same installer used for a fresh install.
        /// </summary>
        private Task BeginUnInstall(TenantConfiguration config)
        {
            return Task.Run(() =>
            {
                return GetInstaller(config).UnInstall();
            });
        }

        private void EndInstall()
        {
            UpdateConfigurations();
        }

        /// <summary>
        /// Service-only tenants are started directly; web tenants open their setup page, which is
        /// expected to redirect back to the local listener with operation "start_service" and the
        /// tenant name as state.
        /// </summary>
        private Task BeginStart(TenantConfiguration config)
        {
            if (config != null)
            {
                if (!config.ServiceRunning)
                {
                    if (config.IsServiceInstall)
                    {
                        return Task.Run(() =>
                        {
                            Helper.StartService(config.ServiceConfiguration.ServiceName);
                        });
                    }

                    // Empty when no license file or key is found; ToUrl then leaves licenseKey out
                    // of the query.
                    var key = TryGetLicenseKey();
                    
                    var url = ToUrl(new Uri(config.ServiceUri, "/setup/config").ToString(), new Dictionary<string, string>()
                    {
                        { "hostname", Environment.MachineName },
                        { "username", config.ServiceConfiguration.Username },
                        { "licenseKey", key },
                        { "operation", "start_service" },
                        { "state", config.Name },
                        { "redirectUrl", String.Format("http://localhost:{0}{1}", port, apiPath) }
                    });

                    return Task.Run(() =>
                    {
                        // The task finishes once the browser is launched; the service is started
                        // later, when the callback arrives.
                        return Process.Start(url);
                    });
                }
            }

            // Returned for a null tenant or one already marked running, so the caller's End step
            // still runs its refresh.
            return Task.CompletedTask;
        }

        private void EndStart()
        {
            UpdateConfigurations();
        }

        private Task BeginStop(TenantConfiguration config)
        {
            if (config != null)
            {
                if (config.ServiceRunning)
                {
                    return Task.Run(() =>
                    {
                        Helper.StopService(config.ServiceConfiguration.ServiceName);
                    });
                }
            }

            return Task.CompletedTask;
        }
        
        private void EndStop()
        {
            UpdateConfigurations();
        }


        /// <summary>
        /// Unlike the context menu, this button starts the Windows service directly for every kind
        /// of tenant, with no browser step.
        /// </summary>
        private async void buttonStartService_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                if (SelectedTenantConfiguration != null)
                {
                    if (!SelectedTenantConfiguration.ServiceRunning)
                    {
                        await Task.Run(() =>
                        {
                            Helper.StartService(SelectedTenantConfiguration.ServiceConfiguration.ServiceName);
                        });
                    }
                }

                // Runs even when nothing was started, so the list and button states always reflect
                // the current status.
                UpdateConfigurations();
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        
        private async void buttonStopService_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                if (SelectedTenantConfiguration != null)
                {
                    if (SelectedTenantConfiguration.ServiceRunning)
                    {
                        await Task.Run(() =>
                        {
                            Helper.StopService(SelectedTenantConfiguration.ServiceConfiguration.ServiceName);
                        });
                    }
                }

                UpdateConfigurations();
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void menuProperties_Click(object sender, EventArgs e)
        {
            using (var form = new FProperties(environmentConfiguration))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    if (!String.IsNullOrEmpty(form.EnvironmentConfiguration.DataSyncCachePath))
                    {

                        // Stores the cache path as a machine-wide environment variable for other
                        // processes; it is written even if the folder already exists.
                        Environment.SetEnvironmentVariable("DATASYNCCACHEPATH", form.EnvironmentConfiguration.DataSyncCachePath, EnvironmentVariableTarget.Machine);

                        // Only a newly created cache folder gets the inheritable Modify rule for
                        // authenticated users.
                        if (!Directory.Exists(form.EnvironmentConfiguration.DataSyncCachePath))
                        {
                            // Setup Ouvvi Server Data folder if it doesnt exist
                            var directory = Directory.CreateDirectory(form.EnvironmentConfiguration.DataSyncCachePath);

                            try
                            {
                                // Allow authenticated users to write to the folder.
                                var security = directory.GetAccessControl();
                                security.AddAccessRule(new FileSystemAccessRule(
                                    "NT AUTHORITY\\Authenticated Users",
                                    FileSystemRights.Modify,
                                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                    PropagationFlags.InheritOnly,
                                    AccessControlType.Allow));

                                directory.SetAccessControl(security);
                            }
                            // Workaround for non-windows platforms.
                            catch (PlatformNotSupportedException) { }
                            catch (UnauthorizedAccessException) { }
                        }
                    }

                    if (!String.IsNullOrEmpty(form.EnvironmentConfiguration.DefaultOuvviTenantPath))
                    {
                        
                        // The tenant path is saved the same way, but its new folder keeps default
                        // permissions.
                        Environment.SetEnvironmentVariable("OUVVITENANTPATH", form.EnvironmentConfiguration.DefaultOuvviTenantPath, EnvironmentVariableTarget.Machine);
                        
                        if (!Directory.Exists(form.EnvironmentConfiguration.DefaultOuvviTenantPath))
                        {
                            // Setup Ouvvi Server Data folder if it doesnt exist
                            Directory.CreateDirectory(form.EnvironmentConfiguration.DefaultOuvviTenantPath);
                        }   
                    }
                }
            }
        }

        private void FInstaller_Shown(object sender, EventArgs e)
        {
            // Offered only on first use, when no saved tenant was loaded.
            if (configurations.Count == 0)
            {
                if (MessageBox.Show(this, "You do not have any Ouvvi configurations defined do you want to create a default Ouvvi Tenant?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Defaults for the first tenant: fixed web port 8080, the local SQLEXPRESS
                    // named instance and shared names for site, service and database.
                    var config = new TenantConfiguration
                    {
                        Path = environmentConfiguration.DefaultOuvviTenantPath,
                        Name = "Default",
                        MessageSignatureKey = GetRandomString(),
                        WebConfiguration = new WebConfiguration
                        {
                            Name = "OuvviDefault",
                            Username = NTAccountHelper.NetworkServiceAccountName,
                            Password = "password",
                            Port = 8080
                        },
                        ServiceConfiguration = new ServiceConfiguration
                        {
                            ServiceName = "OuvviDefault",
                            Username = NTAccountHelper.NetworkServiceAccountName,
                            Password = "password"
                        },
                        DatabaseConfiguration = new DatabaseConfiguration
                        {
                            ServerName = ".\\SQLEXPRESS",
                            DatabaseName = "OuvviDefault",
                            Encrypt = true,
                            TrustServerCertificate = true
                        }
                    };

                    configurations[config.Name] = config;

                    UpdateConfigurations();
                    // Saved at once, so the default tenant survives even if the user closes
                    // without saving.
                    repository.SaveConfigurations(configurations.Values);
                    IsDirty = false;
                }
            }
        }

        private void FInstaller_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The listener stops before the save prompt, so a browser callback arriving after this
            // point is not handled.
            server.Stop();
            
            // Closing is never cancelled; answering No discards unsaved edits.
            if (IsDirty && MessageBox.Show(this, "Do you want to save your configuration before exiting?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                menuSave_Click(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Writes a client-credentials OAuth settings file named after the tenant URL; File.Create
        /// replaces any earlier file for the same URL.
        /// </summary>
        private void WriteOauthServiceCredentialFile(string serviceUrl, string tokenUrl, string clientId, string clientSecret)
        {
            using (var stream = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Belverel\Ouvvi", UrlToFilePath(serviceUrl) + ".dsoauth2")))
            using (var writer = new XmlTextWriter(stream, new UTF8Encoding()) { Formatting = Formatting.Indented })
            {
                writer.WriteStartDocument();
                writer.WriteComment(String.Format("OAuth2 Configuration Settings Created: {0:o}", DateTime.Now));
                writer.WriteStartElement("Configuration");
                writer.WriteElementString("AuthoriseUrl", "");
                writer.WriteElementString("TokenUrl", tokenUrl);
                writer.WriteElementString("ClientId", clientId);
                writer.WriteElementString("ClientSecret", clientSecret);
                writer.WriteElementString("Scope", "");
                writer.WriteElementString("GrantType", "client_credentials");
                // Stores the start of the current day, a time at or before the moment of writing.
                writer.WriteElementString("TokenExpires", DateTime.Today.ToString("o"));
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        private static string UrlToFilePath(string value)
        {

            string allowedChars = "abcdefghijklmnopqrstuvwxyz_-01234567890";

            if (value.StartsWith("https"))
            {
                return UrlToFilePath(value.Substring(5));
            }
            else if (value.StartsWith("http"))
            {
                return UrlToFilePath(value.Substring(4));
            }

            string result = String.Empty;

            foreach (var c in value)
            {
                // The check ignores case, so upper-case letters are kept as written.
                if (allowedChars.IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) != -1)
                {
                    result += c.ToString();
                }
                else
                {
                    result += "-";
                }
            }

            while (result.StartsWith("-"))
            {
                result = result.Substring(1);
            }

            while (result.EndsWith("-"))
            {
                result = result.Substring(0, result.Length - 1);
            }
            
            return result;
        }
        
        /// <summary>
        /// Reads the License/Key element from the license file, trimmed; a missing file or missing
        /// element gives an empty string.
        /// </summary>
        private string TryGetLicenseKey()
        { 
            if (File.Exists(PreferredLicenseFileName))
            {
                // A null resolver stops the loader from fetching external DTDs or entities
                // referenced by the file.
                var xmlDocument = new XmlDocument() { XmlResolver = null };
                xmlDocument.Load(PreferredLicenseFileName);
                var licenseKeyNode = xmlDocument.SelectSingleNode("License/Key");
                if (licenseKeyNode != null)
                {
                    return licenseKeyNode.InnerText.Trim();
                }
            }

            return String.Empty;
        }

        private string PreferredLicenseFileName => Path.Combine(this.environmentConfiguration.CommonApplicationDirectory, "Belverel.DataSync.Studio.lic");

        /// <summary>
        /// Static so the repository field initializer can use it.
        /// </summary>
        private static string CommonApplicationDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "Ouvvi");

        private static string ToUrl(string url, IDictionary<string, string> parameters)
        {
            // get URL
            string uri = new Uri(url).GetLeftPart(UriPartial.Path) + "?";

            // add params
            bool first = false;
            foreach (string key in parameters.Keys)
            {
                string value = parameters[key];

                if (!String.IsNullOrEmpty(value))
                {
                    // Despite its name, "first" becomes true once a parameter is written, so "&"
                    // goes only before the second and later ones.
                    if (first)
                    {
                        uri += "&";
                    }

                    uri += key + "=" + Uri.EscapeDataString(value);

                    first = true;
                }
            }

            return uri;
        }
        
        /// <summary>
        /// Set by the list's selection handler and cleared by each refresh; the Start and Stop
        /// buttons act on it.
        /// </summary>
        private TenantConfiguration SelectedTenantConfiguration { get; set; }

        private void newServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A service-only tenant has no web or database settings, only a network service
            // account.
            var conf = new TenantConfiguration
            {
                Path = environmentConfiguration.DefaultOuvviTenantPath,
                Name = "NewService",
                ServiceConfiguration = new ServiceConfiguration
                {
                    Username = NTAccountHelper.NetworkServiceAccountName,
                    Password = "password"
                }
            };

            using (var f = new FServiceConfig(conf))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    f.UpdateConfiguration(conf);
                    
                    // Same case-insensitive duplicate check as New Tenant; on a clash the entered
                    // settings are discarded.
                    if (configurations.ContainsKey(conf.Name))
                    {
                        MessageBox.Show(this, "A configuration named " + conf.Name + " already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    configurations.Add(conf.Name, conf);

                    UpdateConfigurations();
                    IsDirty = true;
                }
            }
        }
    }
}
