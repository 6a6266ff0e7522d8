/*
 * A user control holding a single PropertyGrid that fills it. The grid is exposed to callers and
 * gets its line colour once InitializeComponent has created it.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.ActiveDirectory
{
    public partial class ConnectionInterface : UserControl
    {
        public PropertyGrid PropertyGrid => propertyGrid1;

        public ConnectionInterface()
        {
            InitializeComponent();
            Setup();
        }

        public void Setup()
        {
            PropertyGrid.LineColor = System.Drawing.Color.WhiteSmoke;
        }
    }
}
