namespace Belverel.Console.Web.Installer.InstallCore {
    using System;
    using System.IO;
    using Belverel.Console.Web.Installer.Configuration;
    using Belverel.Console.Web.Installer.Install;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Ouvvi V8 (.NET) site settings: TargetFolder\appsettings.json gets the AppID, the message
    /// signature key and the authentication mode. Only the V8 build (EnvironmentConfiguration.NET48
    /// false) takes this stage.
    /// </summary>
    internal class ConfigureIISCoreAppStage : InstallStage {
        public string TargetFolder { get; set; }

        public string MessageSignatureKey { get; set; }

        public Version DataSyncFileVersion { get; set; }

        public AuthMode AuthMode { get; set; }

        public string AppSettingsPath => Path.Combine(this.TargetFolder, "appsettings.json");

        public ConfigureIISCoreAppStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override bool PreValidate() {
            this.LogMessage("ConfigureIISCoreApp.PreValidate", "Check appsettings.json file exists.");
            return File.Exists(this.AppSettingsPath);
        }

        public override void Install() {
            this.LogMessage("ConfigureIISCoreApp.Install", "Updating appsettings.json");
            var settings = JObject.Parse(File.ReadAllText(this.AppSettingsPath));
            settings["AppID"] = Guid.NewGuid().GetHashCode().ToString("x8");
            settings["MessageSignatureKey"] = this.MessageSignatureKey;
            settings["AuthMode"] = this.AuthMode.ToString();
            File.WriteAllText(this.AppSettingsPath, settings.ToString(Formatting.Indented));
        }
    }

    /// <summary>
    /// Ouvvi V8 (.NET) database settings: ConnectionStrings:DefaultConnection in
    /// TargetFolder\Web\appsettings.json.
    /// </summary>
    internal class ConfigureDatabaseCoreStage : InstallStage {
        public string TargetFolder { get; set; }

        public string ConnectionString { get; set; }

        public string AppSettingsPath => Path.Combine(this.TargetFolder, "Web", "appsettings.json");

        public ConfigureDatabaseCoreStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override bool PreValidate() {
            this.LogMessage("ConfigureDatabaseCore.PreValidate", "Check appsettings.json file exists.");
            return File.Exists(this.AppSettingsPath);
        }

        public override void Install() {
            this.LogMessage("ConfigureDatabaseCore.Install", "Updating ConnectionString in appsettings.json");
            var settings = JObject.Parse(File.ReadAllText(this.AppSettingsPath));
            if (!(settings["ConnectionStrings"] is JObject connectionStrings)) {
                connectionStrings = new JObject();
                settings["ConnectionStrings"] = connectionStrings;
            }
            connectionStrings["DefaultConnection"] = this.ConnectionString;
            File.WriteAllText(this.AppSettingsPath, settings.ToString(Formatting.Indented));
        }
    }
}
