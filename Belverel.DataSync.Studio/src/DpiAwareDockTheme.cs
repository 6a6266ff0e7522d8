/*
 * Colors the docking UI from a ColorScheme and tracks the form's DPI as a scale factor. The
 * constructor takes the starting factor from the main form and applies a fresh scheme. On a DPI
 * change the factor is recomputed and the stored scheme applied again, and only then does the base
 * renderer handle the change.
 */
using ActiproSoftware.UI.WinForms.Drawing;
using System.Drawing;
using System.Windows.Forms;

internal sealed class DpiAwareDockTheme : DpiAwareDockRenderer
{
  /// <summary>
  /// Kept so OnDpiChanged can reapply the same scheme.
  /// </summary>
  private IColorScheme colorScheme;
  public float dpiScale = 1f;

  public DpiAwareDockTheme(Form mainForm)
    : base(mainForm)
  {
    // 96 DPI counts as scale 1; for example, 144 DPI gives 1.5.
    this.dpiScale = (float) mainForm.DeviceDpi / 96f;
    this.ApplyColorScheme(new ColorScheme());
  }

  private void ApplyColorScheme(IColorScheme colorScheme)
  {
    this.colorScheme = colorScheme;
    // One background color serves the splitters, auto-hide strip and tabs, title bar borders and
    // hot glyphs.
    Color background = this.colorScheme.Background();
    this.DockObjectSplitterBackgroundFill = new SolidColorBackgroundFill(background);
    this.AutoHideTabStripPanelBackgroundFill = new SolidColorBackgroundFill(background);
    this.AutoHideTabSelectedBorderColor = background;
    this.AutoHideTabUnselectedBorderColor = background;
    this.DockContainerTitleBarActiveBackgroundFill = new SolidColorBackgroundFill(this.colorScheme.Disabled());
    this.DockContainerTitleBarActiveForeColor = this.colorScheme.Header();
    this.DockContainerTitleBarActiveButtonNormalGlyphColor = this.colorScheme.Header();
    this.DockContainerTitleBarActiveBorder = new SimpleBorder(SimpleBorderStyle.Solid, background);
    this.DockContainerTitleBarInactiveBackgroundFill = new SolidColorBackgroundFill(this.colorScheme.Grid());
    this.DockContainerTitleBarInactiveForeColor = this.colorScheme.Link();
    this.DockContainerTitleBarInactiveButtonNormalGlyphColor = this.colorScheme.Error();
    this.DockContainerTitleBarInactiveBorder = new SimpleBorder(SimpleBorderStyle.Solid, background);
    this.AutoHideTabSelectedBackgroundFill = new SolidColorBackgroundFill(background);
    this.AutoHideTabSelectedForeColor = this.colorScheme.Hover();
    // This and the Accent assignment below override the background color given to the auto-hide
    // tab borders above. Selected tabs end up with a Warning border and unselected ones with an
    // Accent border.
    this.AutoHideTabSelectedBorderColor = this.colorScheme.Warning();
    this.AutoHideTabUnselectedBackgroundFill = new SolidColorBackgroundFill(background);
    this.AutoHideTabUnselectedBorderColor = this.colorScheme.Accent();
    this.AutoHideTabUnselectedForeColor = this.colorScheme.Hover();
    this.DockContainerTitleBarActiveButtonHotGlyphColor = background;
    this.DockContainerTitleBarInactiveButtonHotGlyphColor = background;
    this.DockContainerTitleBarButtonHotBackgroundFill = new SolidColorBackgroundFill(this.colorScheme.Foreground());
  }


  protected override void OnDpiChanged(object sender, DpiChangedEventArgs e)
  {
    this.dpiScale = (float) e.DeviceDpiNew / 96f;
    this.ApplyColorScheme(this.colorScheme);
    base.OnDpiChanged(sender, e);
  }
}
