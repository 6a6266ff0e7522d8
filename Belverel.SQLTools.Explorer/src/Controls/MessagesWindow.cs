using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// The Messages tab of a results window: server messages as read-only text, errors (severity
    /// 2) in red.
    /// </summary>
    public class MessagesWindow : UserControl
    {
        private readonly RichTextBox textBox;

        public MessagesWindow()
        {
            textBox = new RichTextBox();
            textBox.Dock = DockStyle.Fill;
            textBox.ReadOnly = true;
            textBox.BackColor = SystemColors.Window;
            textBox.Font = new Font(FontFamily.GenericMonospace, 9);
            textBox.WordWrap = false;
            Controls.Add(textBox);
        }


        public void AppendText(int severity, string message)
        {
            textBox.SelectionStart = textBox.TextLength;
            textBox.SelectionLength = 0;
            textBox.SelectionColor = severity >= 2 ? Color.Red : (severity == 1 ? Color.DarkBlue : SystemColors.WindowText);
            textBox.AppendText(message);
            textBox.SelectionColor = textBox.ForeColor;
        }

        public void Clear()
        {
            textBox.Clear();
        }
    }
}
