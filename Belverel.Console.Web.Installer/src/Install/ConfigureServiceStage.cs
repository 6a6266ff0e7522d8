/*
 * Applies the same Belverel.DataSync binding redirect update as the Web.config stage to the
 * service's exe.config, then sets the service URL, message signature key and agent name in
 * appSettings. The document is saved once and then copied over the 32-bit service's config, so
 * both executables end up with identical settings and any earlier contents of the 32-bit file are
 * replaced. PreValidate checks only the primary config; the 32-bit file need not exist beforehand
 * because File.Copy creates it.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.IO;
    using System.Xml;

    internal class ConfigureServiceStage : InstallStage {
        public string TargetFolder { get; set; }

        public string ServiceLocation { get; set; }

        public string MessageSignatureKey { get; set; }

        public string AgentName { get; set; }

        public Version DataSyncFileVersion { get; set; }

        /// <summary>
        /// Computed from TargetFolder on each access, so TargetFolder must be set first.
        /// </summary>
        public string ServiceConfigPath => Path.Combine(this.TargetFolder, "Belverel.Console.Service.exe.config");

        public string ServiceConfig32Path => Path.Combine(this.TargetFolder, "Belverel.Console.Service32.exe.config");

        public ConfigureServiceStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override void Install() {
            this.LogMessage("ConfigureService.Install", "Updating Data Sync Version number in Belverel.Console.Service.exe.config");

            const string prefix = "ns1";

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(this.ServiceConfigPath);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace(prefix, "urn:schemas-microsoft-com:asm.v1");

            var dataSyncNode = xmlDoc.SelectSingleNode($"/configuration/runtime/{prefix}:assemblyBinding/{prefix}:dependentAssembly/{prefix}:assemblyIdentity[@name='Belverel.DataSync']", nsmgr);
            if (dataSyncNode != null) {
                var matchingNodes = dataSyncNode.ParentNode.SelectNodes($"{prefix}:bindingRedirect", nsmgr);
                if (matchingNodes.Count > 0) {
                    matchingNodes[0].Attributes[0].InnerText = "0.0.0.0-" + DataSyncFileVersion.ToString(4);
                    matchingNodes[0].Attributes[1].InnerText = DataSyncFileVersion.ToString(4) ?? "";
                }
            }

            this.LogMessage("ConfigureService.Install", "Updating Ouvvi Service URL in Belverel.Console.Service.exe.config");
            // Each of these three appSettings keys must already exist; a missing key makes
            // SelectSingleNode return null and the assignment throw before the file is saved.
            xmlDoc.SelectSingleNode("/configuration/appSettings/add[@key='OuvviServiceUrl']").Attributes["value"].Value = this.ServiceLocation;

            this.LogMessage("ConfigureService.Install", "Updating Message Security Key in Belverel.Console.Service.exe.config");
            xmlDoc.SelectSingleNode("/configuration/appSettings/add[@key='MessageSignatureKey']").Attributes["value"].Value = this.MessageSignatureKey;

            xmlDoc.SelectSingleNode("/configuration/appSettings/add[@key='AgentName']").Attributes["value"].Value = this.AgentName;

            xmlDoc.Save(this.ServiceConfigPath);
            // This runs only after Save, so the copy carries the new values; overwrite true
            // replaces an existing 32-bit config.
            File.Copy(this.ServiceConfigPath, ServiceConfig32Path, true);
        }

        public override bool PreValidate() {
            this.LogMessage("ConfigureService.PreValidate", "Check Belverel.Console.Service.exe.config file exists.");
            return File.Exists(this.ServiceConfigPath);
        }
    }
}
