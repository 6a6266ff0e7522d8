/*
 * Brings the target Web.config in line with the new build's runtime settings during an update,
 * then restarts the site's application pool. Install first reads the source Web.config and sets
 * the bindingRedirect of the assembly named in its XPath to DataSyncFileVersion. It copies that
 * source's whole assemblyBinding content into the target file, and also sets targetFramework 4.8
 * on compilation and httpRuntime and adds a netstandard assembly reference. Only the target file
 * is saved, so the source edit lives in memory. PostValidate starts the pool if it is stopped, and
 * PreValidate only checks that the target file exists.
 */
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Install;
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace Belverel.Console.Web.Installer.Update
{
    class UpdateConfigureIISAppStage : InstallStage
    {
        public string SiteName { get; set; }

        public string SourceFolder { get; set; }

        public string TargetFolder { get; set; }

        /// <summary>
        /// Must have all four components, because GetAssemblyBindingInnerXml formats it with
        /// ToString(4), which throws when build or revision is undefined.
        /// </summary>
        public Version DataSyncFileVersion { get; set; }

        public string TargetWebConfigPath
        {
            get { return Path.Combine(TargetFolder, "Web.config"); }
        }


        public string SourceWebConfigPath
        {
            get { return Path.Combine(SourceFolder, "Web.config"); }
        }

        public UpdateConfigureIISAppStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback) : base(previousStage, logCallback)
        {
        }

        public override void Install()
        {
            LogMessage("ConfigureIISApp.Install", "Updating Data Sync Version number in Web.config");

            // Read before the target is loaded. It holds the source's assemblyBinding children
            // with the redirect already rewritten, or null when the source has no assemblyBinding
            // element.
            var assemblyBindingXml = GetAssemblyBindingInnerXml();

            var xDoc = new XmlDocument();
            xDoc.Load(TargetWebConfigPath);

            // Fix for .NET 8 - Update assemblyBinding dependencies
            var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
            // The assemblyBinding element is in this namespace, so the XPath needs a prefix bound
            // to it; an unprefixed query would find nothing.
            nsMgr.AddNamespace("ns1", "urn:schemas-microsoft-com:asm.v1");
            var bindingRedictNode = xDoc.SelectSingleNode("/configuration/runtime/ns1:assemblyBinding", nsMgr);
            if (bindingRedictNode != null)
            {
                // Replaces every binding entry in the target with the source's, so a redirect
                // present only in the target is dropped.
                bindingRedictNode.InnerXml = assemblyBindingXml;
            }

            // Fix for .NET 8 - Force .NET Update
            var compilationNode = xDoc.SelectSingleNode("/configuration/system.web/compilation");
            // When present, its targetFramework is set to 4.8 with SetAttribute, which also
            // overwrites an existing value, so "4.7.2" becomes "4.8".
            if (compilationNode != null)
            {
                // The targetFramework attribute is added when compilation does not have it.
                ((XmlElement)compilationNode).SetAttribute("targetFramework", "4.8");

                // Get the compilation/assemblies node
                var assembliesNode = compilationNode.SelectSingleNode("assemblies");
                if (assembliesNode != null)
                {
                    // check if <add assembly="netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51"/>
                    bool hasAssembly = false;
                    var nodes = assembliesNode.SelectNodes("add");
                    foreach (XmlNode node in nodes)
                    {
                        var xmlAttribute = node.Attributes["assembly"];
                        var value = xmlAttribute?.InnerText ?? string.Empty;
                        // Any version of netstandard counts, matched case-sensitively on the start
                        // of the assembly attribute. An add element without that attribute reads
                        // as an empty string and does not match.
                        if (value.StartsWith("netstandard"))
                        {
                            hasAssembly = true;
                            break;
                        }
                    }

                    if (!hasAssembly)
                    {
                        //  <add assembly="netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51"/>
                        var newNode = xDoc.CreateElement("add");
                        var newAttrib = xDoc.CreateAttribute("assembly");
                        newAttrib.Value = "netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51";
                        newNode.Attributes.Append(newAttrib);
                        // Inserted as the first child; on an empty assemblies element FirstChild
                        // is null and InsertBefore appends instead.
                        assembliesNode.InsertBefore(newNode, assembliesNode.FirstChild);
                    }
                }
            }

            // Handled outside the compilation check, so httpRuntime is updated even when
            // compilation is absent.
            var httpNode = xDoc.SelectSingleNode("/configuration/system.web/httpRuntime");
            if (httpNode != null)
            {
                // The targetFramework attribute is added when httpRuntime does not have it.
                ((XmlElement)httpNode).SetAttribute("targetFramework", "4.8");
            }

            // Sections the XPaths do not find are left untouched, and the file is saved in any
            // case.
            xDoc.Save(TargetWebConfigPath);
        }

        /// <summary>
        /// Get the BindingRedictNode InnerXml from the Source Web.Config File.
        /// </summary>
        private string GetAssemblyBindingInnerXml()
        {
            // The source file is only read here and never saved, so the redirect edit below exists
            // only in this in-memory copy.
            var xDoc = new XmlDocument();
            xDoc.Load(SourceWebConfigPath);

            // Fix for .NET 8 - Read assemblyBinding dependencies from Source.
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
            // Null when the source has no runtime/assemblyBinding element. Otherwise it includes
            // the redirect edit made above in the same document.
            return bindingRedictNode?.InnerXml;
        }

        public override bool PostValidate()
        {
            // Start the Pool - if stopped we stop it prior to the upgrade.
            using (var serverManager = new ServerManager())
            {
                // Site names compare ignoring case; if no site matches, nothing is started and the
                // method still returns true.
                var mySite = serverManager.Sites.FirstOrDefault(site => site.Name.Equals(SiteName, StringComparison.OrdinalIgnoreCase));
                if (mySite != null)
                {
                    // The pool is taken from the site's first application only.
                    var appPool = serverManager.ApplicationPools.FirstOrDefault(pool => pool.Name.Equals(mySite.Applications[0].ApplicationPoolName, StringComparison.OrdinalIgnoreCase));
                    if (appPool != null && appPool.State == ObjectState.Stopped)
                    {
                        LogMessage("ConfigureIISApp.PostValidate", "Starting IIS AppPool " + appPool.Name);
                        appPool.Start();
                    }
                }
            }

            // Always true, whether or not a pool was found or started.
            return true;
        }

        public override bool PreValidate()
        {
            // Just check the Web.config exists
            LogMessage("ConfigureIISApp.PreValidate", "Check Web.config file exists");
            return File.Exists(TargetWebConfigPath);
        }
    }
}
