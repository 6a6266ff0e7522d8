/*
 * A menu action that opens the system-properties dialog modally over the main window, only when
 * the current project has system properties.
 */
using System.Windows.Forms;

namespace Belverel.BDC.Studio.Actions
{
    internal class ActionEditProperties : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SystemProperties != null)
            {
                using (FEditSystemProperties f = new FEditSystemProperties())
                {
                    f.ShowDialog(state.MainForm);
                }
            }
            // Reports success whether or not the dialog was shown.
            return UIActionResult.Success;
        }
    }
}
