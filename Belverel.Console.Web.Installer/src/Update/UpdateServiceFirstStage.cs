/*
 * Opens the update chain for a service-only update, with no previous stage. PreValidate rejects
 * installed versions below major 6 and logs how to proceed. Otherwise it stops the named Windows
 * service when it is running, waiting up to 30 seconds.
 */
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Install;
using System;
using System.ServiceProcess;

namespace Belverel.Console.Web.Installer.Update
{
    class UpdateServiceFirstStage : InstallStage
    {
        public string ServiceName { get; set; }
        public string Version { get; set; }

        public UpdateServiceFirstStage(Action<InstallStageLogSeverity, string, string> logCallback) : base(null, logCallback)
        {
        }

        public override void Start()
        {
            LogMessage("Update.Start", "Start updating Ouvvi Service " + ServiceName);
        }

        public override bool PreValidate()
        {
            // Version must parse as two to four numeric parts, such as "6.0"; "5.4" is refused
            // below, and null throws.
            var currentVersion = new Version(Version);
            if (currentVersion.Major < 6)
            {
                LogErrorMessage("Update.PreValidate", "Upgrades from V4 to V6 are currently un-supported.");
                LogMessage("Update.PreValidate", "To upgrade to V6 un-install then install as a new V6 instance.");
                return false;
            }

            // Stop the Service as its running; a service that is not installed is skipped.
            using (var service = new ServiceController(ServiceName))
            {
                // ServiceName is not checked for empty. WaitForStatus throws after 30 seconds.
                if (Helper.QueryService(ServiceName) == ServiceControllerStatus.Running)
                {
                    LogMessage("Update.PreValidate", "Stopping Ouvvi Service");
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }

            // True whenever the version check passes; a timeout while stopping surfaces as an
            // exception rather than false.
            return true;
        }
    }
}
