/*
 * Saves the current solution, asking for a file name through a save dialog only when the solution
 * has none yet. SaveSolution writes through a NullExecutionContext built from the UI context's
 * solution, settings and security service. It then changes the process working directory to the
 * saved file's folder and reports the path back through SolutionSaved.
 */
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Run;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Interfaces;

internal class SaveSolutionAction : UiAction
{
	public SaveSolutionAction()
	{
	}

	public override ActionResult Execute(IUIContext uiContext)
	{
		if (string.IsNullOrEmpty(uiContext.Solution.SolutionFileName)){
			SaveFileDialog dialog = new SaveFileDialog();
			try{
				dialog.InitialDirectory = uiContext.Solution.SolutionPath;
				dialog.Filter = ResourceStrings.GetString(-1051493316);
				dialog.CheckPathExists = true;
				dialog.Title = ResourceStrings.GetString(-1051493304);
				if (dialog.ShowDialog(uiContext.MainForm) == DialogResult.OK){
					SaveSolution(uiContext, dialog.FileName);
					return ActionResult.None;
				}
			}
			finally{
				dialog.Dispose();
			}
		}
		else{
			SaveSolution(uiContext, uiContext.Solution.SolutionFileName);
			return ActionResult.None;
		}
		// Reached only when the save dialog is dismissed.
		return ActionResult.Cancel;
	}

	protected void SaveSolution(IUIContext context, string saveAs)
	{
		IExecutionContext nContext = new NullExecutionContext(context.Solution,context.ApplicationSettings, context.SecurityService);

		context.Solution.SaveProject(nContext, saveAs);

		System.Environment.CurrentDirectory = Path.GetDirectoryName(saveAs);

		context.SolutionSaved(saveAs);
	}
}
