namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Copies the agent files (SourceFolder\Service) into TargetFolder\Service for a service-only
    /// tenant; uninstall and rollback delete the tenant folder.
    /// </summary>
    internal class InstallServiceFilesStage : InstallStage {
        public string SourceFolder { get; set; }

        public string TargetFolder { get; set; }

        public InstallServiceFilesStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override bool PreValidate() {
            if (String.IsNullOrEmpty(this.SourceFolder) || String.IsNullOrEmpty(this.TargetFolder)) {
                return false;
            }

            this.LogMessage("InstallServiceFiles.PreValidate", "Check " + Path.Combine(this.SourceFolder, "Service") + " contains files.");
            if (!Directory.Exists(Path.Combine(this.SourceFolder, "Service")) || !Directory.GetFiles(Path.Combine(this.SourceFolder, "Service"), "*.*", SearchOption.AllDirectories).Any()) {
                return false;
            }

            this.LogMessage("InstallServiceFiles.PreValidate", "Check " + this.TargetFolder + " is empty.");
            return !Directory.Exists(this.TargetFolder) || !Directory.GetFiles(this.TargetFolder, "*.*", SearchOption.AllDirectories).Any();
        }

        public override void Install() {
            var from = Path.Combine(this.SourceFolder, "Service");
            var to = Path.Combine(this.TargetFolder, "Service");
            this.LogMessage("InstallServiceFiles.Install", "Copy Service files from " + from + " to " + to);

            foreach (var file in Directory.GetFiles(from, "*.*", SearchOption.AllDirectories)) {
                var target = Path.Combine(to, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public override void UnInstall() {
            this.LogMessage("InstallServiceFiles.UnInstall", "Delete Directory " + this.TargetFolder);
            if (Directory.Exists(this.TargetFolder)) {
                Directory.Delete(this.TargetFolder, true);
            }
            base.UnInstall();
        }

        public override void Rollback() {
            try {
                this.UnInstall();
            }
            finally {
                base.Rollback();
            }
        }
    }
}
