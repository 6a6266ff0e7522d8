/*
 * Shows the About dialog modally over the main form, passing it the license returned by validating
 * the FMain type through the license manager.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Belverel.Licensing;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    internal class ActionHelpAbout : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // The cast requires the validated license to be a StdEditionLicense.
            var license = (StdEditionLicense)LicenseManager.Validate(typeof(FMain), state.MainForm);

            using (var aboutForm = new FAbout(license))
            {
                aboutForm.ShowDialog(state.MainForm);
            }

            return UIActionResult.Success;
        }
    }
}
