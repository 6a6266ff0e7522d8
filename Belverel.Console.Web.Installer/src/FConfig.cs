using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.Console.Web.Installer.Configuration;

namespace Belverel.Console.Web.Installer
{
    /// <summary>
    /// Edits a tenant's settings in a property grid. The grid works on a copy; UpdateConfiguration
    /// writes the edited values into the tenant once the dialog closed with OK.
    /// </summary>
    internal class FConfig : Form
    {
        private readonly TenantConfiguration edit;
        protected readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

        public FConfig(TenantConfiguration config)
        {
            edit = new TenantConfiguration
            {
                Name = config.Name,
                Path = config.Path,
                MessageSignatureKey = config.MessageSignatureKey,
                AuthMode = config.AuthMode,
                EncryptWebConfig = config.EncryptWebConfig,
                WebConfiguration = config.WebConfiguration == null ? null : (WebConfiguration)config.WebConfiguration.MemberwiseCopy(),
                ServiceConfiguration = config.ServiceConfiguration == null ? null : (ServiceConfiguration)config.ServiceConfiguration.MemberwiseCopy(),
                DatabaseConfiguration = config.DatabaseConfiguration == null ? null : (DatabaseConfiguration)config.DatabaseConfiguration.MemberwiseCopy()
            };

            Text = "Ouvvi Tenant - " + config.Name;
            ClientSize = new Size(480, 520);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            UIFontHelper.SetFont(this);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttonOK = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            propertyGrid.SelectedObject = edit;
            Controls.Add(propertyGrid);
            Controls.Add(buttons);
        }

        public void UpdateConfiguration(TenantConfiguration config)
        {
            config.Name = edit.Name;
            config.Path = edit.Path;
            config.MessageSignatureKey = edit.MessageSignatureKey;
            config.AuthMode = edit.AuthMode;
            config.EncryptWebConfig = edit.EncryptWebConfig;
            config.WebConfiguration = edit.WebConfiguration;
            config.ServiceConfiguration = edit.ServiceConfiguration;
            config.DatabaseConfiguration = edit.DatabaseConfiguration;
        }
    }

    /// <summary>
    /// Edits a service-only tenant (the agent service, no site or database).
    /// </summary>
    internal class FServiceConfig : FConfig
    {
        public FServiceConfig(TenantConfiguration config) : base(config)
        {
            Text = "Ouvvi Agent Service - " + config.Name;
        }
    }

    /// <summary>
    /// Asks for the OAuth client the agent service signs in to Ouvvi with.
    /// </summary>
    internal class FOAuthConfiguration : Form
    {
        private readonly TextBox textTokenUrl = new TextBox { Name = "textTokenUrl", Location = new Point(110, 12), Width = 330 };
        private readonly TextBox textClientId = new TextBox { Name = "textClientId", Location = new Point(110, 42), Width = 330 };
        private readonly TextBox textClientSecret = new TextBox { Name = "textClientSecret", Location = new Point(110, 72), Width = 330, UseSystemPasswordChar = true };

        public string TokenUrl { get { return textTokenUrl.Text; } set { textTokenUrl.Text = value; } }
        public string ClientId { get { return textClientId.Text; } set { textClientId.Text = value; } }
        public string ClientSecret { get { return textClientSecret.Text; } set { textClientSecret.Text = value; } }

        public FOAuthConfiguration()
        {
            Text = "Service Ouvvi Credentials";
            ClientSize = new Size(460, 150);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(284, 110) };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(365, 110) };
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Token Url:", Location = new Point(12, 15), AutoSize = true }, textTokenUrl,
                new Label { Text = "Client ID:", Location = new Point(12, 45), AutoSize = true }, textClientId,
                new Label { Text = "Client Secret:", Location = new Point(12, 75), AutoSize = true }, textClientSecret,
                buttonOK, buttonCancel
            });
        }
    }

    /// <summary>
    /// Shows the machine's Data Sync / Ouvvi settings; the cache and tenant folders can be changed.
    /// EnvironmentConfiguration holds the edited copy.
    /// </summary>
    internal class FProperties : Form
    {
        public EnvironmentConfiguration EnvironmentConfiguration { get; }

        public FProperties(EnvironmentConfiguration environment)
        {
            EnvironmentConfiguration = new EnvironmentConfiguration
            {
                DataSyncPath = environment.DataSyncPath,
                DataSyncVersion = environment.DataSyncVersion,
                DataSyncCachePath = environment.DataSyncCachePath,
                OuvviPath = environment.OuvviPath,
                OuvviVersion = environment.OuvviVersion,
                DefaultOuvviTenantPath = environment.DefaultOuvviTenantPath
            };

            Text = "Properties";
            ClientSize = new Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, SelectedObject = EnvironmentConfiguration });
            Controls.Add(buttons);
        }
    }
}
