/*
 * Base class for UI actions. Subclasses override Execute, which otherwise returns Cancelled.
 * ExecuteAsync wraps the synchronous Execute result in an already-completed task. The class also
 * holds one captured exception, set and read through a getter and setter pair, and offers a shared
 * license-dialog helper.
 */
using Belverel.DataSync.Studio.Actions;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;

abstract class ActionBase
{
    private ExceptionDispatchInfo _exceptionInfo;

    public ExceptionDispatchInfo GetCapturedException()
    {
        return _exceptionInfo;
    }

    public void SetCapturedException(ExceptionDispatchInfo exceptionInfo)
    {
        _exceptionInfo = exceptionInfo;
    }

    public virtual ActionResult2 Execute(IUIContext context)
    {
        return ActionResult2.Cancelled;
    }

    public virtual Task<ActionResult2> ExecuteAsync(IUIContext context)
    {
        return Task.FromResult(this.Execute(context));
    }

    /// <summary>
    /// Returns Success without showing anything when there is no record or it is not licensed.
    /// Otherwise OK on the form refreshes the license and returns Refreshed, and any other dialog
    /// result returns Cancelled.
    /// </summary>
    protected ActionResult2 ShowLicenseDialog(IUIContext context)
    {
        var record = LicenseCache.GetLicense();

        if (record != null && record.IsLicensed())
        {
            using (var activateForm = new AboutForm(LicenseCache.GetLicense(), Resources2.ErrorTitle))
            {
                if (activateForm.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    context.LicenseRefresh();
                    return ActionResult2.Refreshed;
                }

                return ActionResult2.Cancelled;
            }
        }

        return ActionResult2.Success;
    }
}
