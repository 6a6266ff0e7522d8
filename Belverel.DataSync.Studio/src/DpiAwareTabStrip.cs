using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.UI.WinForms.Drawing;

internal sealed class DpiAwareTabStrip : DpiAwareTabStripRenderer
{
	private IColorScheme colorScheme;

	public float DpiScale = 1f;

	public DpiAwareTabStrip(Form form)
		: base(form)
	{
		this.ApplyDpi(form.DeviceDpi, new ColorScheme());
	}

	public DpiAwareTabStrip(int dpi)
		: base(dpi)
	{
		this.ApplyDpi(dpi, new ColorScheme());
	}

	private void ApplyDpi(int dpi, IColorScheme scheme)
	{
		colorScheme = scheme;
		// The scale is relative to 96 DPI, so 144 DPI gives 1.5 and a text margin of 6 scaled by
		// 1.5.
		DpiScale = dpi / 96f;
		// The text margin is only set above 100%; at 96 DPI or lower it keeps the renderer's
		// default.
		if (DpiScale > 1f)
		{
			this.TabStripTabTextMargin = DpiScaler.ScaleInt(6, DpiScale);
		}
		// The selected tab uses the bold menu font for this DPI, so text size follows the monitor.
		this.TabStripTabSelectedFont = new Font(SystemInformation.GetMenuFontForDpi(dpi), FontStyle.Bold);
		this.TabStripTabContainerBackgroundFill = new SolidColorBackgroundFill(colorScheme.Background());
		this.TabStripTabSelectedBackgroundFill = new SolidColorBackgroundFill(colorScheme.Foreground());
		this.TabStripTabSelectedForeColor = colorScheme.Border();
		this.TabStripTabUnselectedBackgroundFill = new SolidColorBackgroundFill(colorScheme.Selection());
		this.TabStripTabUnselectedForeColor = colorScheme.Hover();
		this.TabStripTabHotBackgroundFill = new SolidColorBackgroundFill(colorScheme.Foreground());
		this.TabStripButtonGlyphColor = colorScheme.Pressed();
		this.TabStripButtonHotBackgroundFill = new SolidColorBackgroundFill(colorScheme.Foreground());
		// Zero margin makes the page sit right against the tab strip.
		this.TabStripPageMargin = 0;
	}

	/// <summary>
	/// Calling ApplyDpi again with the stored scheme repeats the font and margin work above and
	/// reapplies the colours; the base handler runs first, so its regular menu fonts do not
	/// replace the bold selected font set here.
	/// </summary>
	protected override void OnDpiChanged(object sender, DpiChangedEventArgs e)
	{
		base.OnDpiChanged(sender, e);
		DpiScale = e.DeviceDpiNew / 96f;
		this.TabStripTabSelectedFont = new Font(SystemInformation.GetMenuFontForDpi(e.DeviceDpiNew), FontStyle.Bold);
		if (DpiScale > 1f)
		{
			this.TabStripTabTextMargin = DpiScaler.ScaleInt(6, DpiScale);
		}
		this.ApplyDpi(e.DeviceDpiNew, colorScheme);
	}
}
