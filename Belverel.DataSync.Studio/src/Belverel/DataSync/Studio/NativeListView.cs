/*
 * Gives a ListView the Explorer visual style by calling uxtheme's SetWindowTheme on its native
 * handle each time one is created.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    class NativeListView : ListView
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
