using System.Windows.Forms;

namespace Belverel.BDC.Studio.Actions
{
    /// <summary>
    /// Stands for a command name the factory does not know: it tells the user and does nothing.
    /// </summary>
    class ActionUnknown : UIAction
    {
        private readonly string actionName;

        public ActionUnknown(string actionName)
        {
            this.actionName = actionName;
        }

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            MessageBox.Show(state.MainForm, string.Format("The command [{0}] is not available.", actionName),
                Studio.Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return UIActionResult.Failure;
        }
    }
}
