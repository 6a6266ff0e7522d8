/*
 * Tree view drawn with the Explorer visual style, which is applied through uxtheme once the window
 * handle exists. Indent and row height are held at 19 pixels scaled to the control's DPI.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class IndentedTreeView : TreeView
{
	[DllImport("uxtheme.dll", CharSet = CharSet.Unicode, EntryPoint = "SetWindowTheme")]
	private static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, string pszSubIdList);

	public IndentedTreeView()
	{
	}

	protected override void CreateHandle()
	{
		base.CreateHandle();
		// The theme needs a real window handle, so it can only be set after base.CreateHandle.
		IndentedTreeView.SetWindowTheme(base.Handle, "Explorer", null);
	}

	protected override void OnFontChanged(EventArgs e)
	{
		base.OnFontChanged(e);
		// Scale factor is DeviceDpi over 96; at 144 DPI, ScaleInt receives 19 and 1.5. This is
		// reapplied after each font change and again on each DPI change.
		base.Indent = DpiScaler.ScaleInt(19, this.DeviceDpi / 96f);
		base.ItemHeight = DpiScaler.ScaleInt(19, this.DeviceDpi / 96f);
	}

	protected override void OnDpiChangedAfterParent(EventArgs e)
	{
		base.OnDpiChangedAfterParent(e);
		base.Indent = DpiScaler.ScaleInt(19, this.DeviceDpi / 96f);
		base.ItemHeight = DpiScaler.ScaleInt(19, this.DeviceDpi / 96f);
	}
}
