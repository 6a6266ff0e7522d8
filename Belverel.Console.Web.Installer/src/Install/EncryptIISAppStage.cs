/*
 * When EncryptWebConfig is set, runs aspnet_regiis.exe from the directory of the running .NET
 * Framework runtime to encrypt the connectionStrings section of the Web.config in TargetFolder
 * with the DPAPI-based DataProtectionConfigurationProvider. Install blocks until the tool exits;
 * with the flag off it does nothing.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;

    internal class EncryptIISAppStage : InstallStage {
        public string TargetFolder { get; set; }

        public string WebConfigPath => Path.Combine(this.TargetFolder, "Web.config");

        public bool EncryptWebConfig { get; set; }

        public EncryptIISAppStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override void Install() {
            if (this.EncryptWebConfig) {
                this.LogMessage("EncryptIISAppStage.Install", "Encrypting ConnectionStrings in Web.config");
                // -pef addresses the site by physical folder rather than IIS path; quotes keep a
                // folder path with spaces as one argument.
                Run(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe"), "-pef \"connectionStrings\" \"" + this.TargetFolder + "\" -prov \"DataProtectionConfigurationProvider\"");
            }
        }

        public override bool PreValidate() {
            this.LogMessage("EncryptIISAppStage.PreValidate", "Check Web.config file exists.");
            return File.Exists(this.WebConfigPath);
        }

        /// <summary>
        /// Starts the program with a single argument string, blocks until it exits and returns its
        /// exit code.
        /// </summary>
        private static int Run(string program, string arguments) {
            var process = Process.Start(program, arguments);
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
