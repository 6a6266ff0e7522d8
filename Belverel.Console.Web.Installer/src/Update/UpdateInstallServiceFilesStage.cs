/*
 * Updates the service files with the same delete-then-copy approach as the web file stage, but
 * keeps only the service exe.config. PreValidate only checks that both folders are set, exist and
 * contain files, and it stops nothing. Install clears the TargetFolder tree, then copies from the
 * Service subfolder of SourceFolder into the Service subfolder of TargetFolder.
 */
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Install;
using System;
using System.IO;
using System.Linq;

namespace Belverel.Console.Web.Installer.Update
{
    class UpdateInstallServiceFilesStage : InstallStage
    {
        public string SourceFolder { get; set; }

        public string TargetFolder { get; set; }
        public UpdateInstallServiceFilesStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
        {
        }

        public override void Install()
        {
            LogMessage("UpdateInstallServiceFilesStage.Install", "Delete old files from " + TargetFolder);
            // Uses the unmodified TargetFolder, so deletion covers the whole tree while the copy
            // below is limited to the Service subfolders.
            RecursiveFileDelete(TargetFolder, true);
            // Both properties keep the rewritten value, so "C:\Pkg" becomes "C:\Pkg\Service\*.*".
            SourceFolder = SourceFolder + @"\Service\*.*";
            TargetFolder = TargetFolder + @"\Service\*.*";
            LogMessage("UpdateInstallServiceFilesStage.Install", "Copy new files from " + SourceFolder + " to " + TargetFolder);
            // Files are overwritten, and the source is left intact because delete is false.
            RecursiveFileCopy(SourceFolder, TargetFolder, true, true, false);
        }

        public override bool PreValidate()
        {
            LogMessage("UpdateInstallServiceFilesStage.PreValidate", "Check Source and Target folders are valid.");

            if (string.IsNullOrEmpty(SourceFolder))
            {
                return false;
            }

            if (string.IsNullOrEmpty(TargetFolder))
            {
                return false;
            }

            if (!Directory.Exists(SourceFolder))
            {
                return false;
            }

            if (!Directory.Exists(TargetFolder))
            {
                return false;
            }

            // Checks the whole SourceFolder tree, not just the Service subfolder that Install
            // copies from.
            if (!Directory.GetFiles(SourceFolder, "*.*", SearchOption.AllDirectories).Any())
            {
                return false;
            }

            // An empty target fails, so the stage expects an existing installation.
            if (!Directory.GetFiles(TargetFolder, "*.*", SearchOption.AllDirectories).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the files that match the pattern part of fromFileName into the directory of
        /// toFileName, then recurses into each source subfolder, rebuilding the same relative path
        /// under the target. A target folder is created only where the source folder has matching
        /// files. From "C:\Pkg\Service\*.*" to "C:\Site\Service\*.*", a subfolder x maps to
        /// "C:\Site\Service\x\*.*". Only the service exe.config is skipped, so a Web.config is
        /// copied here.
        /// </summary>
        void RecursiveFileCopy(string fromFileName, string toFileName, bool overwrite, bool recursive, bool delete)
        {
            var fromDirInfo = new DirectoryInfo(Path.GetDirectoryName(fromFileName));
            var toDirInfo = new DirectoryInfo(Path.GetDirectoryName(toFileName));

            var fileNames = fromDirInfo.GetFiles(Path.GetFileName(fromFileName));
            if (fileNames.Length > 0)
            {
                if (!Directory.Exists(toDirInfo.FullName))
                    Directory.CreateDirectory(toDirInfo.FullName);

                // Copy over files in the current directory.
                foreach (System.IO.FileInfo file in fileNames)
                {
                    // Do not copy the service config
                    if (file.Name.Equals("Belverel.Console.Service.exe.config", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    File.Copy(file.FullName, Path.Combine(toDirInfo.FullName, file.Name), overwrite);

                    if (delete)
                    {
                        File.Delete(file.FullName);
                    }
                }
            }
            if (recursive)
            {
                foreach (var subdir in fromDirInfo.GetDirectories())
                {
                    DirectoryInfo newdir = new DirectoryInfo(Path.GetDirectoryName(toFileName));
                    this.RecursiveFileCopy(
                        Path.Combine(subdir.FullName, Path.GetFileName(fromFileName)),
                        Path.Combine(Path.Combine(newdir.FullName, subdir.Name), Path.GetFileName(toFileName)),
                        overwrite, recursive, delete);
                }
            }
        }


        /// <summary>
        /// Removes files depth-first and keeps the service exe.config. A folder is deleted only
        /// when it ends up with no files or subfolders, so every ancestor of a kept file or a
        /// protected folder remains.
        /// </summary>
        void RecursiveFileDelete(string path, bool recursive)
        {
            DirectoryInfo dirinfo = new DirectoryInfo(path);

            // Do not delete the App_Data, Connections or Snapshots folders, nor anything below them.
            if (dirinfo.Name.Equals("Connections", StringComparison.OrdinalIgnoreCase) || dirinfo.Name.Equals("Snapshots", StringComparison.OrdinalIgnoreCase) || dirinfo.Name.Equals("App_Data", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (recursive)
            {
                foreach (var subdir in dirinfo.GetDirectories())
                {
                    this.RecursiveFileDelete(subdir.FullName, recursive);
                }
            }

            var fileNames = dirinfo.GetFiles();
            if (fileNames.Length > 0)
            {
                foreach (System.IO.FileInfo file in fileNames)
                {
                    // Do not delete the service config
                    if (file.Name.Equals("Belverel.Console.Service.exe.config", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    File.Delete(file.FullName);
                }
            }

            // Queried again because the array above was read before the deletions.
            if (dirinfo.GetFiles().Count() == 0 && dirinfo.GetDirectories().Count() == 0)
            {
                dirinfo.Delete();
            }
        }
    }
}
