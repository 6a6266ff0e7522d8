/*
 * Shows a folder browser that starts at ProductInfo.ConnectionRegistryPath. On OK it switches the
 * context's connection library to the chosen folder and returns Success; any other dialog result
 * returns Cancelled. The dialog is disposed in the finally block on every exit path.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync;

internal sealed class ChooseFolderAction : ActionBase
{
	public override ActionResult2 Execute(Belverel.DataSync.Studio.Actions.IUIContext context)
	{
		FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
		try
		{
			folderBrowserDialog.Description = StringLookup.o(-85465757);
			folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
			folderBrowserDialog.SelectedPath = ProductInfo.ConnectionRegistryPath;
			if (folderBrowserDialog.ShowDialog(context.MainForm) == DialogResult.OK)
			{
				context.ChangeConnectionLibrary(folderBrowserDialog.SelectedPath);
				return ActionResult2.Success;
			}
			return ActionResult2.Cancelled;
		}
		finally
		{
			((IDisposable)folderBrowserDialog)?.Dispose();
		}
	}
}
