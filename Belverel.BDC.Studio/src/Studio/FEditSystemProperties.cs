using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Studio.SystemSettings;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Edits the current project's system properties (name, version, template) and its LOB
    /// system connection settings; OK writes both back to the project.
    /// </summary>
    class FEditSystemProperties : Form
    {
        private readonly PropertyGrid gridSystem;
        private readonly AnyProperty[] pages;

        public FEditSystemProperties()
        {
            Text = "System Properties";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(480, 380);
            UIHelper.SetDialogDefaults(this);

            if (Project.Current.LobConnection == null)
            {
                Project.Current.LobConnection = Belverel.BDC.Common.LobConnection.DefaultLobConnection();
            }

            TabControl tabs = new TabControl();
            tabs.Location = new Point(8, 8);
            tabs.Size = new Size(464, 324);

            TabPage systemPage = new TabPage("LOB System");
            gridSystem = new PropertyGrid();
            gridSystem.Dock = DockStyle.Fill;
            gridSystem.ToolbarVisible = false;
            gridSystem.SelectedObject = Project.Current.SystemProperties;
            systemPage.Controls.Add(gridSystem);
            tabs.TabPages.Add(systemPage);

            pages = new AnyProperty[] { new DatabaseLobSettings() };
            foreach (AnyProperty p in pages)
            {
                TabPage page = new TabPage("Database Connection");
                p.Dock = DockStyle.Fill;
                page.Controls.Add(p);
                tabs.TabPages.Add(page);
                p.Load(Project.Current);
            }

            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(316, 344);
            ok.Click += ok_Click;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Location = new Point(397, 344);
            cancel.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { tabs, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            foreach (AnyProperty p in pages)
            {
                p.Save(Project.Current);
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
