/*
 * Base for studio actions. A subclass overrides the synchronous or asynchronous execute method,
 * and whichever one it leaves alone reports Failure. ValidateLicense lets an action show the trial
 * dialog before it runs. LastError can hold a captured exception for rethrowing with its original
 * stack.
 */
namespace Belverel.DataSync.Studio.Actions
{
    using System.Runtime.ExceptionServices;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using Belverel.Licensing;

    using Properties;

    /// <summary>
    /// LicenseRefresh tells the caller that the user confirmed the trial dialog and the license
    /// state has been reloaded.
    /// </summary>
    enum UIActionResult
    {
        Success, Failure, LicenseRefresh
    }

    abstract class UIAction
    {
        public ExceptionDispatchInfo LastError { get; set; }

        public virtual UIActionResult ExecuteAppAction(IUIContext state)
        {
            return UIActionResult.Failure;
        }

        public virtual async Task<UIActionResult> ExecuteAppActionAsync(IUIContext state)
        {
            return await Task.FromResult(UIActionResult.Failure);
        }

        /// <summary>
        /// Success when there is no license object or it is licensed. When it is unlicensed, the
        /// trial dialog is shown: OK refreshes the license and returns LicenseRefresh, anything
        /// else returns Failure.
        /// </summary>
        protected UIActionResult ValidateLicense(IUIContext state)
        {
            var license = MyLicenseProvider.GetLicense();

            if (license != null && license.IsUnlicensed)
            {
                using (var ft = new FTrialDisplay(MyLicenseProvider.GetLicense(), Resources.ApplicationName))
                {
                    if (ft.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        state.LicenseRefresh();
                        return UIActionResult.LicenseRefresh;
                    }

                    return UIActionResult.Failure;
                }
            }

            return UIActionResult.Success;
        }
    }
}
