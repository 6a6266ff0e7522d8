/*
 * Registers a new IIS site through ServerManager: an application pool named after the site, one
 * root application and virtual directory pointing at WebFolder, one binding, and anonymous or
 * Windows authentication for that site. All changes are built in memory and written by one
 * CommitChanges, so a failure before it leaves IIS untouched. PreValidate requires that neither
 * the site nor the pool exists and PostValidate that both do, matching names case-insensitively.
 * Rollback and UnInstall share UnInstallSite, which stops and removes the site's pool and the
 * site, and both hand on to the base class even if that removal throws.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.Linq;

    using Microsoft.Web.Administration;

    using Belverel.Console.Web.Installer.Configuration;

    internal class InstallIISAppStage : InstallStage {
        public string Name { get; set; }

        public int TCPPort { get; set; }

        public string WebFolder { get; set; }

        public string HostHeader { get; set; }

        public string AppPoolUsername { get; set; }

        public string AppPoolPassword { get; set; }

        /// <summary>
        /// Derived from Name, e.g. Portal gives PortalAppPool; creation, validation and logging all
        /// rely on this naming.
        /// </summary>
        public string AppPoolName => this.Name + "AppPool";

        public AuthMode AuthMode { get; set; }

        public InstallIISAppStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback) {
        }

        public override void Install() {
            this.LogMessage("InstallIISApp.Install", "Install IIS App " + this.Name);

            using (ServerManager manager = new ServerManager()) {
                // Create next availiable ID based on Site ID's in use (start at 1)
                int nextAvailableID = 1;
                var siteIds = manager.Sites.Select(s => s.Id).ToHashSet(); // HashSet for speed
                // Finds the lowest positive ID not in use, filling gaps: with existing IDs 1, 2
                // and 4 the new site gets 3.
                while (siteIds.Contains(nextAvailableID))
                    nextAvailableID++;

                this.LogMessage("InstallIISApp.Install", "Create IIS AppPool " + this.AppPoolName);
                var appPool = manager.ApplicationPools.Add(this.AppPoolName);
                // Runs the pool on the .NET Framework 4 CLR, and LoadUserProfile makes IIS load
                // the pool identity's user profile.
                appPool.ManagedRuntimeVersion = "v4.0";
                appPool.ProcessModel.LoadUserProfile = true;

                // Applications on Arm64 PC's fail to start with a 503 error.
                if (EnvironmentConfiguration.IsArmCPU) {
                    appPool["enableEmulationOnWinArm64"] = false;
                }

                // https://learn.microsoft.com/en-au/iis/manage/managing-your-configuration-settings/the-applicationhost-config-configuration-file
                if (!string.IsNullOrEmpty(this.AppPoolUsername)) {
                    if (string.Equals(AppPoolUsername, NTAccountHelper.NetworkServiceAccountName, StringComparison.OrdinalIgnoreCase)) {
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
                    }
                    else if (string.Equals(AppPoolUsername, NTAccountHelper.LocalServiceAccountName, StringComparison.OrdinalIgnoreCase)) {
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalService;
                    }
                    else if (string.Equals(AppPoolUsername, NTAccountHelper.LocalSystemAccountName, StringComparison.OrdinalIgnoreCase)) {
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                    }
                    else if (string.Equals(AppPoolUsername, "ApplicationPoolIdentity", StringComparison.OrdinalIgnoreCase)) {
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
                    }
                    else {
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                        appPool.ProcessModel.UserName = this.AppPoolUsername;
                        appPool.ProcessModel.Password = this.AppPoolPassword;
                    }
                }

                this.LogMessage("InstallIISApp.Install", "Create IIS App " + this.Name);
                var newSite = manager.Sites.CreateElement();
                // Site IDs are long in this API, hence the conversion.
                newSite.Id = Convert.ToInt64(nextAvailableID);
                // The name is set as a raw attribute; the lookups in validation and uninstall
                // match on it.
                newSite.SetAttributeValue("name", this.Name);
                newSite.ServerAutoStart = true;

                var application = newSite.Applications.CreateElement();
                application.Path = @"/";
                application.ApplicationPoolName = this.AppPoolName;

                this.LogMessage("InstallIISApp.Install", "Create IIS Virtual Directory " + this.WebFolder);
                var virtualDirectory = application.VirtualDirectories.CreateElement();
                virtualDirectory.PhysicalPath = this.WebFolder;
                virtualDirectory.Path = @"/";

                var binding = newSite.Bindings.CreateElement();
                binding.Protocol = TCPPort == 443 ? "https" : "http";
                // Binds all addresses on TCPPort with the host header, e.g. *:8080:localhost when
                // HostHeader is null; an empty HostHeader is kept and leaves the host part blank.
                binding.BindingInformation = string.Format("*:{0}:{1}", this.TCPPort, this.HostHeader ?? "localhost");
                // Port 443 alone switches the binding to https with sslFlags 1, which marks it as
                // using Server Name Indication; every other port gets plain http with flags 0.
                binding["sslFlags"] = this.TCPPort == 443 ? 1 : 0;

                // Children are attached bottom-up, and the site joins the collection last, once it
                // is fully built.
                application.VirtualDirectories.Add(virtualDirectory);
                newSite.Bindings.Add(binding);
                newSite.Applications.Add(application);
                manager.Sites.Add(newSite);

                // Setup Authentication
                var appHostConfig = manager.GetApplicationHostConfiguration();
                // Sections opened with the site name as the location path affect only this site.
                var anonymousAuthenticationSection = appHostConfig.GetSection("system.webServer/security/authentication/anonymousAuthentication", this.Name);
                var windowsAuthenticationSection = appHostConfig.GetSection("system.webServer/security/authentication/windowsAuthentication", this.Name);

                // Exactly one of the two is enabled: Windows mode turns anonymous access off and
                // Windows authentication on, and every other mode does the reverse.
                anonymousAuthenticationSection["enabled"] = AuthMode != AuthMode.Windows;
                windowsAuthenticationSection["enabled"] = AuthMode == AuthMode.Windows;

                manager.CommitChanges();
            }
        }

        public override bool PostValidate() {
            using (ServerManager serverManager = new ServerManager()) {
                // Checks only that the site and pool exist, not their settings or state.
                var site = serverManager.Sites.FirstOrDefault(s => s.Name.Equals(this.Name, StringComparison.OrdinalIgnoreCase));
                if (site == null) {
                    return false;
                }

                var appPool = serverManager.ApplicationPools.FirstOrDefault(pool => pool.Name.Equals(this.AppPoolName, StringComparison.OrdinalIgnoreCase));
                if (appPool == null) {
                    return false;
                }
            }

            return true;
        }

        public override bool PreValidate() {
            using (ServerManager serverManager = new ServerManager()) {
                this.LogMessage("InstallIISApp.PreValidate", "Check IIS App " + this.Name + " does not exist.");
                var site = serverManager.Sites.FirstOrDefault(s => s.Name.Equals(this.Name, StringComparison.OrdinalIgnoreCase));
                if (site != null) {
                    return false;
                }

                this.LogMessage("InstallIISApp.PreValidate", "Check IIS AppPool " + this.AppPoolName + " does not exist.");
                var appPool = serverManager.ApplicationPools.FirstOrDefault(pool => pool.Name.Equals(this.AppPoolName, StringComparison.OrdinalIgnoreCase));
                if (appPool != null) {
                    return false;
                }
            }

            return true;
        }

        public override void Rollback() {
            try {
                this.UnInstallSite();
            }
            finally {
                base.Rollback();
            }
        }

        public override void UnInstall() {
            try {
                this.UnInstallSite();
            } finally {
                base.UnInstall();
            }
        }

        private void UnInstallSite() {
            using (ServerManager serverManager = new ServerManager()) {
                // Stop and Delete Site
                var mySite = serverManager.Sites.FirstOrDefault(site => site.Name.Equals(this.Name, StringComparison.OrdinalIgnoreCase));
                if (mySite != null) {
                    // The pool is found through the site's first application rather than through
                    // AppPoolName, so the pool actually serving the site is the one removed.
                    var mySitePool = serverManager.ApplicationPools.FirstOrDefault(pool => pool.Name.Equals(mySite.Applications[0].ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
                    if (mySitePool != null) {
                        this.LogMessage("InstallIISApp.UnInstall", "Stop Site " + this.Name);

                        // Only a started pool is stopped; the wait polls once a second while the
                        // pool reports Stopping and gives up after about 30 seconds, and removal
                        // goes ahead either way.
                        if (mySitePool.State == ObjectState.Started) {
                            mySitePool.Stop();
                            DateTime timeout = DateTime.Now.Add(TimeSpan.FromSeconds(30));
                            while (mySitePool.State == ObjectState.Stopping && timeout > DateTime.Now) {
                                LogMessage("InstallIISApp.UnInstall", "IIS AppPool " + mySitePool.Name + " Stopping.");
                                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                            }
                        }

                        this.LogMessage("InstallIISApp.UnInstall", "Delete AppPool " + this.AppPoolName);
                        // Removes the pool from the in-memory configuration; nothing is written
                        // until CommitChanges.
                        serverManager.ApplicationPools.Remove(mySitePool);
                    }

                    this.LogMessage("InstallIISApp.UnInstall", "Delete Site " + this.Name);
                    serverManager.Sites.Remove(mySite);
                }

                // Commit
                serverManager.CommitChanges();
            }
        }
    }
}
