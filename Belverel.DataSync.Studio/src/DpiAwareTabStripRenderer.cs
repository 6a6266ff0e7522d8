/*
 * Document tab strip renderer in the Visual Studio blue scheme whose selected and unselected tab
 * fonts are the menu font for a given DPI.
 */
using System.Windows.Forms;
using ActiproSoftware.UI.WinForms.Controls.Docking;
using ActiproSoftware.UI.WinForms.Drawing;

internal class DpiAwareTabStripRenderer : VisualStudioDocumentWindowTabStripRenderer
{
    public DpiAwareTabStripRenderer(Form form) : base(WindowsColorSchemeType.VisualStudioBlue)
    {
        // The form's event now references this renderer, so the form keeps it reachable and can
        // update its fonts.
        form.DpiChanged += OnDpiChanged;
        TabStripTabSelectedFont = SystemInformation.GetMenuFontForDpi(form.DeviceDpi);
        TabStripTabUnselectedFont = SystemInformation.GetMenuFontForDpi(form.DeviceDpi);
    }

    /// <summary>
    /// Fixed-DPI variant: it subscribes to no event, so its fonts stay at the given DPI.
    /// </summary>
    public DpiAwareTabStripRenderer(int dpi) : base(WindowsColorSchemeType.VisualStudioBlue)
    {
        TabStripTabSelectedFont = SystemInformation.GetMenuFontForDpi(dpi);
        TabStripTabUnselectedFont = SystemInformation.GetMenuFontForDpi(dpi);
    }

    protected virtual void OnDpiChanged(object sender, DpiChangedEventArgs e)
    {
        TabStripTabSelectedFont = SystemInformation.GetMenuFontForDpi(e.DeviceDpiNew);
        TabStripTabUnselectedFont = SystemInformation.GetMenuFontForDpi(e.DeviceDpiNew);
    }
}
