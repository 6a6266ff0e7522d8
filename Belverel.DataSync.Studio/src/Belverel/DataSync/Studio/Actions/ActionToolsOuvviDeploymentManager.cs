namespace Belverel.DataSync.Studio.Actions
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Project Action To Start the Ouvvi Deployment Manager.
    /// </summary>
    class ActionToolsOuvviDeploymentManager : UIAction
    {
        /// <summary>
        /// Starts the deployment manager installer through the shell.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.Console.Web.Installer.exe"))
            {
                UseShellExecute = true,
                LoadUserProfile = true // important - makes credential provider work
            });

            return UIActionResult.Success;
        }
    }
}
