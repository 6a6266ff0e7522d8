using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Connect dialog: the providers found by ProviderRepository, grouped, on the left; the chosen
    /// provider's own configuration UI (IDataSourceSetup) on the right.
    /// </summary>
    internal class FConnect2 : Form
    {
        private readonly TreeView providers;
        private readonly Panel configPanel;
        private readonly CheckBox saveToLibrary;
        private IDataSourceSetup setup;

        public FConnect2()
        {
            Text = "Connect Data Source";
            ClientSize = new Size(900, 560);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            providers = new TreeView { Location = new Point(12, 12), Size = new Size(260, 490), HideSelection = false, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            configPanel = new Panel { Location = new Point(284, 12), Size = new Size(604, 490), BorderStyle = BorderStyle.FixedSingle, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            saveToLibrary = new CheckBox { Text = "Save connection to the Connection Library", Location = new Point(12, 520), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            var ok = new Button { Text = "Connect", Location = new Point(716, 516), Size = new Size(84, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(804, 516), Size = new Size(84, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            ok.Click += (s, e) =>
            {
                if (setup == null)
                {
                    MessageBox.Show(this, "Choose a data provider.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (!setup.Validate())
                {
                    MessageBox.Show(this, "Check the data provider's settings.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                DialogResult = DialogResult.OK;
                Close();
            };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { providers, configPanel, saveToLibrary, ok, cancel });

            foreach (var group in ProviderRepository.ProviderList.OrderBy(g => g.Key))
            {
                var groupNode = providers.Nodes.Add(group.Key);
                foreach (var p in group.Value.Where(p => !p.Deprecated).OrderBy(p => p.Name))
                {
                    groupNode.Nodes.Add(new TreeNode(p.Name) { Tag = p, ToolTipText = p.Description });
                }
            }
            providers.ExpandAll();
            providers.AfterSelect += (s, e) => SelectProvider(e.Node.Tag as ProviderInfo);
        }

        /// <summary>
        /// True when the user asked to keep this connection in the Connection Library.
        /// </summary>
        public bool SaveConnectionLibraryConnection => saveToLibrary.Checked;

        public IDataSourceReader GetDataSourceReader()
        {
            return setup?.GetReader();
        }

        private void SelectProvider(ProviderInfo info)
        {
            if (info == null)
                return;

            try
            {
                Cursor = Cursors.WaitCursor;
                var type = Type.GetType(info.TypeName, true);
                var reader = (IDataSourceReader)Activator.CreateInstance(type);
                reader.Initialize(Project.Current.TokenStoreService);
                reader.Initialize(Project.Current.SecurityService);
                reader.Initialize(Project.Current.ValueStoreService);
                reader.Initialize(Project.Current.Properties);

                configPanel.Controls.Clear();
                setup = reader.GetSetupInterface();
                setup?.DisplayConfigurationUI(configPanel.Handle);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                setup = null;
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
