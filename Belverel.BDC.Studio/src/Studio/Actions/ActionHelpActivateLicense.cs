/*
 * Opens the license-key dialog prefilled with the license the provider finds for FMain, and
 * succeeds only if the dialog returns OK.
 */
using System.Windows.Forms;
using Belverel.Licensing;

namespace Belverel.BDC.Studio.Actions
{
    internal class ActionHelpActivateLicense : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            MyLicenseProvider lp = new MyLicenseProvider();
            // The as-cast gives null if the provider returns some other license type.
            StdEditionLicense lic = lp.GetLicense(null, typeof(FMain), null, false) as StdEditionLicense;

            using (FRegisterLicenseKey f = new FRegisterLicenseKey(lic))
            {
                if (f.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    return UIActionResult.Success;
                }
            }
            return UIActionResult.Failure;
        }
    }
}
