/*
 * Opens the configuration dialog for the current step, skipping it when there is no step or it is
 * a data sync handler. Only an OK result marks the context dirty and returns Success.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;

sealed class ShowStepDialogAction : UiAction
{
	public ShowStepDialogAction()
	{
	}

	public override ActionResult Execute(IUIContext context)
	{
		if (context.Step != null && !context.Step.IsDataSyncHandler)
		{
			using (var configurationForm = new StepHandlerConfigForm(context.Step))
			{
				if (configurationForm.ShowDialog(context.MainForm) == DialogResult.OK)
				{
					context.Dirty = true;
					return ActionResult.Success;
				}
			}
		}

		return ActionResult.Ignore;
	}
}
