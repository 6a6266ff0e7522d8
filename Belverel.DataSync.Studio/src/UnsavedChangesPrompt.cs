/*
 * Before the current project is discarded, asks whether to save it if the UI reports unsaved
 * changes. The prompt names the destination file, or "Data Config" when no destination is set. Yes
 * returns whatever the FileSaveAction action returns. No, or a clean UI, returns Success. Cancel
 * or closing the box returns Cancelled.
 */
using System.Windows.Forms;
using Belverel.DataSync.Studio.Actions;

internal sealed class UnsavedChangesPrompt : ActionBase
{
	public UnsavedChangesPrompt()
	{
	}

	public override ActionResult2 Execute(IUIContext ui)
	{
		string text = "Data Config";
		if (!string.IsNullOrEmpty(SyncSettings.GetInstance().GetDestinationName()))
		{
			// Only the file name is shown, so "projects\sync.cfg" appears as "sync.cfg".
			text = System.IO.Path.GetFileName(SyncSettings.GetInstance().GetDestinationName());
		}
		if (ui.IsDirty())
		{
			DialogResult dialogResult = MessageBox.Show(ui.MainForm, $"Save changes to {text}?", Resources2.ErrorTitle(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			if (dialogResult == DialogResult.No)
			{
				return ActionResult2.Success;
			}
			if (dialogResult == DialogResult.Yes)
			{
				return ProviderFactory.Create("FileSaveAction").Execute(ui);
			}
			return ActionResult2.Cancelled;
		}
		return ActionResult2.Success;
	}
}
