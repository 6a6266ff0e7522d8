/*
 * Opens a target built from the assembly version and the license issue date through the shell.
 * Failure to start it maps to a failed result, and any other exception propagates.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Belverel.DataSync.Studio.Actions;

internal sealed class VersionInfoAction : ActionBase
{
    public VersionInfoAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        try
        {
            var license = LicenseCache.GetLicense();
            var version = typeof(VersionInfoAction).Assembly.GetName().Version;
            var startInfo = new ProcessStartInfo();
            // The format receives major, minor and build numbers plus the issue date in a
            // looked-up date format; UseShellExecute lets the shell choose how to open the result.
            startInfo.FileName = string.Format(StringLookup.o(-85468261), version.Major, version.Minor, version.Build, license.IssueDate().ToString(StringLookup.o(-85469146)));
            startInfo.UseShellExecute = true;
            Process.Start(startInfo);
        }
        catch (Win32Exception)
        {
            // Only Win32Exception from Process.Start is caught; an exception from reading the
            // license is not.
            return ActionResult2.Fail;
        }

        return ActionResult2.Ok;
    }
}
