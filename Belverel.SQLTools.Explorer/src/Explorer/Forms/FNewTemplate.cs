using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Asks for the name and language of a new code template.
    /// </summary>
    public class FNewTemplate : Form
    {
        private readonly TextBox textName;
        private readonly ComboBox listLanguage;

        public FNewTemplate()
        {
            Text = "New Template";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 120);

            Controls.Add(new Label { Text = "Name:", Location = new Point(12, 15), AutoSize = true });
            textName = new TextBox { Location = new Point(100, 12), Width = 208 };
            Controls.Add(new Label { Text = "Language:", Location = new Point(12, 45), AutoSize = true });
            listLanguage = new ComboBox { Location = new Point(100, 42), Width = 208, DropDownStyle = ComboBoxStyle.DropDownList };
            listLanguage.Items.AddRange(new object[] { "T-SQL", "C#", "VB.NET", "Text" });
            listLanguage.SelectedIndex = 0;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 85) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 85) };
            Controls.AddRange(new Control[] { textName, listLanguage, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string TemplateName
        {
            get { return textName.Text.Trim(); }
            set { textName.Text = value; }
        }

        public string TemplateLanguage
        {
            get { return listLanguage.Text; }
            set { listLanguage.Text = value; }
        }
    }
}
