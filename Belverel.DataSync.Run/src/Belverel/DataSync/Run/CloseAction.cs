/*
 * Asks the UI context to close and reports success, with no confirmation step of its own.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;

namespace Belverel.DataSync.Run
{
	internal sealed class CloseAction : UiAction
	{
		public CloseAction()
		{
		}

		public override ActionResult Execute(IUIContext context)
		{
			context.Close();
			return ActionResult.Success;
		}
	}
}
