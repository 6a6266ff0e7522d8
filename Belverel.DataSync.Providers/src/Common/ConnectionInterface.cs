using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers
{
    /// <summary>
    /// Setup page of the providers in this assembly: a property grid over the provider's
    /// ConnectionProperties.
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
                Location = new Point(0, 0),
                Name = "propertyGrid1",
                Size = new Size(313, 306),
                TabIndex = 0
            };

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(propertyGrid1);
            Name = "ConnectionInterface";
            Size = new Size(313, 306);
            ResumeLayout(false);

            PropertyGrid.LineColor = Color.WhiteSmoke;
        }
    }
}
