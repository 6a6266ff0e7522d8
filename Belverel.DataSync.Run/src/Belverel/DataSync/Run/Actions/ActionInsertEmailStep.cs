/*
 * Adds a new email step named "Send Email" to the current solution through the UI context, and
 * always reports success.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    internal class ActionInsertEmailStep : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            EmailStepHandler step = new EmailStepHandler {Name = "Send Email"};
            
            state.AddStep(step);
            
            return UIActionResult.Success;
        }
    }
}
