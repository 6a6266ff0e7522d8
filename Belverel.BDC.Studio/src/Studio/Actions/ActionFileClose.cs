/*
 * Asks whether to save unsaved changes before the project closes, and returns Success when the
 * close may go ahead or Failure when the user cancels. The prompt shows the current file's name,
 * or a default name for a project that has never been saved.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio.Actions
{
    class ActionFileClose : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            string fileName = "Untitled.bdcprj";
            if (!String.IsNullOrEmpty(state.CurrentFileName))
            {
                fileName = Path.GetFileName(state.CurrentFileName);
            }

            if (state.IsDirty())
            {
                DialogResult resp = MessageBox.Show(state.MainForm, String.Format("Do you want to save your changes to [{0}] ?",fileName), 
                    Resources.ApplicationName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (resp == DialogResult.No)
                    return UIActionResult.Success;
                else if (resp == DialogResult.Yes)
                {
                  UIAction saveAction = ActionFactory.GetAction("File.Save");
                  // Choosing Yes passes the decision to the "File.Save" action, so a failed or
                  // cancelled save also stops the close.
                  return saveAction.ExecuteAppAction(state);
                }
                else
                    return UIActionResult.Failure;
            }
            return UIActionResult.Success;
        }
    }
}
