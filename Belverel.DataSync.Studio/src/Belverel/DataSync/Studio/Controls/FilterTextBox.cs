using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// The filter box above the property grid: hosts a text box with a cue text.
    /// </summary>
    internal class FilterTextBox : UserControl
    {
        public FilterTextBox()
        {
            TextBox = new CueTextBox { Dock = DockStyle.Fill };
            Controls.Add(TextBox);
            Height = TextBox.PreferredHeight;
        }

        public CueTextBox TextBox { get; }
    }
}
