namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;

    /// <summary>
    /// Registers the tenant's agent (TargetFolder\Belverel.Console.Service.exe) as a Windows
    /// service through sc.exe, running under ServiceUsername.
    /// </summary>
    internal class InstallServiceStage : InstallStage {
        public string TargetFolder { get; set; }

        public string Name { get; set; }

        public string ServiceName { get; set; }

        public string ServiceUsername { get; set; }

        public string ServicePassword { get; set; }

        public string ServicePath => Path.Combine(this.TargetFolder, "Belverel.Console.Service.exe");

        public InstallServiceStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override bool PreValidate() {
            this.LogMessage("InstallService.PreValidate", "Check Service " + this.ServiceName + " does not exist.");
            return !Helper.GetServices().Any(s => s.ServiceName.Equals(this.ServiceName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Install() {
            this.LogMessage("InstallService.Install", "Install Service " + this.ServiceName);

            var cmd = "create \"" + this.ServiceName + "\" binpath= \"\\\"" + this.ServicePath + "\\\"\" start= delayed-auto obj= \"" + this.ServiceUsername + "\" password= \"" + this.ServicePassword + "\" DisplayName= \"Ouvvi Processing Service (" + this.Name + ")\"";

            if (this.StartSC(cmd) == 0) {
                this.StartSC("description \"" + this.ServiceName + "\" \"The Ouvvi Processing Service for Tenant " + this.Name + ".\"");
            }
        }

        public override bool PostValidate() {
            this.LogMessage("InstallService.PostValidate", "Check Service " + this.ServiceName + " exists.");
            return Helper.GetServices().Any(s => s.ServiceName.Equals(this.ServiceName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Rollback() {
            try {
                this.UnInstallService();
            }
            finally {
                base.Rollback();
            }
        }

        public override void UnInstall() {
            try {
                this.UnInstallService();
            }
            finally {
                base.UnInstall();
            }
        }

        private void UnInstallService() {
            if (Helper.GetServices().Any(s => s.ServiceName.Equals(this.ServiceName, StringComparison.OrdinalIgnoreCase))) {
                this.LogMessage("InstallService.UnInstall", "UnInstall Service " + this.ServiceName);
                Helper.StopService(this.ServiceName);
                this.StartSC("delete \"" + this.ServiceName + "\"");
            }
        }

        private int StartSC(string cmd) {
            using (var p = Process.Start(new ProcessStartInfo("sc.exe", cmd) { UseShellExecute = false, CreateNoWindow = true })) {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
