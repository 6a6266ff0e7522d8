/*
 * Loads the site's Web.config from TargetFolder, changes four settings in memory and writes the
 * file back with one Save at the end, so an exception part way through leaves the file on disk
 * unchanged. The AppID generated at the start goes into appSettings and is reused in the Forms
 * cookie name, so both carry the same value for one install. PreValidate only checks that the file
 * exists; the appSettings, system.web and authentication elements that Install edits are expected
 * to be present already.
 */
namespace Belverel.Console.Web.Installer.Install {
    using System;
    using System.IO;
    using System.Xml;

    using Belverel.Console.Web.Installer.Configuration;

    /// <summary>
    /// Edits Web.config in place: assigns a fresh AppID, rewrites the Belverel.DataSync binding
    /// redirect, sets the message signature key and replaces the authentication element.
    /// </summary>
    internal class ConfigureIISAppStage : InstallStage {
        public string TargetFolder { get; set; }

        public string MessageSignatureKey { get; set; }

        public Version DataSyncFileVersion { get; set; }

        /// <summary>
        /// Derived on each read, so TargetFolder must be set before PreValidate or Install runs;
        /// Path.Combine throws if it is null.
        /// </summary>
        public string WebConfigPath => Path.Combine(this.TargetFolder, "Web.config");

        public AuthMode AuthMode { get; set; }

        public ConfigureIISAppStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
            : base(previousStage, logCallback) {
        }

        public override void Install() {
            this.LogMessage("ConfigureIISApp.Install", "Updating Data Sync Version number in Web.config");

            const string prefix = "ns1";
            // The 32-bit hash of a new GUID formatted as eight lowercase hex digits, e.g.
            // 0a1b2c3d; a negative hash still gives eight digits because x8 formats the raw
            // two's-complement bits.
            string appID = Guid.NewGuid().GetHashCode().ToString("x8");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(this.WebConfigPath);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // The assembly binding elements live in the asm.v1 XML namespace, so XPath can only
            // match them through a prefix registered here; ns1 is just a local alias.
            nsmgr.AddNamespace(prefix, "urn:schemas-microsoft-com:asm.v1");

            // Add Unique AppID
            XmlNode appId = xmlDoc.SelectSingleNode("/configuration/appSettings/add[@key='AppID']");
            // An existing AppID entry is overwritten, so every run of this stage issues a new
            // value.
            if (appId != null) {
                appId.Attributes["value"].InnerText = appID;
            } else {
                XmlNode newNode = xmlDoc.CreateElement("add");

                XmlAttribute key = xmlDoc.CreateAttribute("key");
                key.Value = "AppID";

                XmlAttribute value = xmlDoc.CreateAttribute("value");
                value.Value = appID;

                newNode.Attributes.Append(key);
                newNode.Attributes.Append(value);

                // The fallback assumes an appSettings element exists, since SelectSingleNode would
                // otherwise return null.
                xmlDoc.SelectSingleNode("/configuration/appSettings").AppendChild(newNode);
            }

            // Add Data Sync Version
            var dataSyncNode = xmlDoc.SelectSingleNode($"/configuration/runtime/{prefix}:assemblyBinding/{prefix}:dependentAssembly/{prefix}:assemblyIdentity[@name='Belverel.DataSync']", nsmgr);
            // If there is no DataSync redirect, the file keeps whatever binding it had and no
            // error is raised.
            if (dataSyncNode != null) {
                var matchingNodes = dataSyncNode.ParentNode.SelectNodes($"{prefix}:bindingRedirect", nsmgr);
                if (matchingNodes.Count > 0) {
                    
                    matchingNodes[0].Attributes[0].InnerText = "0.0.0.0-" + DataSyncFileVersion.ToString(4);
                    matchingNodes[0].Attributes[1].InnerText = DataSyncFileVersion.ToString(4) ?? "";
                }
            }

            // Add Message Security Key
            this.LogMessage("ConfigureIISApp.Install", "Updating Message Security Key in Web.config");
            // Unlike AppID, the MessageSignatureKey entry is never created here; it must already
            // exist, or this line throws before anything is saved.
            xmlDoc.SelectSingleNode("/configuration/appSettings/add[@key='MessageSignatureKey']").Attributes["value"].Value = this.MessageSignatureKey;

            // Add Auth Mode
            this.LogMessage("ConfigureIISApp.Install", "Updating Site Authentication Mode in Web.config");
            var authNode = xmlDoc.SelectSingleNode($"/configuration/system.web/authentication");
            // Built from scratch rather than edited, so any other attributes or children of the
            // old authentication element are dropped.
            var newAuthNode = xmlDoc.CreateElement($"authentication");

            if (AuthMode == AuthMode.Windows) {
                XmlAttribute key = xmlDoc.CreateAttribute("mode");
                key.Value = "Windows";
                newAuthNode.Attributes.Append(key);
            } else {
                XmlAttribute key = xmlDoc.CreateAttribute("mode");
                key.Value = "Forms";
                newAuthNode.Attributes.Append(key);

                var formsNode = xmlDoc.CreateElement($"forms");

                XmlAttribute login = xmlDoc.CreateAttribute("loginUrl");
                login.Value = "~/account";
                XmlAttribute timeout = xmlDoc.CreateAttribute("timeout");
                // The Forms timeout is in minutes, so 10080 keeps a login valid for seven days.
                timeout.Value = "10080";
                XmlAttribute authkey = xmlDoc.CreateAttribute("name");
                // Gives a per-install cookie name such as .ASPXAUTH_0a1b2c3d, so sites with
                // different AppIDs on one host use different auth cookies.
                authkey.Value = ".ASPXAUTH_" + appID;

                formsNode.Attributes.Append(authkey);
                formsNode.Attributes.Append(login);
                formsNode.Attributes.Append(timeout);

                newAuthNode.AppendChild(formsNode);
            }

            // The new element is appended before the old one is removed, so it ends up as the last
            // child of system.web rather than in the old element's position.
            var systemWebNode = xmlDoc.SelectSingleNode($"/configuration/system.web");
            systemWebNode.AppendChild(newAuthNode);
            systemWebNode.RemoveChild(authNode);

            xmlDoc.Save(this.WebConfigPath);
        }

        public override bool PreValidate() {
            this.LogMessage("ConfigureIISApp.PreValidate", "Check Web.config file exists.");
            return File.Exists(this.WebConfigPath);
        }
    }
}
