/*
 * A user control that wraps a property grid and exposes it, so callers can set the object to edit.
 * It also sets the grid's line colour.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Analysis
{
	public partial class ConnectionInterface : UserControl
	{
		public PropertyGrid PropertyGrid
		{
			get { return this.propertyGrid1; }
		}

		public ConnectionInterface()
		{
			InitializeComponent();

			Setup();
		}

		public void Setup()
		{
			this.PropertyGrid.LineColor = Color.WhiteSmoke;
		}
	}
}
