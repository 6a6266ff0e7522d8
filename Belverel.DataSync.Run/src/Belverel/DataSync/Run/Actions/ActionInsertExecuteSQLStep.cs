/*
 * Adds a new SQL-execution step named "Execute SQL" to the current solution through the UI
 * context, and always reports success.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    internal class ActionInsertExecuteSQLStep :UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var step = new ExecuteSQLStepHandler {Name = "Execute SQL"};

            state.AddStep(step);

            return UIActionResult.Success;
        }
    }
}
