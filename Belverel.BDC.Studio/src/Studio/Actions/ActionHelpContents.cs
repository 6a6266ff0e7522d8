/*
 * Opens the configured help file with the shell and ignores any failure to launch it, so the
 * action always reports Success.
 */
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio.Actions
{
    class ActionHelpContents : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            try
            {
                System.Diagnostics.Process.Start(Global.Instance.HelpFile);
            }
            catch
            {
            }

            return UIActionResult.Success;

        }
    }
}
