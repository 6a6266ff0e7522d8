using System.Windows.Forms;

namespace Belverel.DataSync.Run.Controls
{
    /// <summary>
    /// The Steps tab of the main window: the step list (name, run condition, path) beside a
    /// property grid showing the selected step's PropertyView.
    /// </summary>
    public class ProjectView : UserControl
    {
        private readonly ListView projectList;
        private readonly PropertyGrid propertyGrid;

        public ProjectView()
        {
            projectList = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false
            };
            projectList.Columns.Add("Step", 240);
            projectList.Columns.Add("Run Condition", 120);
            projectList.Columns.Add("Path", 300);

            propertyGrid = new PropertyGrid { Dock = DockStyle.Right, Width = 300 };

            Controls.Add(projectList);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(propertyGrid);
        }

        public ListView ProjectList
        {
            get { return projectList; }
        }

        public PropertyGrid PropertyGrid
        {
            get { return propertyGrid; }
        }
    }
}
