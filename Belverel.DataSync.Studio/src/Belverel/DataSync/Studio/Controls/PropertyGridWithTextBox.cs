/*
 * A property grid with a filter text box docked above it; the grid and the box's inner CueTextBox
 * are exposed for callers to wire up, and the box can be hidden.
 */
#region

using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Belverel.DataSync.Studio.Controls
{
    internal partial class PropertyGridWithTextBox : UserControl
    {
        public PropertyGridWithTextBox()
        {
            InitializeComponent();
            Setup();
        }

        public PropertyGrid PropertyGrid
        {
            get { return propertyGrid; }
        }

        /// <summary>
        /// Returns the CueTextBox inside the FilterTextBox, not the wrapper itself.
        /// </summary>
        public CueTextBox TextBox
        {
            get { return textBox.TextBox; }
        }

        public bool TextBoxVisible
        {
            get { return textBox.Visible; }
            set { textBox.Visible = value; }
        }

        public void Setup()
        {
            propertyGrid.LineColor = Color.WhiteSmoke;
        }
    }
}
