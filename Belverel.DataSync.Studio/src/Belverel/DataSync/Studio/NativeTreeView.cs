/*
 * Applies the Explorer theme to a TreeView through SetWindowTheme once the base class has created
 * its native window handle.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    class NativeTreeView : TreeView
    {
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private extern static int SetWindowTheme(System.IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        protected override void CreateHandle()
        {
            base.CreateHandle();
            SetWindowTheme(this.Handle, "explorer", null);
        }
    }
}
