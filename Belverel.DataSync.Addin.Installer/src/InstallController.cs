using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync.Addins;
using System.IO;

namespace Belverel.DataSync.Addin.Installer
{
    /// <summary>
    /// Install Controller - Stores all the "Shared" data content.
    /// </summary>
	public class InstallController
	{
        /// <summary>
        /// The ID of the AddIn.
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// The filename of the "AddIn" package.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The work directory - where zip is unpacked.
        /// </summary>
        public string WorkDir{ get; set; }

        /// <summary>
        /// Gets if we are running a 64bit installer.
        /// </summary>
        public bool Is64Bit
        {
            // A 64-bit process has 8-byte pointers, so this follows the running process, not the
            // operating system; a 32-bit build on 64-bit Windows installs the x86 files.
            get
            {
                return IntPtr.Size == 8;
            }
        }

        /// <summary>
        /// Returns the Application Directory - where the files are.
        /// </summary>
        public string ApplicationDirectory
        {
            get
            {
                return Path.GetDirectoryName(GetType().Assembly.Location);
            }
        }

        /// <summary>
        /// Returns true if this is a USB Install.
        /// </summary>
        public bool UsbInstall
        {
            get
            {
                // A portable.txt marker next to the executable forces a portable install even on a
                // fixed drive.
                if (File.Exists(Path.Combine(ApplicationDirectory, "portable.txt")))
                {
                    return true;
                }

                // UNC paths have no drive letter for DriveInfo, so network shares always count as
                // non-portable unless the marker file is present.
                if(ApplicationDirectory.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // Takes the drive prefix, e.g. "E:" from "E:\Tools\Sync", to ask whether the drive
                // is removable.
                var drive = new DriveInfo(ApplicationDirectory.Substring(0, 2));
                return drive.DriveType == DriveType.Removable;
            }
        }

        /// <summary>
        /// The USB Common Directory
        /// </summary>
        public string UsbCommonDirectory
        {
            get
            {
                // Reading this property creates the folder as a side effect.
                var directory = Path.Combine(ApplicationDirectory, "Data_Sync_Studio_Files");

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                return directory;
            }
        }

        /// <summary>
        /// Returns the Common Application Directory - where the addins.xml file is.
        /// </summary>
        public string CommonApplicationDirectory
        {
            get
            {
                // Portable runs keep the add-in list beside the executable instead of in the
                // machine-wide data folder, so it travels with the removable drive.
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "DataSyncStudio30");

                if (UsbInstall)
                {
                    directory = UsbCommonDirectory;
                }

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                return directory;
            }
        }

        /// <summary>
        /// Returns the path to the Addins.xml file.
        /// </summary>
        public string AddinListFileName
        {
            get
            {
                return System.IO.Path.Combine(CommonApplicationDirectory, "Belverel.DataSync.Addins.xml");
            }
        }

        /// <summary>
        /// Construct a new instance of the Install Controller
        /// </summary>
        public InstallController()
        {
            // The folder name is the 32-bit hash of a new Guid in 8 hex digits, e.g. "1A2B3C4D"; a
            // name that already exists is reused rather than replaced.
            WorkDir = Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8"));

            if (!Directory.Exists(WorkDir))
            {
                Directory.CreateDirectory(WorkDir);
            }
        }

        /// <summary>
        /// Unzip the file in the ZIP directory and Validate that it's a AddIn Zip File
        /// </summary>
        public bool UnzipAndValidate()
        {
            ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
            // An empty filter extracts every entry in the package.
            fz.ExtractZip(FileName, WorkDir, "");

            var path = Path.Combine(WorkDir, "Install.xml");

            if (File.Exists(path))
            {
                var addIns = new AddinManager();
                var lAddins = addIns.LoadAddins(path);

                // A package counts as valid only if Install.xml exists and lists at least one
                // add-in; the extracted files stay in WorkDir either way.
                if (lAddins.Count > 0)
                {
                    return true;
                }                
            }

            return false;
        }
        
        /// <summary>
        /// Run the installer.
        /// </summary>
        public void Install()
        {
            var path = Path.Combine(WorkDir, "Install.xml");

            // Read the "Install.xml" file from the Zip Dir.
            if (File.Exists(path))
            {
                var addIns = new AddinManager();
                var lAddIns = addIns.LoadAddins(path);

                foreach (var addin in lAddIns)
                {
                    // Only the file set matching the process bitness is copied.
                    if (Is64Bit)
                    {
                        InstallFiles(addin.x64Files);
                    }
                    else
                    {
                        InstallFiles(addin.x86Files);
                    }
                }

                 // Finally add to the Common App Data Directory - With either the x64 or x86 Files.
                {
                    // New entries come first and existing entries are appended only when their ID
                    // is absent, so reinstalling an add-in replaces its old record instead of
                    // duplicating it.
                    var currentAddins = addIns.LoadAddins(AddinListFileName);

                    foreach (var newAddin in currentAddins)
                    {
                        if (!lAddIns.Exists(a => a.ID == newAddin.ID))
                        {
                            lAddIns.Add(newAddin);
                        }
                    }

                    addIns.SaveAddins(AddinListFileName, lAddIns);
                }
            }
        }

        /// <summary>
        /// Install a List of files into the Application Directory.
        /// </summary>
        public void InstallFiles(List<AddinFile> files)
        {
            foreach (AddinFile af in files)
            {
                var source = GetWorkDirPath(af.FileName);
                // Only the file name is kept, so every file lands flat in the application folder
                // and same-named files from different subfolders overwrite one another.
                var dest = Path.Combine(ApplicationDirectory, Path.GetFileName(af.FileName));
                // Overwrites existing files, so an upgrade replaces the old binaries.
                File.Copy(source, dest, true);
            }
        }

        /// <summary>
        /// Resolves a package file name to a full path inside the work directory.
        /// </summary>
        private string GetWorkDirPath(string fileName)
        {
            // The trailing separator stops a sibling folder such as "...\ABCD1234x" from passing
            // the prefix check for "...\ABCD1234".
            var baseDir = Path.GetFullPath(WorkDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));

            // Rejects names that resolve outside the work directory, such as "..\..\x.dll" or
            // absolute paths, before anything is copied.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The add-in file '" + fileName + "' is not part of the add-in package.");
            }

            return fullPath;
        }

        /// <summary>
        /// Returns a list of Addins that are currently installed.
        /// </summary>
        public List<Belverel.DataSync.Addins.Addin> GetCurrentAddins()
        {
            var addIns = new AddinManager();
            return addIns.LoadAddins(AddinListFileName);
        }

        /// <summary>
        /// Un-Install an Addin from the system.
        /// </summary>
        public void UnInstall(Belverel.DataSync.Addins.Addin addin)
        {
            // Un-Install the 32 or 64 bit versions.
            if (Is64Bit)
            {
                // Uses the file set recorded for the current bitness, which is the set Install
                // copied under the same bitness.
                UnInstallFiles(addin.x64Files);
            }
            else
            {
                UnInstallFiles(addin.x86Files);
            }

            // Remove from the addins.xml file.
            var manager = new AddinManager();
            var addins = manager.LoadAddins(AddinListFileName);
            // Keeps every record except those with this ID; the list is rewritten even when no
            // record matched.
            manager.SaveAddins(AddinListFileName, addins.FindAll(a => a.ID != addin.ID));
        }

        /// <summary>
        /// Un-Install the files - if their flagged to do so.
        /// </summary>
        public void UnInstallFiles(List<AddinFile> files)
        {
            foreach (AddinFile af in files)
            {
                if (af.Uninstall)
                {
                    // Mirrors InstallFiles so the same flat path is deleted; files without the
                    // Uninstall flag stay behind.
                    var dest = Path.Combine(ApplicationDirectory, Path.GetFileName(af.FileName));
                    if (File.Exists(dest))
                    {
                        File.Delete(dest);
                    }
                }
            }
        }

        /// <summary>
        /// Clean up the temp work directory.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                // Failures are ignored so closing the wizard never throws; a locked or
                // already-removed folder is left as is.
                Directory.Delete(WorkDir, true);
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            catch (System.IO.IOException)
            {
            }
        }
	}
}
