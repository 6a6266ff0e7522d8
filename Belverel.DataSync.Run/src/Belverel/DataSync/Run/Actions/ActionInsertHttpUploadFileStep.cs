/*
 * Appends an HTTP upload step named "Upload File" through the UI context's AddStep; this action
 * has no failure path.
 */
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    internal class ActionInsertHttpUploadFileStep : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.AddStep(new Handlers.HttpFileUploadStepHandler() { Name = "Upload File" });
            return UIActionResult.Success;
        }
    }
}
