/*
 * Creates a desktop shortcut that starts the agent with the tenant's run parameters, through
 * late-bound COM calls. PreValidate must run before Install and Rollback, because it sets the
 * shortcut path both of them use. Rollback deletes only a shortcut that this stage saved.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Belverel.OuvviOnline.Installer.Configuration;

namespace Belverel.OuvviOnline.Installer.Install
{
	internal class InstallShortcutStage : InstallStage
	{
		/// <summary>
		/// Set only after Save succeeds, so Rollback never deletes a shortcut file that existed
		/// before the install.
		/// </summary>
		private bool shortcutCreated;
		private string shortcutPath;
		public EnvironmentConfiguration Env { get; set; }
		public TenantConfiguration Configuration { get; set; }

		public InstallShortcutStage(EnvironmentConfiguration env, TenantConfiguration config, InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
		{
			Env = env;
			Configuration = config;
		}

		public override void Install()
		{
			// The COM type is looked up by CLSID, and all its members are reached through
			// InvokeMember.
			var t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
			// Elsewhere there is no shell object, and creating one aborts Mono's runtime.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				throw new PlatformNotSupportedException("Creating a shortcut needs the Windows Script Host shell (WScript.Shell), which is not installed.");

			var shell = Activator.CreateInstance(t);
			try
			{
				// ReSharper disable PossibleNullReferenceException
				var shortcut = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { shortcutPath });
				// The nested finally blocks release the shortcut object and then the shell object,
				// even when setting a property or saving throws.
				try
				{
					t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, new object[] { Env.OuvviOnlineAgentPath });
					t.InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, new object[] { Configuration.WebConfiguration.GetRunParameters() });
					t.InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcut, new object[] { Env.OuvviOnlineAgentPath ?? "" });
					t.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
					shortcutCreated = true;
				}
				finally
				{
					Marshal.FinalReleaseComObject(shortcut);
				}
				// ReSharper restore PossibleNullReferenceException
			}
			finally
			{
				Marshal.FinalReleaseComObject(shell);
			}
		}

		public override bool PreValidate()
		{
			// The file name carries the agent string, for example "A#D", so each tenant gets its
			// own shortcut. An existing file fails validation instead of being overwritten.
			shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ouvvi-online(" + Configuration.WebConfiguration.AgentString + ").lnk");
			var exists = File.Exists(shortcutPath);

			if (exists)
			{
				LogErrorMessage("File Exists", "Shortcut file '" + shortcutPath + "' already exists.");
            }

			return !exists;
		}

		public override void Rollback()
		{
			if (shortcutCreated)
			{
				if (File.Exists(shortcutPath))
				{
					File.Delete(shortcutPath);
				}
			}
		}
	}

}
