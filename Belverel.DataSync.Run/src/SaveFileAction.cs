/*
 * Save-as action that asks for a file name, saves the solution through the inherited SaveSolution
 * and clears the dirty flag.
 */
using Belverel.DataSync.Run.Actions;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Prompts to Save a file!
/// </summary>
internal sealed class SaveFileAction : SaveSolutionAction 
{
	public SaveFileAction() : base()
	{
		//Nothing
	}

	public override ActionResult Execute(IUIContext context)
	{
		using (SaveFileDialog dialog = new SaveFileDialog())
		{
			// The dialog starts in the current solution's folder.
			dialog.InitialDirectory = context.Solution.SolutionPath;
			dialog.Filter = ResourceStrings.GetString(-1051493316);
			dialog.CheckPathExists = true;
			dialog.Title = ResourceStrings.GetString(-1051493304);

			// Dirty is cleared only after SaveSolution returns; a cancelled dialog leaves it
			// unchanged and yields Cancel.
			if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
			{
				this.SaveSolution(context, dialog.FileName);
				context.Dirty = false;

				return ActionResult.OkContinue;
			}
		}

		return ActionResult.Cancel;
	}
}
