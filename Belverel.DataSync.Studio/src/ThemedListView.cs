/*
 * Applies the Explorer visual theme to the list view each time its native window handle is
 * created.
 */
using System;
using System.Windows.Forms;

sealed class ThemedListView : System.Windows.Forms.ListView
{
    [System.Runtime.InteropServices.DllImport("uxtheme.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    extern static int SetWindowTheme(IntPtr hWnd, string appName, string partList);

    public ThemedListView()
    {

    }

    protected override void CreateHandle()
    {
        base.CreateHandle();
        // This must follow base.CreateHandle, because Handle exists only after it.
        SetWindowTheme(this.Handle, "explorer", null);
    }
}
