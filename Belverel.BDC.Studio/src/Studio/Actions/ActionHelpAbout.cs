/*
 * Shows the About dialog, passing the standard-edition license when LicenseManager validates one
 * for FMain; any validation or cast failure is swallowed, so FAbout receives null.
 */
using System.Windows.Forms;
using Belverel.Licensing;
using ActiproSoftware.UIStudio;
namespace Belverel.BDC.Studio.Actions
{
    class ActionHelpAbout : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            StdEditionLicense lic = null;

            try
            {
            
                lic = (StdEditionLicense)System.ComponentModel.LicenseManager.Validate(typeof(FMain), state.MainForm);
           
            }
            catch { }

            using (FAbout about = new FAbout(lic))
            {
                about.ShowDialog(state.MainForm);
            }

            return UIActionResult.Success;
        }
    }
}
