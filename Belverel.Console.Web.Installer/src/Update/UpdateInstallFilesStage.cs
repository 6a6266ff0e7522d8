/*
 * Replaces the installed web files with the new build while leaving configuration and data folders
 * in place. PreValidate checks that both folders are set, exist and already hold files, then stops
 * the site's application pool if it is started. Install clears the target tree with
 * RecursiveFileDelete, turns both folders into "\*.*" patterns and passes them to
 * RecursiveFileCopy, which mirrors the source tree into the target. Both walks skip Web.config and
 * the service exe.config, so the installed copies survive and the source copies are not brought
 * over.
 */
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Install;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Belverel.Console.Web.Installer.Update
{
    class UpdateInstallFilesStage : InstallStage
    {
        public string SiteName { get; set; }
        public string SourceFolder { get; set; }

        public string TargetFolder { get; set; }

        public UpdateInstallFilesStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
        {
        }

        public override void Install()
        {
            LogMessage("InstallFiles.Install", "Delete old files from " + TargetFolder);
            // Runs before the paths are rewritten, because it needs the plain folder path.
            RecursiveFileDelete(TargetFolder, true);
            // Changes the properties for good: "C:\Site" becomes "C:\Site\*.*", so a second
            // Install would append the pattern again.
            SourceFolder = SourceFolder + @"\*.*";
            TargetFolder = TargetFolder + @"\*.*";
            LogMessage("InstallFiles.Install", "Copy new files from " + SourceFolder + " to " + TargetFolder);
            // Overwrite and recursive are on and delete is off, so the source files stay where
            // they are.
            RecursiveFileCopy(SourceFolder, TargetFolder, true, true, false);
        }

        public override bool PreValidate()
        {
            LogMessage("InstallFiles.PreValidate", "Check Source and Target folders are valid.");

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

            if (!Directory.GetFiles(SourceFolder, "*.*", SearchOption.AllDirectories).Any())
            {
                return false;
            }

            // A target with no files at all fails, so this stage works only over an existing
            // installation.
            if (!Directory.GetFiles(TargetFolder, "*.*", SearchOption.AllDirectories).Any())
            {
                return false;
            }

            // Stop the Pool if running
            using (var serverManager = new ServerManager())
            {
                // An unset or unknown SiteName matches no site, and the pool step is skipped.
                var mySite = serverManager.Sites.FirstOrDefault(site => site.Name.Equals(SiteName, StringComparison.OrdinalIgnoreCase));
                if (mySite != null)
                {
                    var appPool = serverManager.ApplicationPools.FirstOrDefault(pool => pool.Name.Equals(mySite.Applications[0].ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
                    if (appPool != null)
                    {
                        LogMessage("InstallFiles.PreValidate", "Stop IIS AppPool " + appPool.Name);
                        // Only a Started pool is stopped here; a pool in any other state, such as
                        // Starting, is left alone.
                        if (appPool.State == ObjectState.Started)
                        {
                            appPool.Stop();
                            var timeout = DateTime.Now.Add(TimeSpan.FromSeconds(30));
                            // Gives up after about 30 seconds, and PreValidate still returns true
                            // even if the pool is still stopping.
                            while (appPool.State == ObjectState.Stopping && timeout > DateTime.Now)
                            {
                                LogMessage("InstallFiles.PreValidate", "IIS AppPool " + appPool.Name + " Stopping.");
                                Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the files that match the file part of fromFileName from its directory into the
        /// directory of toFileName, then repeats for each subdirectory with the same pattern. For
        /// "C:\New\*.*" to "C:\Site\*.*", a subfolder bin is copied as "C:\New\bin\*.*" to
        /// "C:\Site\bin\*.*". A target folder is created only when its source folder has matching
        /// files, so empty source folders are not reproduced. When delete is true, each copied
        /// source file is removed afterwards.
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
                    // Do not copying Web.config
                    if (file.Name.Equals("Web.config", StringComparison.OrdinalIgnoreCase) 
                        || file.Name.Equals("Belverel.Console.Service.exe.config", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Throws if the target file exists and overwrite is false.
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
                    // This is the same directory as toDirInfo; each subfolder name is appended to
                    // it to build the child target.
                    DirectoryInfo newdir = new DirectoryInfo(Path.GetDirectoryName(toFileName));
                    this.RecursiveFileCopy(
                        Path.Combine(subdir.FullName, Path.GetFileName(fromFileName)),
                        Path.Combine(Path.Combine(newdir.FullName, subdir.Name), Path.GetFileName(toFileName)),
                        overwrite, recursive, delete);
                }
            }
        }


        /// <summary>
        /// Deletes post-order: subfolders are cleared first, then this folder's files, and the
        /// folder itself is removed only if nothing is left in it. Because protected folders and
        /// kept config files remain, every folder above them stays, TargetFolder included.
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
                    // Do not delete Web.config
                    if (file.Name.Equals("Web.config", StringComparison.OrdinalIgnoreCase) || file.Name.Equals("Belverel.Console.Service.exe.config", StringComparison.OrdinalIgnoreCase))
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
