using System;
using System.Drawing;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.UI.Navigator
{
    /// <summary>
    /// Dialog around a schema navigator: OK is enabled while the selection is valid, and a double
    /// click on a valid object accepts it.
    /// </summary>
    public class FConnectBrowse : Form
    {
        private readonly INavigatorControl _navigator;
        private readonly Button buttonOK;
        private readonly Button buttonCancel;

        public FConnectBrowse(INavigatorControl navigator)
        {
            _navigator = navigator;

            Text = "Connect";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 560);
            MinimizeBox = false;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36, Padding = new Padding(4) };
            buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Name = "buttonCancel" };
            buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false, Name = "buttonOK" };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);

            var host = (Control)navigator;
            host.Dock = DockStyle.Fill;

            Controls.Add(host);
            Controls.Add(buttons);

            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            _navigator.SelectionChanged += (s, e) => buttonOK.Enabled = _navigator.SelectedObjectValid;
            _navigator.SelectionDoubleClick += (s, e) =>
            {
                if (_navigator.SelectedObjectValid)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };

            Load += (s, e) => _navigator.Initialize();
        }

        public SqlObject SelectedSqlObject => _navigator.SelectedSqlObject;

        public string SelectedSqlStatement => _navigator.SelectedSqlStatement;

        public string SelectedSqlDatabase => _navigator.SelectedSqlDatabase;
    }
}
