/*
 * Opens the stage chain: it has no previous stage, logs the start of an install, and ends the
 * backward uninstall walk by logging completion.
 */
using System;

namespace Belverel.OuvviOnline.Installer.Install
{
	internal class FirstStage : InstallStage
	{

		public FirstStage(Action<InstallStageLogSeverity, string, string> logCallback) : base(null, logCallback)
		{
		}

		public override void Start()
		{
			LogMessage("Install.Start", "Install Started");
		}

		public override void UnInstall()
		{
			LogSuccessMessage("UnInstall.End", "UnInstall Completed");
		}
	}

}
