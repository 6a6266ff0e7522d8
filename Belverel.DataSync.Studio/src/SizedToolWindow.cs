/*
 * Docking tool window whose docked size defaults to 300 by 300, scaled by the factor DeviceDpi /
 * 96. That factor is 1.5 at 144 DPI.
 */
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.UI.WinForms.Controls.Docking;

internal sealed class SizedToolWindow : ToolWindow
{
    public SizedToolWindow(DockManager dockManager, string key, string text, int imageIndex, Control control)
        : base(dockManager, key, text, imageIndex, control)
    {
        ResetDockedSize();
    }

    public override void ResetDockedSize()
    {
        DockedSize = DpiScaler.ScaleSize(new Size(300, 300), this.DeviceDpi / 96f);
    }
}
