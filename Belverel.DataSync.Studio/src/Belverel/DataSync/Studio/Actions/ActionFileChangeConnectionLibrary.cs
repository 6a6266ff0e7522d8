/*
 * Lets the user pick a new connection library folder and hands the chosen path to the UI context,
 * which does the actual switch.
 */
using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileChangeConnectionLibrary : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Select Connection Library Folder Location.";
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                // Starts the browser at the current connection registry path. Setting RootFolder
                // to MyComputer lets the user move from there to any drive.
                folderBrowserDialog.SelectedPath = ProductInfo.ConnectionRegistryPath;
                UIActionResult uiActionResult;

                if (folderBrowserDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.ChangeConnectionLibrary(folderBrowserDialog.SelectedPath);
                    uiActionResult = UIActionResult.Success;
                } 
                else
                {
                    // Cancelling the dialog reports Failure and never calls
                    // ChangeConnectionLibrary.
                    uiActionResult = UIActionResult.Failure;
                }

                return uiActionResult;
            }
        }
    }
}
