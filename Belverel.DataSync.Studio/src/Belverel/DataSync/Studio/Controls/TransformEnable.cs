using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Shown over a code window while its feature is off: a note and a button that raises Enable.
    /// </summary>
    internal class TransformEnable : UserControl
    {
        public event EventHandler Enable;

        public TransformEnable() : this("Dynamic Columns are not enabled for this project.", "Enable Dynamic Columns")
        {
        }

        protected TransformEnable(string message, string buttonText)
        {
            BackColor = SystemColors.Window;
            var label = new Label { Text = message, AutoSize = true, Location = new Point(20, 20) };
            var button = new Button { Text = buttonText, AutoSize = true, Location = new Point(20, 50) };
            button.Click += (s, e) => Enable?.Invoke(this, EventArgs.Empty);
            Controls.Add(label);
            Controls.Add(button);
        }
    }

    internal class AutomationEnable : TransformEnable
    {
        public AutomationEnable() : base("Project Automation is not enabled for this project.", "Enable Project Automation")
        {
        }
    }
}
