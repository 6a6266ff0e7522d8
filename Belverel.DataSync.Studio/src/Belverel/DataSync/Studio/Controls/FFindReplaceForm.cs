using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Find box for a code editor: finds the next match of the text with the given options.
    /// </summary>
    internal class FFindReplaceForm : Form
    {
        private readonly SyntaxEditor editor;
        private readonly FindReplaceOptions options;
        private readonly TextBox findText;
        private readonly CheckBox matchCase;
        private readonly CheckBox searchUp;

        public FFindReplaceForm(SyntaxEditor editor, FindReplaceOptions options)
        {
            this.editor = editor;
            this.options = options;

            Text = "Find";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 90);

            findText = new TextBox { Location = new Point(10, 10), Width = 250 };
            matchCase = new CheckBox { Text = "Match case", Location = new Point(10, 40), AutoSize = true };
            searchUp = new CheckBox { Text = "Search up", Location = new Point(120, 40), AutoSize = true };
            var findNext = new Button { Text = "Find Next", Location = new Point(270, 8), Width = 80 };
            var close = new Button { Text = "Close", Location = new Point(270, 40), Width = 80 };
            findNext.Click += (s, e) => FindNext();
            close.Click += (s, e) => Hide();
            AcceptButton = findNext;
            CancelButton = close;
            Controls.AddRange(new Control[] { findText, matchCase, searchUp, findNext, close });

            VisibleChanged += (s, e) =>
            {
                if (Visible)
                    findText.Text = options.FindText;
            };
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        private void FindNext()
        {
            options.FindText = findText.Text;
            options.MatchCase = matchCase.Checked;
            options.SearchUp = searchUp.Checked;
            var result = editor.SelectedView.FindReplace.Find(options);
            if (result.Count == 0)
                MessageBox.Show(this, $"'{options.FindText}' was not found.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
