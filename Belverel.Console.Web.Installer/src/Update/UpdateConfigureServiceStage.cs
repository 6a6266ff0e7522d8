/*
 * Rewrites the installed service's exe.config during an update and mirrors it to the 32-bit
 * config. Install takes the assemblyBinding content from the source service config, after setting
 * the named assembly's redirect to DataSyncFileVersion. It replaces the target's assemblyBinding
 * with that content, sets the supportedRuntime sku to .NET Framework 4.8 and saves, then copies
 * the result over Service32.exe.config. PreValidate checks only that the main target config
 * exists, and End logs success when the result is true.
 */
using Belverel.Console.Web.Installer.Install;
using System;
using System.IO;
using System.Xml;

namespace Belverel.Console.Web.Installer.Update
{
    class UpdateConfigureServiceStage : InstallStage
    {
        public string SourceFolder { get; set; }

        public string TargetFolder { get; set; }
        public string ServiceLocation { get; set; }

        public Version DataSyncFileVersion { get; set; }

        public string TargetServiceConfigPath
        {
            get { return Path.Combine(TargetFolder, "Belverel.Console.Service.exe.config"); }
        }

        /// <summary>
        /// Never edited directly; Install replaces it with a copy of the saved main target config.
        /// </summary>
        public string TargetServiceConfig32Path
        {
            get { return Path.Combine(TargetFolder, "Belverel.Console.Service32.exe.config"); }
        }

        public string SourceServiceConfigPath
        {
            get { return Path.Combine(SourceFolder, "Belverel.Console.Service.exe.config"); }
        }

        public UpdateConfigureServiceStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
        {
        }

        public override void Install()
        {
            LogMessage("ConfigureService.Install", "Updating Data Sync Version number in Belverel.Console.Service.exe.config");

            // Built from the source file first, and null when the source has no assemblyBinding
            // element.
            var assemblyBindingXml = GetAssemblyBindingInnerXml();

            var xDoc = new XmlDocument();
            xDoc.Load(TargetServiceConfigPath);

            // Fix for .NET 8 - Update assemblyBinding dependencies
            var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
            nsMgr.AddNamespace("ns1", "urn:schemas-microsoft-com:asm.v1");
            var bindingRedictNode = xDoc.SelectSingleNode("/configuration/runtime/ns1:assemblyBinding", nsMgr);
            if (bindingRedictNode != null)
            {
                // The target's own binding entries are replaced wholesale, not merged.
                bindingRedictNode.InnerXml = assemblyBindingXml;
            }

            // Fix for .NET 8 - Make sure the Service Config is .NET 4.8
            var startupNode = xDoc.SelectSingleNode("/configuration/startup/supportedRuntime");
            if (startupNode != null)
            {
                // A missing supportedRuntime element is skipped, but an element without a sku
                // attribute throws here.
                startupNode.Attributes["sku"].Value = ".NETFramework,Version=v4.8";
            }
            
            xDoc.Save(TargetServiceConfigPath);

            // Runs after the save so the copy carries every edit. Overwrite is true, so an
            // existing 32-bit config is replaced and both files end up identical.
            File.Copy(TargetServiceConfigPath, TargetServiceConfig32Path, true);
        }

        /// <summary>
        /// Get the BindingRedictNode InnerXml from the Source Service Config File.
        /// </summary>
        private string GetAssemblyBindingInnerXml()
        {
            // The source config is only read and is never saved.
            var xDoc = new XmlDocument();
            xDoc.Load(SourceServiceConfigPath);

            // Fix for .NET 8 - Read assemblyBinding dependencies from Source Service Config File.
            var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
            nsMgr.AddNamespace("ns1", "urn:schemas-microsoft-com:asm.v1");
            var assemblyIdentityNode = xDoc.SelectSingleNode("/configuration/runtime/ns1:assemblyBinding/ns1:dependentAssembly/ns1:assemblyIdentity[@name='Belverel.DataSync']", nsMgr);
            if (assemblyIdentityNode != null)
            {
                var redirectNodes = assemblyIdentityNode.ParentNode.SelectNodes("ns1:bindingRedirect", nsMgr);
                if (redirectNodes.Count > 0)
                {
                    redirectNodes[0].Attributes[0].InnerText = "0.0.0.0-" + DataSyncFileVersion.ToString(4);
                    redirectNodes[0].Attributes[1].InnerText = (DataSyncFileVersion.ToString(4) ?? "");
                }
            }

            var bindingRedictNode = xDoc.SelectSingleNode("/configuration/runtime/ns1:assemblyBinding", nsMgr);
            return bindingRedictNode?.InnerXml;
        }

        public override bool PreValidate()
        {
            // Just check the service config exists
            LogMessage("ConfigureService.PreValidate", "Check Belverel.Console.Service.exe.config file exists");
            return File.Exists(TargetServiceConfigPath);
        }

        public override void End(bool result)
        {
            // A false result logs nothing here.
            if (result)
            {
                LogSuccessMessage("Update.End", "Update completed successfully.");
            }
        }
    }
}
