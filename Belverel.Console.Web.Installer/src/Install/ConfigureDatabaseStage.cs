/*
 * Points the DefaultConnection entry of an installed Web.config at a new connection string.
 * PreValidate only checks that the file exists, and Install loads it, overwrites the
 * connectionString attribute and saves it back to the same path.
 */
using System;
using System.IO;
using System.Xml;

namespace Belverel.Console.Web.Installer.Install
{
    class ConfigureDatabaseStage : InstallStage
    {
        public string TargetFolder { get; set; }

        public string ConnectionString { get; set; }

        public string WebConfigPath
        {
            get
            {
                // With TargetFolder "D:\App" this yields "D:\App\Web\Web.config"; PreValidate and
                // Install both use this path.
                return Path.Combine(TargetFolder, "Web", "Web.config");
            }
        }

        public ConfigureDatabaseStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
        {
        }

        public override void Install()
        {
            LogMessage("ConfigureDatabase.Install", "Updating ConnectionString in Web.config");

            var xDoc = new XmlDocument();
            xDoc.Load(WebConfigPath);
            var node = xDoc.SelectSingleNode("/configuration/connectionStrings/add[@name='DefaultConnection']");
            // Throws if the file has no add element named DefaultConnection, or if that element
            // lacks a connectionString attribute.
            node.Attributes["connectionString"].Value = this.ConnectionString;

            xDoc.Save(WebConfigPath);
        }

        public override bool PreValidate()
        {
            // Just check the Web.config exists
            LogMessage("ConfigureDatabase.PreValidate", "Check Web.config file exists.");
            return File.Exists(WebConfigPath);
        }
    }
}
