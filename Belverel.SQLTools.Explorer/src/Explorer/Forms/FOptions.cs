using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Edits the application settings (author, e-mail, date format, query timeout, editor font,
    /// column width, diff tool) and saves them on OK.
    /// </summary>
    public class FOptions : Form
    {
        private readonly TextBox textAuthor;
        private readonly TextBox textEmail;
        private readonly TextBox textDateFormat;
        private readonly NumericUpDown numericTimeout;
        private readonly NumericUpDown numericColumnWidth;
        private readonly TextBox textFont;
        private readonly NumericUpDown numericFontSize;
        private readonly TextBox textDiffTool;

        public FOptions()
        {
            Text = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 290);

            ApplicationSettings settings = Global.ApplicationSettings;
            int y = 12;
            textAuthor = AddText("Author:", settings.Author, ref y);
            textEmail = AddText("E-mail:", settings.Email, ref y);
            textDateFormat = AddText("Date format:", settings.DateTimeFormat, ref y);
            numericTimeout = AddNumber("Query timeout (s):", settings.QueryTimeout, 0, 86400, ref y);
            numericColumnWidth = AddNumber("Column width:", settings.ColumnWidth, 10, 2000, ref y);
            textFont = AddText("Editor font:", settings.EditorFontFamily, ref y);
            numericFontSize = AddNumber("Editor font size:", settings.EditorFontSize, 6, 72, ref y);
            textDiffTool = AddText("Diff tool:", settings.CompareDiffTool, ref y);

            Button ok = new Button { Text = "OK", Location = new Point(232, y + 8) };
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(313, y + 8) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private TextBox AddText(string label, string value, ref int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            TextBox box = new TextBox { Location = new Point(140, y), Width = 248, Text = value };
            Controls.Add(box);
            y += 30;
            return box;
        }

        private NumericUpDown AddNumber(string label, int value, int min, int max, ref int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            NumericUpDown box = new NumericUpDown { Location = new Point(140, y), Width = 100, Minimum = min, Maximum = max };
            box.Value = Math.Max(min, Math.Min(max, value));
            Controls.Add(box);
            y += 30;
            return box;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            ApplicationSettings settings = Global.ApplicationSettings;
            settings.Author = textAuthor.Text;
            settings.Email = textEmail.Text;
            settings.DateTimeFormat = textDateFormat.Text;
            settings.QueryTimeout = (int)numericTimeout.Value;
            settings.ColumnWidth = (int)numericColumnWidth.Value;
            settings.EditorFontFamily = textFont.Text;
            settings.EditorFontSize = (int)numericFontSize.Value;
            settings.CompareDiffTool = textDiffTool.Text;
            settings.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
