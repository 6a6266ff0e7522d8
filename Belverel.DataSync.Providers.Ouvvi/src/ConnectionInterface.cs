using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Ouvvi
{
    public partial class ConnectionInterface : UserControl
    {
        public PropertyGrid PropertyGrid
        {
            get { return propertyGrid1; }
        }

        public ConnectionInterface()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because Setup styles the grid that the designer
            // code creates.
            Setup();
        }

        public void Setup()
        {
            PropertyGrid.LineColor = Color.WhiteSmoke;
        }
    }
}
