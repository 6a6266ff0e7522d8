/*
 * Head of the stage chain, built with no previous stage; it logs the install start, and its
 * UnInstall logs completion without calling base.UnInstall.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;

    internal class FirstStage : InstallStage {
        public FirstStage(Action<InstallStageLogSeverity, string, string> logCallback)
            : base(null, logCallback) {
        }

        public override void Start() {
            this.LogMessage("Install.Start", "Install Started");
        }

        public override void UnInstall() {
            this.LogSuccessMessage("UnInstall.End", "UnInstall Completed");
        }
    }
}
