/*
 * Opens an update chain with no previous stage, given the installed version, the service name and
 * the site name. PreValidate refuses any installed version below major 6. It then stops the
 * Windows service if it is running, and the site's application pool if it is not already stopped.
 * It waits up to 30 seconds for each.
 */
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Install;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Belverel.Console.Web.Installer.Update
{
    /// <summary>
    /// Check the installed version and stop the service and app pool before updating
    /// </summary>
    class UpdateFirstStage : InstallStage
    {
        public string SiteName { get; set; }
        public string ServiceName { get; set; }
        public string Version { get; set; }

        public UpdateFirstStage(Action<InstallStageLogSeverity, string, string> logCallback) : base(null, logCallback)
        {
        }

        public override void Start()
        {
            LogMessage("Update.Start", "Start updating Ouvvi " + SiteName);
        }

        public override bool PreValidate()
        {
            var currentVersion = new Version(Version);
            // Only the major part counts: "5.9.9" is refused and "6.0" passes.
            if (currentVersion.Major < 6)
            {
                LogErrorMessage("Update.PreValidate", "Upgrades from V4 to V6 are currently un-supported.");
                LogMessage("Update.PreValidate", "To upgrade to V6 un-install then install as a new V6 instance.");
                return false;
            }

            // An empty ServiceName skips this step; a service that is not installed reads as Stopped.
            if (!string.IsNullOrEmpty(ServiceName))
            {
                // Stop the Service as its running.
                using (var service = new ServiceController(ServiceName))
                {
                    if (Helper.QueryService(ServiceName) == ServiceControllerStatus.Running)
                    {
                        LogMessage("Update.PreValidate", "Stopping Ouvvi Service");
                        service.Stop();
                        // If the service has not reached Stopped within 30 seconds, this throws a
                        // timeout exception instead of returning false.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }

            if (!string.IsNullOrEmpty(SiteName))
            {
                // Stop the Pool if running
                using (var serverManager = new ServerManager())
                {
                    var mySite = serverManager.Sites.FirstOrDefault(site => site.Name.Equals(SiteName, StringComparison.OrdinalIgnoreCase));
                    if (mySite != null)
                    {
                        var appPool = serverManager.ApplicationPools.FirstOrDefault(pool => pool.Name.Equals(mySite.Applications[0].ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
                        // Any state other than Stopped, including Starting or Stopping, leads to
                        // Stop.
                        if (appPool != null && appPool.State != ObjectState.Stopped)
                        {
                            LogMessage("Update.PreValidate", "Stopping " + appPool.Name + " AppPool");
                            appPool.Stop();
                            var timeout = DateTime.Now.Add(TimeSpan.FromSeconds(30));
                            // Polls once a second while the pool reports Stopping, logging each
                            // round, for about 30 seconds at most. When time runs out it leaves
                            // the loop without an error.
                            while (appPool.State == ObjectState.Stopping && timeout > DateTime.Now)
                            {
                                LogMessage("Update.PreValidate", "IIS AppPool " + appPool.Name + " Stopping.");
                                Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                            }
                        }
                    }
                }

            }

            // True once the version check passes, whether or not the pool actually reached
            // Stopped.
            return true;
        }
    }
}
