using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Asks for the name of a new table.
    /// </summary>
    public class FTableNew : Form
    {
        private readonly TextBox textName;

        public FTableNew()
        {
            Text = "New Table";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 90);

            Controls.Add(new Label { Text = "Table name:", Location = new Point(12, 15), AutoSize = true });
            textName = new TextBox { Location = new Point(100, 12), Width = 208 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 55) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 55) };
            Controls.AddRange(new Control[] { textName, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string TableName
        {
            get { return textName.Text.Trim(); }
            set { textName.Text = value; }
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
