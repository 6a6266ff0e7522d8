using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Views and edits a long text value of a results grid cell.
    /// </summary>
    public class FViewTextColumn : Form
    {
        private readonly TextBox textValue;

        public FViewTextColumn()
        {
            Text = "Text Value";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 320);
            textValue = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true, AcceptsTab = true, WordWrap = false };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(textValue);
            Controls.Add(buttons);
            CancelButton = cancel;
        }

        public string TextValue
        {
            get { return textValue.Text; }
            set { textValue.Text = value; }
        }
    }
}
