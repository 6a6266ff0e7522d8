using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Modeless find / replace window over a SyntaxEditor; one window is kept and reused, and it
    /// keeps its search options between uses.
    /// </summary>
    class FFindReplace : Form
    {
        private static FFindReplace instance;

        private readonly SyntaxEditor editor;
        private readonly FindReplaceOptions options = new FindReplaceOptions();
        private readonly TextBox textFind;
        private readonly TextBox textReplace;
        private readonly CheckBox checkMatchCase;
        private readonly CheckBox checkWholeWord;
        private readonly Label labelStatus;

        public static void Show(Control owner, SyntaxEditor editor)
        {
            if (instance == null || instance.IsDisposed || instance.editor != editor)
            {
                instance = new FFindReplace(editor);
            }
            if (!instance.Visible)
            {
                instance.Show(owner.FindForm());
            }
            instance.Activate();
            instance.textFind.Focus();
        }

        private FFindReplace(SyntaxEditor editor)
        {
            this.editor = editor;
            Text = "Find and Replace";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(400, 150);
            UIHelper.SetDialogDefaults(this);

            Label labelFind = new Label();
            labelFind.Text = "Find what:";
            labelFind.Location = new Point(10, 14);
            labelFind.Size = new Size(80, 16);
            textFind = new TextBox();
            textFind.Location = new Point(92, 10);
            textFind.Size = new Size(200, 20);

            Label labelReplace = new Label();
            labelReplace.Text = "Replace with:";
            labelReplace.Location = new Point(10, 42);
            labelReplace.Size = new Size(80, 16);
            textReplace = new TextBox();
            textReplace.Location = new Point(92, 38);
            textReplace.Size = new Size(200, 20);

            checkMatchCase = new CheckBox();
            checkMatchCase.Text = "Match case";
            checkMatchCase.Location = new Point(92, 66);
            checkMatchCase.Size = new Size(100, 20);
            checkWholeWord = new CheckBox();
            checkWholeWord.Text = "Whole word";
            checkWholeWord.Location = new Point(192, 66);
            checkWholeWord.Size = new Size(100, 20);

            labelStatus = new Label();
            labelStatus.Location = new Point(10, 120);
            labelStatus.Size = new Size(280, 16);

            Button find = NewButton("Find Next", 10, delegate { FindNext(); });
            Button replace = NewButton("Replace", 38, delegate { Replace(); });
            Button replaceAll = NewButton("Replace All", 66, delegate { ReplaceAll(); });
            Button close = NewButton("Close", 94, delegate { Hide(); });

            Controls.AddRange(new Control[] { labelFind, textFind, labelReplace, textReplace, checkMatchCase, checkWholeWord, labelStatus, find, replace, replaceAll, close });
            AcceptButton = find;
            CancelButton = close;
        }

        private Button NewButton(string text, int top, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.Location = new Point(304, top);
            b.Size = new Size(88, 23);
            b.Click += click;
            return b;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing only hides the window so the search options are kept.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        private void UpdateOptions()
        {
            options.FindText = textFind.Text;
            options.ReplaceText = textReplace.Text;
            options.MatchCase = checkMatchCase.Checked;
            options.MatchWholeWord = checkWholeWord.Checked;
        }

        private void FindNext()
        {
            UpdateOptions();
            FindReplaceResultSet results = editor.SelectedView.FindReplace.Find(options);
            labelStatus.Text = results.Count == 0 ? "The text was not found." : string.Empty;
        }

        private void Replace()
        {
            UpdateOptions();
            FindReplaceResultSet results = editor.SelectedView.FindReplace.Replace(options);
            labelStatus.Text = results.Count == 0 ? "The text was not found." : string.Empty;
        }

        private void ReplaceAll()
        {
            UpdateOptions();
            FindReplaceResultSet results = editor.SelectedView.FindReplace.ReplaceAll(options);
            labelStatus.Text = string.Format("{0} occurrence(s) replaced.", results.Count);
        }
    }
}
