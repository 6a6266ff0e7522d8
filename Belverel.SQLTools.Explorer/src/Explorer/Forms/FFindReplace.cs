using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Find and replace in a script editor.
    /// </summary>
    public class FFindReplace : Form
    {
        private readonly SyntaxEditor _editor;
        private readonly FindReplaceOptions _options;
        private readonly TextBox textFind;
        private readonly TextBox textReplace;
        private readonly CheckBox checkCase;
        private readonly CheckBox checkWord;
        private readonly CheckBox checkUp;

        public FFindReplace(Form owner, SyntaxEditor editor, FindReplaceOptions options)
        {
            Owner = owner;
            _editor = editor;
            _options = options;

            Text = "Find and Replace";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 150);

            Controls.Add(new Label { Text = "Find:", Location = new Point(12, 15), AutoSize = true });
            textFind = new TextBox { Location = new Point(90, 12), Width = 220, Text = options.FindText };
            Controls.Add(new Label { Text = "Replace:", Location = new Point(12, 45), AutoSize = true });
            textReplace = new TextBox { Location = new Point(90, 42), Width = 220, Text = options.ReplaceText };
            checkCase = new CheckBox { Text = "Match case", Location = new Point(90, 72), AutoSize = true, Checked = options.MatchCase };
            checkWord = new CheckBox { Text = "Whole word", Location = new Point(90, 96), AutoSize = true, Checked = options.MatchWholeWord };
            checkUp = new CheckBox { Text = "Search up", Location = new Point(90, 120), AutoSize = true, Checked = options.SearchUp };

            Button find = new Button { Text = "Find Next", Location = new Point(325, 10) };
            find.Click += delegate { Run(delegate { return _editor.SelectedView.FindReplace.Find(_options); }); };
            Button replace = new Button { Text = "Replace", Location = new Point(325, 40) };
            replace.Click += delegate { Run(delegate { return _editor.SelectedView.FindReplace.Replace(_options); }); };
            Button replaceAll = new Button { Text = "Replace All", Location = new Point(325, 70) };
            replaceAll.Click += delegate { Run(delegate { return _editor.SelectedView.FindReplace.ReplaceAll(_options); }); };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(325, 110) };

            Controls.AddRange(new Control[] { textFind, textReplace, checkCase, checkWord, checkUp, find, replace, replaceAll, close });
            AcceptButton = find;
            CancelButton = close;
        }

        private void Run(Func<FindReplaceResultSet> action)
        {
            _options.FindText = textFind.Text;
            _options.ReplaceText = textReplace.Text;
            _options.MatchCase = checkCase.Checked;
            _options.MatchWholeWord = checkWord.Checked;
            _options.SearchUp = checkUp.Checked;
            if (_options.FindText.Length == 0)
                return;
            FindReplaceResultSet results = action();
            if (results == null || results.Count == 0)
                MessageBox.Show(this, string.Format("'{0}' was not found.", _options.FindText), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
