/*
 * Opens solution or project files that the user picks in a multi-select file dialog. Execute hands
 * each chosen path to OpenFile, which dispatches on the file extension. A .sln file goes to
 * OpenProject. A .saf file first lets a registered action deal with unsaved changes, then goes to
 * OpenSolution. Dismissing the dialog yields Cancel.
 */
#region Using references

using System;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;

#endregion

internal sealed class OpenFilesAction : UiAction
{
	public OpenFilesAction()
	{
	}

	public override ActionResult Execute(IUIContext uiContext)
	{
		OpenFileDialog openDialog = new OpenFileDialog();

		try
		{
			openDialog.Filter = ResourceStrings.GetString(-1051495692);
			openDialog.CheckFileExists = true;
			openDialog.CheckPathExists = true;
			openDialog.Title = ResourceStrings.GetString(-1051495615);
			openDialog.Multiselect = true;

			if (openDialog.ShowDialog(uiContext.MainForm) == DialogResult.OK)
			{
				// A Cancel from OpenFile for one file does not stop the loop, so later files are
				// still opened.
				foreach (string filename in openDialog.FileNames)
				{
					OpenFile(uiContext, filename, null);
				}
				uiContext.UpdateProjectView();
				uiContext.UpdateSettingView();
				return ActionResult.None;
			}
		}
		finally
		{
			openDialog.Dispose();
		}
		return ActionResult.Cancel;
	}

	public ActionResult OpenFile(IUIContext uiContext, string fileName, string sourceFileName)
	{
		// ToLower makes the match case-insensitive, so Data.SLN counts as .sln. Any other
		// extension, including none, throws ArgumentException, and Execute does not catch it.
		switch (Path.GetExtension(fileName).ToLower())
		{
			case ".sln":
				uiContext.OpenProject(fileName);
				break;

			case ".saf":
				// When the state is dirty, the looked-up action must return None to go on; any
				// other result abandons this file.
				if (uiContext.Dirty && ActionRegistry.GetAction(ResourceStrings.GetString(-1051494484)).Execute(uiContext) != ActionResult.None)
				{
					return ActionResult.Cancel;
				}
				uiContext.OpenSolution(fileName, sourceFileName);
				break;

			default:
				throw new ArgumentException(ResourceStrings.GetString(-1051495729));
		}

		uiContext.UpdateProjectView();
		uiContext.UpdateSettingView();

		return ActionResult.None;

	}
}
