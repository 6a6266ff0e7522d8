using System;

namespace Belverel.Console.Web.Installer.Install
{
	/// <summary>
	/// The last stage is where uninstall starts, so it logs the start and hands on to earlier
	/// stages.
	/// </summary>
	internal class LastStage : InstallStage
	{

		public LastStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
		{
		}

		public override void Start()
		{
			// Start on this stage reports completion, so it has to be called after every other
			// stage has run.
			LogSuccessMessage("Install.End", "Install Completed");
		}

		public override void UnInstall()
		{
			LogMessage("UnInstall.Start", "UnInstall Started");
			base.UnInstall();
		}

	}
}
