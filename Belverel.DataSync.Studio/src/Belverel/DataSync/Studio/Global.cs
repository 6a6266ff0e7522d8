/*
 * A single process-wide object that hands out application-wide values, mostly file and folder
 * locations. Per-user files are placed under ProductInfo.UserApplicationDirectory, license and
 * add-in files under ProductInfo.CommonApplicationDirectory, and shipped content beside the loaded
 * assembly. Some values are bare resource names rather than paths. Most getters compute their
 * result again on every read. The exceptions are ApplicationSettings, which is created once and
 * kept, and CacheFolder, which creates its directory as a side effect.
 */
using System;
using System.IO;
using ActiproSoftware.UIStudio.Dock;
using Microsoft.Win32;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Global access singleton implementation.
    /// </summary>
    internal class Global
    {
        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static readonly Global instance = new Global(); // this is thread-safe since it is only initialized once

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        /// <returns>the Singleton object.</returns>
        public static Global Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Stays null until ApplicationSettings is first read, then holds the same instance for the
        /// life of the singleton.
        /// </summary>
        private ApplicationSettings _applicationSettings;

        public DocumentMdiStyle DocumentMdiStyle
        {
            get
            {
                // Always use Tabbed Style
                return DocumentMdiStyle.Tabbed;
            }
        }

        /// <summary>
        /// Each read parses the same literal into a new Guid; because Guid is a value type, every
        /// result compares equal.
        /// </summary>
        public Guid APP_ID
        {
            get
            {
                return new Guid("{67ed7382-16ae-41ff-8b62-5b5465d40520}");
            }
        }

        /// <summary>
        /// The folder containing the file that the assembly declaring Global was loaded from, so
        /// paths built on it follow the install location rather than the working directory.
        /// </summary>
        public string ApplicationDirectory
        {
            get
            {
                return System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
            }
        }

        public string UserMappingRulesFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "MappingRules.User.xml");
            }
        }

        /// <summary>
        /// A bare file name with no directory combined in, unlike the user rules file, which sits
        /// in the per-user directory.
        /// </summary>
        public string SystemMappingRulesFileName
        {
            get
            {
                return "MappingRules.System.xml";
            }
        }

        /// <summary>
        /// The name is a fixed GUID string; changing it means files already saved under the old
        /// name are no longer found at this path.
        /// </summary>
        public string AppSettingsFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "{0FB4367B-19F6-456a-B74B-99B74B86C7F8}.xml");
            }
        }

        public string ToolWindowLayoutFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "{DC59AA31-82F1-4B0D-9F06-082FA960CC77}.xml");
            }
        }

        /// <summary>
        /// The license, key and license-user files share one base name with different extensions,
        /// all under the common directory rather than the per-user one.
        /// </summary>
        public string PreferredLicenseFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.lic");
            }
        }

        public string PreferredKeyFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.key");
            }
        }

        public string PreferredLicenseUserFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.user");
            }
        }

        public string AddinListFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Addins.xml");
            }
        }

        public string RecentFileList
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "RecentFiles.txt");
            }
        }

        public string RecentProviderSettings
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "RecentProviderSettings.xml");
            }
        }

        public string GlobalAnalyticFileName
        {
            get
            {
                return System.IO.Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.atf");
            }
        }

        /// <summary>
        /// Existence is checked on every read. The common-directory file wins whenever it exists;
        /// otherwise the per-user path is returned even if no file is there.
        /// </summary>
        public string PreferredAnalyticFileName
        {
            get
            {
                string globalAtf = GlobalAnalyticFileName;
                if (System.IO.File.Exists(globalAtf))
                {
                    return globalAtf;
                }

                return System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "Belverel.DataSync.Studio.atf");
            }
        }

        public string TrialMessageFileName
        {
            get
            {
                return System.IO.Path.Combine(ApplicationDirectory, "TrialMessage.rtf");
            }
        }

        /// <summary>
        /// Created lazily on first access, so the settings object is not built until something asks
        /// for it.
        /// </summary>
        public ApplicationSettings ApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                {
                    _applicationSettings = new ApplicationSettings();
                }
                return _applicationSettings;
            }
        }

        /// <summary>
        /// Bare embedded-resource names, not file paths. InternalResourceResolver prefixes them
        /// with "Belverel.DataSync.Studio." when looking them up.
        /// </summary>
        public string CSharpDefaultCodeFile
        {
            get
            {
                return "DefaultCode-cs.resource";
            }
        }


        public string CSharpDefaultAutomationCodeFile
        {
            get
            {
                return "DefaultAutomationCode-cs.resource";
            }
        }

        public string DynamicColumnsInfoFile
        {
            get
            {
                return "DynamicColumnsInfo-htm.resource";
            }
        }

        public string AutomationInfoFile
        {
            get
            {
                return "AutomationInfo-htm.resource";
            }
        }

        /// <summary>
        /// Uses a Windows backslash separator inside the combined segment, giving &lt;application
        /// directory&gt;\Snippets\C#.
        /// </summary>
        public string CSharpSnippetsFolder
        {
            get
            {
                return System.IO.Path.Combine(ApplicationDirectory, "Snippets\\C#");
            }
        }

        /// <summary>
        /// Reading this property creates the folder when it is missing. Nothing here catches
        /// errors, so a failed CreateDirectory throws to the caller.
        /// </summary>
        public string CacheFolder
        {
            get
            {
                var cacheFolder = System.IO.Path.Combine(ProductInfo.UserApplicationDirectory, "Cache");

                if(!Directory.Exists(cacheFolder))
                {
                    Directory.CreateDirectory(cacheFolder);
                }

                return cacheFolder;
            }
        }

        /// <summary>
        /// Prefers Notepad.exe in the Windows folder. Otherwise it returns the System folder path
        /// without checking that the file exists there.
        /// </summary>
        public string NotepadPath
        {
            get
            {
                var npp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Notepad.exe");

                if (File.Exists(npp))
                {
                    return npp;
                }

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "Notepad.exe");
            }
        }

        /// <summary>
        /// Builds an executable path from the registered shell open command. It falls back to the
        /// bare name "code" when the key is missing, the default value is not a string, or reading
        /// the registry raises a SystemException.
        /// </summary>
        public string VSCodePath
        {
            get
            {
                try
                {
                    RegistryKey regKey;
                    // OpenSubKey returns null when the key is absent; the using block disposes the
                    // key once it has been read.
                    using (regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\VSCode\shell\open\command"))
                    {
                        if (regKey != null)
                        {
                            // GetValue(String.Empty) reads the key's default (unnamed) value.
                            if ((regKey.GetValue(String.Empty) as string) is string command)
                            {
                                // Every double quote is removed, then the "%1" placeholder, then
                                // surrounding spaces. For example, "\"D:\\Tools\\code.exe\"
                                // \"%1\"" becomes "D:\Tools\code.exe". Any other arguments in the
                                // command would stay in the result.
                                command = command.Replace("\"", String.Empty);
                                command = command.Replace("%1", String.Empty);
                                return command.Trim();
                            }
                        }
                    }
                }
                catch (SystemException) { }

                return "code";
            }
        }
    }
}
