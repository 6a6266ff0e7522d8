using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.Licensing;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Shows an unexpected error: its message and, below, the details (type, method and stack).
    /// </summary>
    internal class FApplicationException : Form
    {
        public FApplicationException(ExceptionWrapper<Exception> exception)
        {
            Text = exception.Title;
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            var message = new Label { Text = exception.Message, Location = new Point(12, 12), Size = new Size(616, 60), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var details = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Location = new Point(12, 76), Size = new Size(616, 276), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = $"Method: {exception.Method}{Environment.NewLine}{Environment.NewLine}{exception.StackTrace}"
            };
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(548, 362), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            AcceptButton = close;
            CancelButton = close;
            Controls.AddRange(new Control[] { message, details, close });
        }
    }

    /// <summary>
    /// Lists the errors of a failed build of dynamic columns or project automation.
    /// </summary>
    internal class FCompileError : Form
    {
        public FCompileError(CompileException exception) : this(exception.Errors, exception.Messages)
        {
        }

        public FCompileError(DataTransformCompileResult result) : this(result.Errors, result.Messages)
        {
        }

        public FCompileError(ProjectAutomationCompileResult result) : this(result.Errors, result.Messages)
        {
        }

        private FCompileError(System.Collections.Generic.List<CompileExceptionErrorItem> errors, System.Collections.Generic.List<string> messages)
        {
            Text = "Compile Errors";
            ClientSize = new Size(640, 320);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            var list = new ListView { View = View.Details, FullRowSelect = true, Location = new Point(12, 12), Size = new Size(616, 262), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            list.Columns.Add("Line", 60);
            list.Columns.Add("Column", 60);
            list.Columns.Add("Error", 480);
            foreach (var e in errors ?? new System.Collections.Generic.List<CompileExceptionErrorItem>())
            {
                list.Items.Add(new ListViewItem(new[] { (e.LineNo + 1).ToString(), (e.ColumnNo + 1).ToString(), e.ErrorText }));
            }
            foreach (var m in (messages ?? new System.Collections.Generic.List<string>()).Where(m => !string.IsNullOrEmpty(m)))
            {
                list.Items.Add(new ListViewItem(new[] { string.Empty, string.Empty, m }));
            }
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(548, 284), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            AcceptButton = close;
            CancelButton = close;
            Controls.AddRange(new Control[] { list, close });
        }
    }

    /// <summary>
    /// Shown when the Studio runs without a licence: the trial message and a way to register a
    /// licence. Closes with OK only once a licence was registered.
    /// </summary>
    internal class FTrialDisplay : Form
    {
        public FTrialDisplay(StdEditionLicense license, string title)
        {
            Text = title;
            ClientSize = new Size(560, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            var message = new RichTextBox { ReadOnly = true, Location = new Point(12, 12), Size = new Size(536, 296), BorderStyle = BorderStyle.None, BackColor = SystemColors.Window };
            if (System.IO.File.Exists(Global.Instance.TrialMessageFileName))
            {
                message.LoadFile(Global.Instance.TrialMessageFileName);
            }
            else
            {
                message.Text = $"{title} is not licensed.{Environment.NewLine}{Environment.NewLine}" +
                               "Without a licence, Compare is not available. Register a licence key or import a licence file to continue.";
            }

            var register = new Button { Text = "Register...", Location = new Point(376, 320), Size = new Size(84, 28) };
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(464, 320), Size = new Size(84, 28) };
            register.Click += (s, e) =>
            {
                using (var f = new FRegisterLicenseKey())
                {
                    f.ShowDialog(this);
                }
                // Whether a licence now exists is decided by the licence provider alone.
                var now = MyLicenseProvider.GetLicense();
                if (now != null && !now.IsUnlicensed)
                {
                    DialogResult = DialogResult.OK;
                }
            };
            CancelButton = close;
            Controls.AddRange(new Control[] { message, register, close });
        }
    }
}
