/*
 * Registers the agent as a Windows service through sc.exe and removes it again. PreValidate and
 * PostValidate check through sc query exit codes whether the service is present. Rollback and
 * UnInstall delete the service and then pass the call back along the chain.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Belverel.OuvviOnline.Installer.Configuration;

namespace Belverel.OuvviOnline.Installer.Install
{
	internal class InstallServiceStage : InstallStage
	{
		public EnvironmentConfiguration Env { get; set; }
		public TenantConfiguration Configuration { get; set; }

		public InstallServiceStage(EnvironmentConfiguration env, TenantConfiguration config, InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
		{
			Env = env;
			Configuration = config;
		}

		public override void Install()
		{
			LogMessage("Service.Install", "Install Service " + Configuration.ServiceName);

			// sc.exe needs the space after each "name=". The agent path is wrapped in escaped
			// quotes so a path with spaces stays a single executable inside binpath. The service
			// starts delayed-auto under NETWORK SERVICE.
			var cmd = "create \"" + Configuration.ServiceName + "\" binpath= \"\\\"" + Env.OuvviOnlineAgentPath + "\\\" " + Configuration.WebConfiguration.GetStartupParameters() + "\" type= own start= delayed-auto obj= \"NT AUTHORITY\\NETWORK SERVICE\" password= \"\" DisplayName= \"" + Configuration.ServiceLongName + "\"";

			var result = StartSC(cmd);
			// The description is set only if create returned 0; otherwise the exit code is logged.
			if (result == 0) {
				StartSC("description " + Configuration.ServiceName + " \"The Ouvvi Online Processing Service for Instance " + Configuration.WebConfiguration.AgentString + ".\"");
			}
			else
			{
				LogErrorMessage("InstallServiceStage", string.Format("Error installing Service {0}", result));
			}
		}

		public override bool PostValidate()
		{
			LogMessage("Service.PostValidate", "Check Service " + Configuration.ServiceName + " exists.");
			return this.StartSC("query \"" + Configuration.ServiceName + "\"") == 0;
		}

		public override bool PreValidate()
		{
			LogMessage("Service.PreValidate", "Check Service " + Configuration.ServiceName + " does not exist.");
			// Passes only on exit code 1060. Any other code, including 0, fails the check.
			return this.StartSC("query \"" + Configuration.ServiceName + "\"") == 1060;
		}

		public override void Rollback()
		{
			StartSC("delete \"" + Configuration.ServiceName + "\"");

			PreviousStage.Rollback();
		}

		public override void UnInstall()
		{
			LogMessage("Service.UnInstall", "UnInstall Service " + Configuration.ServiceName);

			// A running service is stopped first and given up to 30 seconds to reach Stopped;
			// WaitForStatus throws if that time runs out.
			if (Helper.QueryServiceInstalled(Configuration.ServiceName))
			{
				using (var service = new ServiceController(Configuration.ServiceName))
				{
					if (service.Status != ServiceControllerStatus.Stopped)
					{
						LogMessage("UnInstall.Start", "Stop Service \"" + Configuration.ServiceName + "\"");
						service.Stop();
						service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
					}
				}
			}
			// Delete runs even when the query found no service, and then the rest of the chain is
			// uninstalled.
			StartSC("delete \"" + Configuration.ServiceName + "\"");
			base.UnInstall();
		}

		/// <summary>
		/// Blocks until sc.exe exits and returns its exit code, which every caller in this class
		/// relies on.
		/// </summary>
		private int StartSC(string cmd)
		{
			var p = Process.Start("sc.exe", cmd);
			p.WaitForExit();
			return p.ExitCode;
		}
	}
}
