using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Shows two scripts side by side. With the CompareDiffTool setting "Default" the scripts show
    /// in a window of two panes with a "Synchronize" check box that sets Result; any other value
    /// is the path of an outside diff program, run on two temporary files.
    /// </summary>
    public class DisplayDifference
    {
        private bool _result;

        /// <summary>Whether the object is to be synchronized.</summary>
        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public static DisplayDifference GetDifferenceTool()
        {
            return new DisplayDifference();
        }

        public void DisplayDifferences(TempFileCollection tempFiles, string textA, string nameA, string textB, string nameB)
        {
            string tool = Global.ApplicationSettings.CompareDiffTool;
            if (!string.IsNullOrEmpty(tool) && string.Compare(tool, "Default", true) != 0 && File.Exists(tool))
            {
                string fileA = tempFiles.AddExtension(Guid.NewGuid().ToString("N") + ".sql");
                string fileB = tempFiles.AddExtension(Guid.NewGuid().ToString("N") + ".sql");
                File.WriteAllText(fileA, textA);
                File.WriteAllText(fileB, textB);
                Process.Start(tool, string.Format("\"{0}\" \"{1}\"", fileA, fileB));
                return;
            }

            using (Form form = new Form())
            {
                form.Text = "Differences";
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(900, 560);

                SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 450 };
                split.Panel1.Controls.Add(Pane(textA));
                split.Panel1.Controls.Add(new Label { Dock = DockStyle.Top, Text = nameA });
                split.Panel2.Controls.Add(Pane(textB));
                split.Panel2.Controls.Add(new Label { Dock = DockStyle.Top, Text = nameB });

                CheckBox sync = new CheckBox { Text = "Synchronize", Checked = Result, Dock = DockStyle.Bottom };
                Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(split);
                form.Controls.Add(sync);
                form.Controls.Add(close);
                form.AcceptButton = close;
                form.ShowDialog();
                Result = sync.Checked;
            }
        }

        private static TextBox Pane(string text)
        {
            return new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9), Text = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n") };
        }
    }
}
