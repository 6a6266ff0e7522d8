/*
 * Adds a new HTTP download step named "Download File" through the UI context's AddStep and returns
 * Success.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    class ActionInsertHttpDownloadFileStep : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.AddStep(new Handlers.HttpFileDownloadStepHandler() { Name = "Download File" });
            return UIActionResult.Success;
        }
    }
}
