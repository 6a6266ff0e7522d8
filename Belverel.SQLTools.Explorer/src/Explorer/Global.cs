/*
 * Keeps process-wide state for the explorer in static members. The image list, keyword list,
 * server connection list and settings objects are each built on first read and reused afterwards.
 * The path properties work out where files live, and most of them depend on UsbInstall: in a
 * portable install, settings, templates and shared data go in a folder beside the executable
 * instead of the user or all-users profile folders. Each directory property creates its folder if
 * it is missing. Templates returns whatever LoadTemplates, or a direct write to theTemplates, last
 * stored, and is null before either happens.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.Explorer.Properties;

namespace Belverel.SQLTools.Explorer
{
	public sealed partial class Global
	{
		private static WebProxySettings _webProxySettings;
		private static ApplicationSettings _applicationSettings;

		/// <summary>
		/// Held weakly so this static holder does not keep the main form alive after it closes;
		/// MainForm returns null once the form has been collected.
		/// </summary>
		private static WeakReference _mainForm = null;
		public static SqlServerConnectionCollection theSqlServers;
		public static TemplateCollection theTemplates;
		/// <summary>
		/// Filled on the first read of SqlKeywords and never reloaded, so later changes to the
		/// keywords file are not seen in the same run.
		/// </summary>
		private static ArrayList _sqlKeywords = null;

		private static ImageList _imageList;

		public static ImageList DefaultImageList
		{
			get
			{
				if (_imageList == null)
				{
					_imageList = ImageHelper.GetImageList();
				}

				return _imageList;
			}
		}

		public static Font DefaultFont
		{
			get { return SystemFonts.MessageBoxFont; }
		}

		public static Form MainForm
		{
			get
			{
				if (_mainForm != null)
					return _mainForm.Target as Form;
				else
					return null;
			}
			set
			{
				if (value != null)
				{
					// A new reference is made only when a different form is assigned; assigning
					// null is ignored and keeps the current form.
					if (_mainForm == null || !_mainForm.Target.Equals(value))
						_mainForm = new WeakReference(value);
				}
			}
		}

		public static ArrayList SqlKeywords
		{
			get
			{
				// A missing keywords file leaves an empty but non-null list, so the file is not
				// looked for again on later reads.
				if (_sqlKeywords == null)
				{
					_sqlKeywords = new ArrayList();
					if (File.Exists(KeywordsFile))
					{
						// FileShare.ReadWrite lets the file be read even while another process has
						// it open for writing.
						using (FileStream fs = File.Open(KeywordsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							using (StreamReader sr = new StreamReader(fs, new System.Text.UTF8Encoding()))
							{
								string line = string.Empty;
								while ((line = sr.ReadLine()) != null)
								{
									// Blank lines are skipped; every other line is added as one
									// keyword exactly as read, without trimming or duplicate
									// checks.
									if (line.Length > 0)
										_sqlKeywords.Add(line);
								}
								sr.Close();
							}
							fs.Close();
						}
					}
				}

				return _sqlKeywords;
			}
		}

		public static VisualStyle VisualStyle
		{
			// The stored setting is matched to an enum member name ignoring case; Enum.Parse
			// throws if the text names no VisualStyle member.
			get { return (VisualStyle)Enum.Parse(typeof(VisualStyle), ApplicationSettings.VisualStyle, true); }
		}

		public static string CurrentDirectory
		{
			get { return Environment.CurrentDirectory; }
		}

		public static string ApplicationName
		{
			get { return Resources.ApplicationName; }
		}

		public static string SplashImage
		{
			get { return Path.Combine(ApplicationDirectory, Resources.SplashImage); }
		}

		public static string ApplicationDirectory
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		public static string KeywordsFile
		{
			get { return Path.Combine(ApplicationDirectory, "keywords.txt"); }
		}

		public static string CommonApplicationDirectory
		{
			get
			{
				if (!UsbInstall)
				{
					string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "SQLAdminStudio");

					if (!Directory.Exists(filePath))
						Directory.CreateDirectory(filePath);

					return filePath;
				}

				return UsbCommonDirectory;
			}
		}

		public static string PreferredLicenseFileName
		{
			get { return Path.Combine(CommonApplicationDirectory, "Belverel.SQLAdmin.lic"); }
		}

		public static string TemplatesDirectory
		{
			get
			{
				string result = string.Empty;

				if (!UsbInstall)
					result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Templates");
				else
					result = Path.Combine(CommonApplicationDirectory, "My Templates");

				if (!Directory.Exists(result))
					Directory.CreateDirectory(result);

				return result;
			}
		}

		public static string TemplateDirectory
		{
			get
			{
				var directory = TemplatesDirectory;

				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory); // first time ever

				var versionMarkerFile = Path.Combine(directory, Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

				// File.Copy with overwrite set replaces shipped templates of the same name,
				// including ones the user edited, while files the user added are left in place.
				if (!File.Exists(versionMarkerFile) && Directory.Exists(Path.Combine(ApplicationDirectory, "Templates")))
				{
					CopyDirectory(Path.Combine(ApplicationDirectory, "Templates"), directory);
					// Disposing the stream returned by File.Create closes the empty marker file
					// right away so it is not left open.
					using (File.Create(versionMarkerFile)) { }
				}

				return directory;
			}
		}

		public static string SettingsPath
		{
			get
			{
				string result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belverel", "SQLToolsExplorer");

				// A portable install overrides the per-user location computed above.
				if (UsbInstall)
					result = Path.Combine(CommonApplicationDirectory, @"Settings");

				if (!Directory.Exists(result))
					Directory.CreateDirectory(result);

				return result;
			}
		}

		public static string DockManagerSettingsFileName
		{
			get { return Path.Combine(SettingsPath, "{7FD68FA9-E96C-4607-A2EC-F380255CB1D9}.xml"); }
		}

		public static TemplateCollection Templates 
		{
			get { return theTemplates; }  
		}

		public static Guid APP_ID
		{
			get { return new Guid("{3dfaca2d-125b-4638-a505-967b8d93758b}"); }
		}

		public static SqlServerConnectionCollection SqlServers
		{
			get
			{
				if (theSqlServers == null)
				{
					// Loaded once from settings.xml in SettingsPath and sorted once; entries added
					// later are not re-sorted here.
					theSqlServers = SqlServerConnectionCollection.GetSqlServerConnectionCollection(Path.Combine(SettingsPath, "settings.xml"));
					theSqlServers.Sort(new SqlServerConnectionSorter());
				}

				return theSqlServers;
			}
		}

		public static string BelverelBuyLink
		{
			get { return Resources.BelverelBuyLink; }
		}

		public static string BelverelWebLink
		{
			get { return Resources.BelverelWebLink; }
		}

		public static string BelverelHelpLink
		{
			get { return Resources.BelverelHelpLink; }
		}

		public static string BelverelHelpFile
		{
			get { return Path.Combine(ApplicationDirectory, Resources.BelverelHelpFile); }
		}

		public static string BelverelHelpReference
		{
			get { return Resources.BelverelHelpReference; }
		}

		public static string BelverelWebServices
		{
			get { return Resources.BelverelWebServices; }
		}

		public static TemplateCollection LoadTemplates(Type t)
		{
			// Matches on the type's simple name, not its namespace; any unlisted name falls back
			// to the MsSql templates.
			switch (t.Name)
			{
				case "MySqlServer":
					theTemplates = new TemplateCollection(typeof(MySql.MySqlServer));
					break;
				case "MsAccessServer":
					theTemplates = new TemplateCollection(typeof(MsAccess.MsAccessServer));
					break;
				case "SqLiteSqlServer":
					// No SQLite provider is built; the type passed in names the template folder just the same.
					theTemplates = new TemplateCollection(t);
					break;
                default:
					theTemplates = new TemplateCollection(typeof(MsSql.MsSqlServer));
					break;
			}

			return theTemplates;
		}

		public static WebProxySettings WebProxySettings
		{
			get
			{
				if (_webProxySettings == null)
				{
					_webProxySettings = new WebProxySettings(SettingsPath);
				}

				return _webProxySettings;
			}
		}

		public static WebProxy WebProxy
		{
			get { return WebProxySettings.GetWebProxy(); }
		}

		public static ApplicationSettings ApplicationSettings
		{
			get
			{
				if (_applicationSettings == null)
				{
					_applicationSettings = new ApplicationSettings(SettingsPath);
				}

				return _applicationSettings;
			}
		}

		private static void CopyDirectory(string srcPath, string destPath)
		{
			// Each recursive call creates its own destination folder, so nested folders exist
			// before their files are copied into them.
			foreach (string folder in Directory.GetDirectories(srcPath))
			{
				DirectoryInfo dirInfo = new DirectoryInfo(folder);
				CopyDirectory(folder, Path.Combine(destPath, dirInfo.Name));
			}

			if (!Directory.Exists(destPath))
				Directory.CreateDirectory(destPath);

			foreach (string file in Directory.GetFiles(srcPath))
			{
				string dest = Path.Combine(destPath, Path.GetFileName(file));
				File.Copy(file, dest, true);
			}
		}

		internal static SqlObject GetSqlObjectFromName(SqlDatabase database, NodeInfo nInfo)
		{
			return database.Objects[nInfo.Schema, nInfo.Name];
		}

		public static bool UsbInstall
		{
			get
			{
				if (File.Exists(Path.Combine(ApplicationDirectory, "portable.txt")))
				{
					return true;
				}
				else if (ApplicationDirectory.StartsWith(@"\\"))
				{
					return false;
				}
				else
				{
					// Nothing is cached, so every path property that reads UsbInstall repeats
					// these checks. The first two characters name the drive, e.g. "E:\Tools" gives
					// "E:", which is then tested for being removable.
					DriveInfo drive = new DriveInfo(ApplicationDirectory.Substring(0, 2));
					return (drive.DriveType == DriveType.Removable);
				}
			}
		}

		public static string UsbCommonDirectory
		{
			get
			{
				string result = Path.Combine(ApplicationDirectory, "SQL_Admin_Studio_Files");
				if (!Directory.Exists(result))
					Directory.CreateDirectory(result);
				return result;
			}
		}
	}
}
