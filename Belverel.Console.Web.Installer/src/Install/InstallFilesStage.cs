/*
 * Copies the whole tree under SourceFolder into TargetFolder and, on uninstall or rollback,
 * deletes TargetFolder. PreValidate requires both paths, an existing source with at least one file
 * and a target with no files, and it creates the target folder as a side effect. The copy passes
 * folder\*.* patterns, which RecursiveFileCopy splits back into a directory and a file pattern at
 * each level.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;

    internal class InstallFilesStage : InstallStage {
        public string SourceFolder { get; set; }

        public string TargetFolder { get; set; }

        public InstallFilesStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override void Install() {
            string from = this.SourceFolder + @"\*.*";
            string to = this.TargetFolder + @"\*.*";
            this.LogMessage("InstallFiles.Install", "Copy Source file from " + from + " to " + to);
            // Overwrite and recursion are on and delete is off, so the source is left intact.
            this.RecursiveFileCopy(from, to, true, true, false);
        }

        public override bool PreValidate() {
            if (String.IsNullOrEmpty(this.SourceFolder)) {
                return false;
            }

            if (String.IsNullOrEmpty(this.TargetFolder)) {
                return false;
            }

            this.LogMessage("InstallFiles.PreValidate", "Check " + this.SourceFolder + " exists.");
            if (!Directory.Exists(this.SourceFolder)) {
                return false;
            }

            this.LogMessage("InstallFiles.PreValidate", "Check " + this.TargetFolder + " exists.");
            if (!Directory.Exists(this.TargetFolder)) {
                this.LogMessage("InstallFiles.PreValidate", "Create " + this.TargetFolder);
                Directory.CreateDirectory(this.TargetFolder);
            }

            this.LogMessage("InstallFiles.PreValidate", "Check " + this.SourceFolder + " contains files.");
            if (!Directory.GetFiles(this.SourceFolder, "*.*", SearchOption.AllDirectories).Any()) {
                return false;
            }

            this.LogMessage("InstallFiles.PreValidate", "Check " + this.TargetFolder + " is empty.");
            // Only files count: a target that holds only empty subfolders still passes.
            if (Directory.GetFiles(this.TargetFolder, "*.*", SearchOption.AllDirectories).Any()) {
                return false;
            }

            return true;
        }

        private void RecursiveFileCopy(string fromFileName, string toFileName, bool overwrite, bool recursive, bool delete) {
            DirectoryInfo from = new DirectoryInfo(Path.GetDirectoryName(fromFileName));
            DirectoryInfo to = new DirectoryInfo(Path.GetDirectoryName(toFileName));

            // Matches the pattern in the current folder only; subfolders are handled by the
            // recursion below.
            FileInfo[] fileInfos = from.GetFiles(Path.GetFileName(fromFileName));
            if (fileInfos.Length > 0) {
                // Target folders are created only where files are copied, so empty source folders
                // are not reproduced; deeper folders still appear because CreateDirectory creates
                // missing parents.
                if (!Directory.Exists(to.FullName)) {
                    Directory.CreateDirectory(to.FullName);
                }

                foreach (FileInfo fileInfo in fileInfos) {
                    File.Copy(fileInfo.FullName, Path.Combine(to.FullName, fileInfo.Name), overwrite);
                    if (delete) {
                        File.Delete(fileInfo.FullName);
                    }
                }
            }

            if (recursive) {
                foreach (DirectoryInfo dir in from.GetDirectories()) {
                    DirectoryInfo toDirectory = new DirectoryInfo(Path.GetDirectoryName(toFileName));
                    // Appends the subfolder name on both sides and keeps the pattern, e.g.
                    // C:\src\*.* and C:\dst\*.* become C:\src\bin\*.* and C:\dst\bin\*.*.
                    this.RecursiveFileCopy(Path.Combine(dir.FullName, Path.GetFileName(fromFileName)), Path.Combine(Path.Combine(toDirectory.FullName, dir.Name), Path.GetFileName(toFileName)), overwrite, recursive, delete);
                }
            }
        }

        public override void UnInstall() {
            this.LogMessage("InstallFiles.UnInstall", "Delete Directory " + this.TargetFolder);

            // At most three tries, one second apart, while files are locked; after the last
            // IOException the loop ends without error and the folder may remain. Other exceptions
            // propagate.
            int attempts = 3;

            do {
                attempts--;

                try {
                    Directory.Delete(this.TargetFolder, true);
                }
                catch (IOException) {
                    Thread.Sleep(1000);
                    // continue in a do-while jumps to the attempts test, so a retry happens only
                    // while attempts remain.
                    continue;
                }

                break;

            } while (attempts > 0);

            base.UnInstall();
        }

        public override void Rollback() {
            try {
                this.UnInstall();
            }
            finally {
                // Runs even if UnInstall throws, so a rollback calls both base.UnInstall, from
                // inside UnInstall, and base.Rollback.
                base.Rollback();
            }
        }
    }
}
