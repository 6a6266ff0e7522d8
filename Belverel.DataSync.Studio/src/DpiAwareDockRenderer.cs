/*
 * Dock renderer in the Visual Studio blue scheme whose title bar and auto-hide tab fonts are the
 * menu font for the form's DPI. These fonts are rebuilt whenever the form raises DpiChanged.
 */
using System.Windows.Forms;
using ActiproSoftware.UI.WinForms.Controls.Docking;
using ActiproSoftware.UI.WinForms.Drawing;

internal class DpiAwareDockRenderer : VisualStudioDockRenderer
{
    public DpiAwareDockRenderer(Form form) : base(WindowsColorSchemeType.VisualStudioBlue)
    {
        form.DpiChanged += OnDpiChanged;
        DockContainerTitleBarFont = SystemInformation.GetMenuFontForDpi(form.DeviceDpi);
        AutoHideTabUnselectedFont = SystemInformation.GetMenuFontForDpi(form.DeviceDpi);
        AutoHideTabSelectedFont = SystemInformation.GetMenuFontForDpi(form.DeviceDpi);
    }

    /// <summary>
    /// Takes the event's new DPI rather than reading the form again.
    /// </summary>
    protected virtual void OnDpiChanged(object sender, DpiChangedEventArgs e)
    {
        DockContainerTitleBarFont = SystemInformation.GetMenuFontForDpi(e.DeviceDpiNew);
        AutoHideTabUnselectedFont = SystemInformation.GetMenuFontForDpi(e.DeviceDpiNew);
        AutoHideTabSelectedFont = SystemInformation.GetMenuFontForDpi(e.DeviceDpiNew);
    }
}
