using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Edits a library connection with its provider's own configuration UI.
    /// </summary>
    internal class FConnectionProperties : Form
    {
        private readonly IDataSourceSetup setup;

        public FConnectionProperties(IDataSourceReader reader)
        {
            Text = "Connection Properties";
            ClientSize = new Size(640, 520);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            var panel = new Panel { Location = new Point(12, 12), Size = new Size(616, 456), BorderStyle = BorderStyle.FixedSingle, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            var ok = new Button { Text = "OK", Location = new Point(456, 480), Size = new Size(84, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(544, 480), Size = new Size(84, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { panel, ok, cancel });
            CancelButton = cancel;

            setup = reader.GetSetupInterface();
            Registry = reader as IDataSourceRegistry;
            Load += (s, e) => setup?.DisplayConfigurationUI(panel.Handle);
            ok.Click += (s, e) =>
            {
                if (setup == null || setup.Validate())
                {
                    if (setup?.GetReader() is IDataSourceRegistry r)
                        Registry = r;
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
        }

        /// <summary>
        /// The edited connection (its key and registry parameters).
        /// </summary>
        public IDataSourceRegistry Registry { get; private set; }
    }
}
