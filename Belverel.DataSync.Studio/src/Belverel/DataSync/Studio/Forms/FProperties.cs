using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// File > Properties: edits a copy of the project settings in a property grid.
    /// </summary>
    internal class FProperties : DialogBase
    {
        private readonly PropertyGrid grid;

        public FProperties() : base("Project Properties", 520)
        {
            grid = new PropertyGrid { Location = new Point(12, 12), Size = new Size(496, 380), ToolbarVisible = false };
            Controls.Add(grid);
            ClientSize = new Size(520, 436);
            buttonCancel.Location = new Point(428, 402);
            buttonOK.Location = new Point(340, 402);
        }

        public ProjectProperties TheProperties
        {
            get { return (ProjectProperties)grid.SelectedObject; }
            set { grid.SelectedObject = value; }
        }
    }
}
