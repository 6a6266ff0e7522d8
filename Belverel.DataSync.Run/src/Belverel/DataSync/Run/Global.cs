/*
 * Process-wide singleton that supplies the application's identity and the paths of its data,
 * settings and license files. The shared and per-user data directories normally sit under the
 * matching Windows data folders, but switch to a folder beside the executable when the install is
 * detected as portable. Each directory getter creates its folder on access. The application
 * settings object is created lazily on first read.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Belverel.DataSync.Run {
    public class Global {

        private static readonly Global _Instance = new Global();

        private ApplicationSettings _applicationSettings;

        public static Global Instance {
            get { return _Instance; }
        }


		public Guid APP_ID {
			get { return new Guid("{67ed7382-16ae-41ff-8b62-5b5465d40520}"); }
		}

		public string ApplicationName {
			get { return "Data Synchronisation Studio Run Tool"; }
		}

		public string ApplicationDirectory {
			get { return Path.GetDirectoryName(GetType().Assembly.Location); }
		}

	    public string CommonApplicationDirectory {
	        get {
				var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					@"Belverel\DataSyncStudio30");

	            // In a portable install this directory and the per-user directory resolve to the
	            // same folder beside the executable.
	            if (UsbInstall)
	                directory = UsbCommonDirectory;

	            if (!Directory.Exists(directory))
	                Directory.CreateDirectory(directory);

	            return directory;
	        }
	    }

		public string UserApplicationDirectory {
			get { 
				var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					@"Belverel\DataSyncStudio30");

			    if (UsbInstall)
                    directory = UsbCommonDirectory;

				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory);

				return directory;
			}
		}

        public string UserSettingsFileName {
            get { return Path.Combine(UserApplicationDirectory, @"{987F7F26-0930-4DDD-BE15-1908A8492DC1}.xml"); }
        }

        public string AppSettingsFileName {
	        get { return Path.Combine(CommonApplicationDirectory, @"{0B2A264A-1522-441A-A3E1-98B2E29C8A3D}.xml"); }
        }

        public string PreferredLicenseFileName {
            get { return Path.Combine(CommonApplicationDirectory, @"Belverel.DataSync.Studio.lic"); }
        }

        public bool UsbInstall {
            // The install counts as portable when a portable.txt file sits beside the assembly.
            // Otherwise the path must not start with \\ and must begin with a drive letter on a
            // removable drive: E:\Tools on a removable drive qualifies, while \\server\share
            // qualifies only through the marker file.
            get { return File.Exists(Path.Combine(ApplicationDirectory, @"portable.txt")) ||
                         !ApplicationDirectory.StartsWith(@"\\") &&
                         (ApplicationDirectory.Length > 1 && ApplicationDirectory[1] == ':' &&
                          new DriveInfo(ApplicationDirectory.Substring(0, 2)).DriveType == DriveType.Removable); }
        }

	    public string UsbCommonDirectory {
	        get {
				var directory = Path.Combine(ApplicationDirectory, @"Data_Sync_Studio_Files");

	            if (!Directory.Exists(directory))
	                Directory.CreateDirectory(directory);

	            return directory;
	        
	        }
	    }

		public ApplicationSettings ApplicationSettings
		{
			get {
				// Created on first access and then reused for the life of the singleton.
				if (_applicationSettings == null) {
					_applicationSettings = new ApplicationSettings();
				}

				return _applicationSettings;
			}
		}

		public Global() {
        }
    }
}
