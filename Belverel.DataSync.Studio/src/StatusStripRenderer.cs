using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Customised ToolStripProfessionalRenderer with Project specific colors.
/// </summary>
internal sealed class StatusStripRenderer : ToolStripProfessionalRenderer
{
    /// <summary>
    /// Starts as true so the two colour-table constructors override the status strip colours. Only
    /// the constructor that takes a caller's table turns it off.
    /// </summary>
    private readonly bool _overrideToolbar = true;
    public StatusStripRenderer() : base(new BlueColorTable())
    {
        RoundedEdges = false;
    }

    /// <summary>
    /// targetSync chooses the orange table and any other value chooses blue. The cast gives the
    /// conditional expression a common type.
    /// </summary>
    public StatusStripRenderer(bool targetSync) : base(targetSync ? (ProfessionalColorTable)new OrangeColorTable() : new BlueColorTable())
    {
        RoundedEdges = false;
    }

    public StatusStripRenderer(ProfessionalColorTable table) : base(table)
    {
        RoundedEdges = false;
        // A caller-supplied table keeps the strip's own fore and back colours, so the theme
        // background stays visible.
        _overrideToolbar = false;
    }
    
    protected override void Initialize(ToolStrip toolstrip)
    {
        base.Initialize(toolstrip);
        // The font comes from the menu font for the strip's own DPI, so text scales per monitor
        // instead of using the design-time font.
        toolstrip.Font = SystemInformation.GetMenuFontForDpi(toolstrip.DeviceDpi);

        // Global override for Status Toolbars. When disabled show the Background Theme Color.
        if (_overrideToolbar)
        {
            if (toolstrip is StatusStrip)
            {
                toolstrip.ForeColor = Color.White;
                // Color.Empty clears any explicit back colour, so the renderer's gradient from the
                // colour table fills the strip.
                toolstrip.BackColor = Color.Empty;
            }
        }
    }

    /// <summary>
    /// Status strips get only a 1-pixel top line in the gradient start colour in place of the
    /// default border. Every other strip keeps the base border.
    /// </summary>
    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        if (e.ToolStrip is StatusStrip)
        {
            var topLine = new Rectangle(0, 0, e.AffectedBounds.Width, 1);
            using (var b = new SolidBrush(ColorTable.StatusStripGradientBegin))
            {
                e.Graphics.FillRectangle(b, topLine);
            }
        }
        else
        {
            base.OnRenderToolStripBorder(e);
        }
    }

    /// <summary>
    /// Custom Color Table.
    /// </summary>
    public class BlueColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Override for <see cref="StatusStripGradientBegin"/>.
        /// </summary>
        public override Color StatusStripGradientBegin => Color.FromArgb(64, 80, 141);

        /// <summary>
        /// Override for <see cref="StatusStripGradientEnd"/>.
        /// </summary>
        public override Color StatusStripGradientEnd => Color.FromArgb(64, 80, 141);

        /// <summary>
        /// Override for <see cref="MenuStripGradientEnd"/>.
        /// </summary>
        public override Color MenuStripGradientEnd => MenuStripGradientBegin;

        /// <summary>
        /// Override for <see cref="ToolStripGradientBegin"/>.
        /// </summary>
        public override Color ToolStripGradientBegin => MenuStripGradientBegin;

        /// <summary>
        /// Override for <see cref="ToolStripGradientMiddle"/>.
        /// </summary>
        public override Color ToolStripGradientMiddle => MenuStripGradientBegin;

        /// <summary>
        /// Override for <see cref="ToolStripGradientEnd"/>.
        /// </summary>
        public override Color ToolStripGradientEnd => MenuStripGradientBegin;
    }

    /// <summary>
    /// Color table for the Toolbars when using Custom Color table.
    /// </summary>
    public sealed class DefaultColorTable : BlueColorTable
    {
        /// <summary>
        /// Override for <see cref="StatusStripGradientBegin"/>.
        /// </summary>
        public override Color StatusStripGradientBegin => MenuStripGradientBegin;

        /// <summary>
        /// Override for <see cref="StatusStripGradientEnd"/>.
        /// </summary>
        public override Color StatusStripGradientEnd => MenuStripGradientBegin;
    }

    /// <summary>
    /// Color Table for the Target Sync UI.
    /// </summary>
    public sealed class OrangeColorTable : BlueColorTable
    {
        /// <summary>
        /// Override for <see cref="StatusStripGradientBegin"/>.
        /// </summary>
        public override Color StatusStripGradientBegin => Color.FromArgb(202, 81, 0);

        /// <summary>
        /// Override for <see cref="StatusStripGradientEnd"/>.
        /// </summary>
        public override Color StatusStripGradientEnd => Color.FromArgb(202, 81, 0);
    }
}
