using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// ToolStrip renderer that paints the status strip with its colour table.
/// </summary>
/// 
internal sealed class StatusStripRenderer : ToolStripProfessionalRenderer
{
	/// <summary>
	/// False only when a caller supplies its own colour table, so custom tables keep the strip's
	/// own fore and back colours.
	/// </summary>
	private bool SetStatusStripForeColor = true;

	/// <summary>
	/// Creates a new StatusStripRenderer instance using the blue colour table.
	/// </summary>

	public StatusStripRenderer() : base(new BlueColorTable())
	{
		RoundedEdges = false; // you can set round edges to false here
	}

	/// <summary>
	/// The dark variant uses the orange table; otherwise it behaves like the default constructor.
	/// </summary>
	public StatusStripRenderer(bool dark) : base(dark ? (ProfessionalColorTable)new OrangeColorTable() : (ProfessionalColorTable)new BlueColorTable())
	{
		RoundedEdges = false; // you can set round edges to false here
	}


	/// <summary>
	/// Creates a new StatusStripRenderer instance.
	/// </summary>
	/// <param name="table">The colour table to use for this instance.</param>
	public StatusStripRenderer(ProfessionalColorTable table) : base(table)
	{
		//For this integration always set rounded edges to false!
		RoundedEdges = false;
		SetStatusStripForeColor = false;
	}

	protected override void Initialize(ToolStrip ts)
	{
		base.Initialize(ts);
		//Set the DPI font!
		ts.Font = SystemInformation.GetMenuFontForDpi(ts.DeviceDpi);
		if (SetStatusStripForeColor && ts is StatusStrip status)
		{
			status.ForeColor = Color.White;
			// An empty back colour lets the renderer's gradient show instead of a solid fill.
			status.BackColor = Color.Empty;
		}
	}

	protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
	{
		// Status strips get a one-pixel line across the top in the gradient start colour instead
		// of the default border.
		if (e.ToolStrip is StatusStrip)
		{
			Rectangle statusRectBorder = new Rectangle(0, 0, e.AffectedBounds.Width, 1);
			using (SolidBrush idk = new SolidBrush(this.ColorTable.StatusStripGradientBegin))
			{
				e.Graphics.FillRectangle(idk, statusRectBorder);
			}
		}
		else
		{
			base.OnRenderToolStripBorder(e);
		}
	}

	public class BlueColorTable : ProfessionalColorTable
	{
		public BlueColorTable()
		{ }

		/// <summary>
		/// Begin and end match, so the status strip gradient renders as a flat colour.
		/// </summary>
		public override Color StatusStripGradientBegin => Color.FromArgb(64, 80, 141);

		public override Color StatusStripGradientEnd => Color.FromArgb(64, 80, 141);

		//Things copied from base!
		public override Color MenuStripGradientEnd => base.MenuStripGradientBegin;

		/// <summary>
		/// Tool strip gradients use the menu strip start colour so toolbars paint flat.
		/// </summary>
		public override Color ToolStripGradientBegin => base.MenuStripGradientBegin;
		public override Color ToolStripGradientMiddle => base.MenuStripGradientBegin;
		public override Color ToolStripGradientEnd => base.MenuStripGradientBegin;
	}

	public sealed class OrangeColorTable : BlueColorTable
	{
		public OrangeColorTable() : base()
		{ }

		public override Color StatusStripGradientBegin => Color.FromArgb(202, 81, 0);
		public override Color StatusStripGradientEnd => Color.FromArgb(202, 81, 0);
	}

	public sealed class DefaultStatusColorTable : BlueColorTable
	{
		public DefaultStatusColorTable() : base()
		{ }

		/// <summary>
		/// Uses the menu strip colour, so the status strip matches the menus rather than the blue.
		/// </summary>
		public override Color StatusStripGradientBegin => base.MenuStripGradientBegin;
		public override Color StatusStripGradientEnd => base.MenuStripGradientBegin;
	}
}
