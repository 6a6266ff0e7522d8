/*
 * List view that applies a window theme through the native SetWindowTheme call whenever its handle
 * is created, so a recreated handle gets the theme again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Belverel.DataSync.Run
{
	public sealed class ThemedListView : ListView
	{
		[DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
		private static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

		public ThemedListView()
		{
		}

		protected override void CreateHandle()
		{
			base.CreateHandle();
			// Must come after base.CreateHandle, since Handle refers to a real window only from
			// then on.
			ThemedListView.SetWindowTheme(base.Handle, ResourceStrings.GetString(-1051511689), null);
		}
	}
}
