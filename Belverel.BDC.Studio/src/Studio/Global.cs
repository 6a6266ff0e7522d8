/*
 * Keeps application-wide paths, links and settings behind one shared instance. The path properties
 * are worked out again from the file system on every read. UsbInstall checks for a marker file or
 * a removable drive. When it is true, both the common and the user directory move to one folder
 * beside the executable. Each directory getter also creates its folder if it is missing, so
 * reading a path can create folders on disk. ApplicationSettings is built on first use and reused
 * after that.
 */
using System;
using System.Windows.Forms;
using System.IO;
using ActiproSoftware.UIStudio.Dock;

namespace Belverel.BDC.Studio
{
    class Global
    {
        /// <summary>
        /// Created once when the type initializes and returned by Instance; the constructor is
        /// public, so other instances can exist, and each keeps its own lazily built
        /// ApplicationSettings.
        /// </summary>
        private static readonly Global globalInstance = new Global();

        private ApplicationSettings _applicationSettings;

        public System.Drawing.Font DefaultFont
        {
            get
            {
                return System.Drawing.SystemFonts.DialogFont;
            }
        }

        public static Global Instance { get { return globalInstance; } }

        public Global()
        {

        }

        public DocumentMdiStyle DocumentMdiStyle
        {
            get
            {
                return DocumentMdiStyle.MdiTabGroup;
            }
        }

        public string BelverelWebServices
        {
            get
            {
                return Properties.Resources.BelverelWebServices;
            }
        }

        public string BelverelBuyLink
        {
            get
            {
                return Properties.Resources.BelverelBuyLink;
            }
        }
        
        public Guid APP_ID
        {
            get
            {
                return new Guid("{00000000-0000-0000-0000-000000000000}");
            }
        }
        
        public String ApplicationName
        {
            get
            {
                return Properties.Resources.ApplicationName;
            } 
        }
        
        public String ApplicationDirectory
        {
            get
            {
                // Folder of the assembly that defines Global, taken from its file location and
                // worked out again on each read.
                return Path.GetDirectoryName(GetType().Assembly.Location);
            }
        }
        
        public string PreferredLicenseFileName
        {
            get
            {
                // Built from CommonApplicationDirectory, so reading it creates that folder if
                // needed and follows the portable redirect.
                return Path.Combine(CommonApplicationDirectory, "Belverel.BDC.Studio.lic");
            }
        }
        
        public String CommonApplicationDirectory
        {
            get
            {
                String dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Belverel\BDCStudio");

                // A portable install uses the folder beside the executable instead of the
                // machine-wide data folder; for example, an install at E:\Tools gives
                // E:\Tools\BDC_Studio_Files.
                if (UsbInstall)
                        dir = UsbCommonDirectory;

                // Created on demand on every read, so callers can write into the returned path at
                // once.
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                return dir;
            }
        }
        
        public String HelpFile
        {
            get
            {
                return Path.Combine(ApplicationDirectory, Properties.Resources.HelpFile);
            }
        }

        public Boolean UsbInstall
        {
            get
            {
                // Check for the presence of portable.txt which indicates a forced USB only install.
                if (File.Exists(Path.Combine(ApplicationDirectory, "portable.txt")))
                    return true;

                // A network share path has no drive letter and is never a removable device.
                if (ApplicationDirectory.StartsWith(@"\\"))
                    return false;

                // See if this install is on a removable device, usually USB if so report back to Main UI
                System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(ApplicationDirectory.Substring(0, 2));
                // DriveInfo gets the first two characters as the root, for example "E:" from
                // "E:\Tools"; only a Removable drive type counts, so fixed and mapped network
                // drives give false.
                return (driveInfo.DriveType == System.IO.DriveType.Removable);
            }
        }

        public String UsbCommonDirectory
        {
            get
            {
                /// This is the fixed store for USB installs.
                String dir = Path.Combine(ApplicationDirectory, "BDC_Studio_Files");

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                return dir;
            }
        }


        public String UserApplicationDirectory
        {
            get
            {
                String dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Belverel\DataSyncStudio");

                // Same redirect as CommonApplicationDirectory, so on a portable install user and
                // common data share one folder.
                if (UsbInstall)
                        dir = UsbCommonDirectory;

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                return dir;
            }
        }

        
        public String AppSettingsFileName
        {
            get
            {
                // Fixed file name inside UserApplicationDirectory; reading this property creates
                // that folder if it is missing.
                return Path.Combine(UserApplicationDirectory, "{17DF8518-1A9B-4e92-B9A8-39C3805B7D9B}.xml");
            }
        }
       
        public ApplicationSettings ApplicationSettings
        {
            get
            {
                // Built on the first read and handed back unchanged by later reads on this
                // instance.
                if (_applicationSettings == null)
                {
                    _applicationSettings = new ApplicationSettings();
                }

                return _applicationSettings;
            }
        }

 
    }
}
