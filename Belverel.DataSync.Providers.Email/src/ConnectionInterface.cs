using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Email
{
    /// <summary>
    /// The configuration panel of the email reader: a property grid over its ConnectionProperties.
    /// </summary>
    public class ConnectionInterface : UserControl
    {
        private readonly PropertyGrid propertyGrid1;

        public PropertyGrid PropertyGrid
        {
            get { return propertyGrid1; }
        }

        public ConnectionInterface()
        {
            propertyGrid1 = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                LineColor = System.Drawing.Color.WhiteSmoke
            };
            Controls.Add(propertyGrid1);
        }
    }
}
