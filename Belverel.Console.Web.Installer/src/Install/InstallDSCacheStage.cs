/*
 * Ensures the DataSync cache folder exists and publishes its path in the machine-wide
 * DATASYNCCACHEPATH environment variable. Two flags record which of those actions this run
 * actually performed, so Rollback undoes only its own work and leaves alone a folder that already
 * existed. Rollback then calls the previous stage's Rollback directly.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.IO;
    using System.Security.AccessControl;

    internal class InstallDSCacheStage : InstallStage {

        private const string DATASYNC_CACHEPATH = "DATASYNCCACHEPATH";

        private bool _setEnvronmentVariable = false;

        private bool _createdDataSyncCacheFolder;

        public string DSCacheFolder { get; set; }

        public InstallDSCacheStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override void Install() {
            if (!Directory.Exists(this.DSCacheFolder)) {
                this.LogMessage("ConfigureDSCacheFolder.Install", "Create DSCache Folder " + this.DSCacheFolder);
                var folder = Directory.CreateDirectory(this.DSCacheFolder);
                _createdDataSyncCacheFolder = true;

                // If the ACL cannot be read or written on this platform or with these rights, the
                // exception is swallowed and the folder keeps its inherited permissions.
                try {
                    var dirInfo = folder.GetAccessControl();
                    // Grants Authenticated Users Modify on files and subfolders; InheritOnly means
                    // the rule is inherited by children but does not apply to the cache folder
                    // itself.
                    dirInfo.AddAccessRule(new FileSystemAccessRule(@"NT AUTHORITY\Authenticated Users", FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                    folder.SetAccessControl(dirInfo);
                }
                catch (PlatformNotSupportedException) { }
                catch (UnauthorizedAccessException) { }
            }

            this.LogMessage("ConfigureDSCacheFolder.Install", "Create DATASYNC_CACHEPATH Environment Variable");
            // Machine scope writes the system environment, which needs administrative rights;
            // processes already running keep their old environment.
            Environment.SetEnvironmentVariable(DATASYNC_CACHEPATH, this.DSCacheFolder, EnvironmentVariableTarget.Machine);
            _setEnvronmentVariable = true;
        }

        public override bool PreValidate() {
            return !String.IsNullOrEmpty(this.DSCacheFolder);
        }

        public override void Rollback() {
            if (_setEnvronmentVariable) {
                LogMessage("ConfigureDSCacheFolder.UnInstall", "Delete Environment Variable DATASYNC_CACHEPATH");
                // Passing null deletes the machine variable.
                Environment.SetEnvironmentVariable(DATASYNC_CACHEPATH, null, EnvironmentVariableTarget.Machine);
            }

            if (_createdDataSyncCacheFolder) {
                LogMessage("ConfigureDSCacheFolder.UnInstall", "Delete Folder " + this.DSCacheFolder);
                // Non-recursive delete: it throws if anything has been written into the cache
                // folder since it was created.
                Directory.Delete(this.DSCacheFolder);
            }

            this.PreviousStage.Rollback();
        }
    }
}
