/*
 * Stands in for an action name with no implementation. It shows the name in a message box and
 * reports Failure.
 */
namespace Belverel.DataSync.Studio.Actions
{
    using System.Windows.Forms;

    using Properties;

    class ActionUnknown : UIAction
    {
        public string ActionName { get; set; }

        public ActionUnknown(string actionName)
        {
            ActionName = actionName;
        }

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            MessageBox.Show(state.MainForm, $"TODO Action: [{ActionName}]", Resources.ApplicationName,
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // Failure lets the caller know nothing was done.
            return UIActionResult.Failure;
        }
    }
}
