using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.OuvviOnline.Installer.Configuration;
using Belverel.OuvviOnline.Installer.Install;

namespace Belverel.OuvviOnline.Installer
{
    /// <summary>
    /// Main window of the Ouvvi Online Agent installer: the agent instances kept in the tenant
    /// repository, their settings, and the install (service or desktop shortcut) and uninstall
    /// actions, with the stages' log below.
    /// </summary>
    public class FInstaller : Form
    {
        private readonly EnvironmentConfiguration environmentConfiguration = Helper.GetEnvironmentConfiguration();
        private readonly ServiceRepository repository = new ServiceRepository { RepositoryFileName = RepositoryFile };
        private readonly List<TenantConfiguration> configurations = new List<TenantConfiguration>();

        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ListView listViewTenants = new ListView { Name = "listViewTenants", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Name = "propertyGrid", Dock = DockStyle.Right, Width = 320, ToolbarVisible = false };
        private readonly ListView listViewLog = new ListView { Name = "listViewLog", Dock = DockStyle.Bottom, Height = 180, View = View.Details, FullRowSelect = true };

        /// <summary>
        /// The instances file, in the common application data folder.
        /// </summary>
        internal static string RepositoryFile
        {
            get
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "OuvviOnline");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                return Path.Combine(directory, "OuvviOnline.xml");
            }
        }

        public FInstaller()
        {
            Text = "Ouvvi Online Agent Installer";
            ClientSize = new Size(900, 560);
            StartPosition = FormStartPosition.CenterScreen;

            listViewTenants.Columns.Add("Name", 150);
            listViewTenants.Columns.Add("Url", 200);
            listViewTenants.Columns.Add("Agent", 120);
            listViewTenants.Columns.Add("Service", 100);
            listViewTenants.SelectedIndexChanged += (s, e) => propertyGrid.SelectedObject = SelectedTenant?.WebConfiguration;
            listViewLog.Columns.Add("Severity", 90);
            listViewLog.Columns.Add("Category", 160);
            listViewLog.Columns.Add("Message", 600);

            toolStrip.Items.Add("New", null, (s, e) => NewTenant());
            toolStrip.Items.Add("Delete", null, (s, e) => DeleteTenant());
            toolStrip.Items.Add("Save", null, (s, e) => Save());
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Install Service", null, (s, e) => Install(InstallerSetup.GetServiceInstaller));
            toolStrip.Items.Add("Install Shortcut", null, (s, e) => Install(InstallerSetup.GetShortcutInstaller));
            toolStrip.Items.Add("UnInstall Service", null, (s, e) => UnInstall());
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Start Service", null, (s, e) => { if (SelectedTenant != null) { Helper.StartService(SelectedTenant.ServiceName); UpdateConfigurations(); } });
            toolStrip.Items.Add("Stop Service", null, (s, e) => { if (SelectedTenant != null) { Helper.StopService(SelectedTenant.ServiceName); UpdateConfigurations(); } });
            toolStrip.Items.Add("Properties", null, (s, e) => propertyGrid.SelectedObject = environmentConfiguration);

            Controls.Add(listViewTenants);
            Controls.Add(propertyGrid);
            Controls.Add(listViewLog);
            Controls.Add(toolStrip);

            configurations.AddRange(repository.GetConfigurations());
            UpdateConfigurations();
        }

        private TenantConfiguration SelectedTenant
        {
            get { return listViewTenants.SelectedItems.Count > 0 ? (TenantConfiguration)listViewTenants.SelectedItems[0].Tag : null; }
        }

        private void UpdateConfigurations()
        {
            // The selected agent stays selected in the rebuilt list.
            var selected = SelectedTenant;
            listViewTenants.Items.Clear();
            foreach (var config in configurations)
            {
                string status;
                try
                {
                    var result = Helper.Validate(config);
                    config.ServiceInstalled = result.ServiceInstalled;
                    config.ServiceRunning = result.ServiceRunning;
                    status = config.ServiceRunning ? "Running" : config.ServiceInstalled ? "Stopped" : "Not Installed";
                }
                catch (Exception ex)
                {
                    // The service could not be queried.
                    status = ex.GetType().Name;
                }
                var item = new ListViewItem(new[] { config.Name, config.WebConfiguration.Url, config.WebConfiguration.AgentString, status }) { Tag = config };
                listViewTenants.Items.Add(item).Selected = config == selected;
            }
        }

        private void NewTenant()
        {
            // The next name no agent has yet.
            var number = configurations.Count + 1;
            while (configurations.Any(c => string.Equals(c.Name, "Agent" + number, StringComparison.OrdinalIgnoreCase)))
                number++;
            var config = new TenantConfiguration
            {
                Name = "Agent" + number,
                WebConfiguration = new WebConfiguration { Url = "https://", Agent = Environment.MachineName }
            };
            configurations.Add(config);
            UpdateConfigurations();
            listViewTenants.Items[listViewTenants.Items.Count - 1].Selected = true;
        }

        private void DeleteTenant()
        {
            if (SelectedTenant != null)
            {
                configurations.Remove(SelectedTenant);
                UpdateConfigurations();
            }
        }

        private void Save()
        {
            repository.SaveConfigurations(configurations);
            AddLog(InstallStageLogSeverity.Success, "Save", "Saved " + repository.RepositoryFileName);
            UpdateConfigurations();
        }

        private void Install(Func<EnvironmentConfiguration, TenantConfiguration, Action<InstallStageLogSeverity, string, string>, Installer> getInstaller)
        {
            if (SelectedTenant == null)
                return;

            Save();
            getInstaller(environmentConfiguration, SelectedTenant, AddLog).Install();
            UpdateConfigurations();
        }

        private void UnInstall()
        {
            if (SelectedTenant == null)
                return;

            InstallerSetup.GetServiceInstaller(environmentConfiguration, SelectedTenant, AddLog).UnInstall();
            UpdateConfigurations();
        }

        private void AddLog(InstallStageLogSeverity severity, string category, string message)
        {
            var item = new ListViewItem(new[] { severity.ToString(), category, message });
            if (severity == InstallStageLogSeverity.Error)
                item.ForeColor = Color.Red;
            listViewLog.Items.Add(item);
            item.EnsureVisible();
        }
    }
}
