/*
 * Installs or updates a web application in IIS as one deployment step, and converts its settings
 * to and from an XML message. Execute expands tokens into the step data, makes sure the target
 * folder exists and optionally copies files into it. It then patches the Web.config found under
 * the physical path. Next it uses ServerManager to create or update the application pool, site,
 * bindings, root application, virtual directory and authentication sections, then commits. The two
 * TransformMessage overloads share the same element and attribute names, so a field added to one
 * has to be added to the other. Private helpers handle the file copy, the Web.config edits and the
 * certificate hash conversions.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "IIS Application Install", Description = "Installs a Web Application to IIS.")]
    public class IISAppInstallStepHandler : StepHandler<IISAppInstallStepHandlerData>
    {
        /// <summary>
        /// Runs the install against the local IIS configuration and, as shown, only returns
        /// Success. Errors from the file, XML or IIS calls propagate as exceptions. Expanded values
        /// are written back into data, so the caller's object holds the resolved paths, keys and
        /// bindings afterwards.
        /// </summary>
        public override StepExecuteResult Execute(IISAppInstallStepHandlerData data)
        {
            // Registering ApplicationName first lets every later expansion in this method,
            // including paths, settings, keys and bindings, refer to it as a token.
            Tokens.Add(new Token() { Key = "ApplicationName", Value = data.ApplicationName });

            // Paths are resolved before any disk work, so the folder check, the copy and the
            // Web.config lookup all use the same expanded value.
            data.PhysicalPath = Tokeniser.Expand(data.PhysicalPath, Tokens);
            data.AppPoolName = Tokeniser.Expand(data.AppPoolName, Tokens);

            // Creating the folder up front gives the copy and the virtual directory a folder that
            // exists, even when nothing is copied.
            if (!Directory.Exists(data.PhysicalPath))
            {
                LogInformationMessage("PhysicalPath", "Create Target Folder " + data.PhysicalPath + ".");
                Directory.CreateDirectory(data.PhysicalPath);
            }

            // Copying is skipped when no source is given; otherwise existing files are overwritten
            // and subfolders are included.
            if (!string.IsNullOrEmpty(data.CopyFilesFrom))
            {
                LogInformationMessage("CopyFiles", "Copy Files from " + data.CopyFilesFrom + " to " + data.PhysicalPath + ".");
                RecursiveFileCopy(data.CopyFilesFrom, data.PhysicalPath, true, true);
            }

            // verifyPath is the folder that holds Web.config and becomes the root virtual
            // directory's physical path. Example: PhysicalPath C:\Sites\Shop with WebAppPath /api
            // gives C:\Sites\Shop\api. An empty, / or \ WebAppPath leaves C:\Sites\Shop.
            var verifyPath = data.PhysicalPath;
            if (!string.IsNullOrEmpty(data.WebAppPath) && !string.Equals("/", data.WebAppPath) && !string.Equals("\\", data.WebAppPath))
            {
                // Leading slashes are trimmed because Path.Combine treats a rooted second part as
                // the whole result and would drop the physical path.
                verifyPath = Path.Combine(verifyPath, data.WebAppPath.TrimStart('/', '\\'));
            }

            var webConfigFile = Path.Combine(verifyPath, "Web.config");

            // Web.config is only edited when it already exists in verifyPath; with no file there,
            // the settings below are not applied.
            if (File.Exists(webConfigFile))
            {
                // The document is loaded and saved only when there is at least one app setting,
                // connection string or machine key to write, so an unchanged file is not
                // rewritten.
                if (data.AppSettings.Any() || data.ConnectionStrings.Any() || data.IsMachineKeyConfigured)
                {
                    var doc = new XmlDocument();

                    // When a template path is given and exists, its content becomes the base and
                    // is saved over the target Web.config, replacing whatever the copied
                    // Web.config held.
                    if (!string.IsNullOrEmpty(data.CopyWebConfigFrom) && File.Exists(data.CopyWebConfigFrom))
                    {
                        doc.Load(data.CopyWebConfigFrom);
                    }
                    else
                    {
                        doc.Load(webConfigFile);
                    }

                    if (data.AppSettings.Any())
                    {
                        // If the config has no appSettings section, one is added under
                        // configuration.
                        var appSettingsNode = doc.SelectSingleNode("/configuration/appSettings");
                        if (appSettingsNode == null)
                        {
                            // A new section is appended after any existing children of
                            // configuration.
                            appSettingsNode = doc.SelectSingleNode("/configuration").AppendChild(doc.CreateElement("appSettings"));
                        }

                        // Each value is token-expanded on its own. AppendAppSetting updates a
                        // matching key in place or adds a new entry, so a name repeated in the
                        // list ends with its last value.
                        foreach (var appSetting in data.AppSettings)
                        {
                            LogInformationMessage("AppSetting", "Set AppSetting " + appSetting.Name + ".");

                            AppendAppSetting(appSettingsNode, appSetting.Name, Tokeniser.Expand(appSetting.Value, Tokens));
                        }
                    }

                    if (data.ConnectionStrings.Any())
                    {
                        // If the config has no connectionStrings section, one is added under
                        // configuration.
                        var connectionStringsNode = doc.SelectSingleNode("/configuration/connectionStrings");
                        if (connectionStringsNode == null)
                        {
                            // A new section is appended after any existing children of
                            // configuration.
                            connectionStringsNode = doc.SelectSingleNode("/configuration").AppendChild(doc.CreateElement("connectionStrings"));
                        }

                        // Same update-or-add rule as app settings, keyed on name; the provider is
                        // only written when it is not blank.
                        foreach (var connectionString in data.ConnectionStrings)
                        {
                            LogInformationMessage("ConnectionString", "Set ConnectionString " + connectionString.Name + ".");

                            AppendConnectionString(connectionStringsNode, connectionString.Name, connectionString.Provider, Tokeniser.Expand(connectionString.ConnectionString, Tokens));
                        }
                    }

                    if (data.IsMachineKeyConfigured)
                    {
                        // Only the two keys go through token expansion; the Decryption and
                        // Validation algorithm names are written exactly as given.
                        data.DecryptionKey = Tokeniser.Expand(data.DecryptionKey, Tokens);
                        data.ValidationKey = Tokeniser.Expand(data.ValidationKey, Tokens);

                        // When no machineKey exists, one is created with empty attributes and
                        // appended under system.web; the SetAttribute calls below then fill it.
                        var machineKeyNode = doc.SelectSingleNode("/configuration/system.web/machineKey");
                        if (machineKeyNode == null)
                        {
                            machineKeyNode = doc.CreateElement("machineKey");
                            machineKeyNode.Attributes.Append(doc.CreateAttribute("decryption"));
                            machineKeyNode.Attributes.Append(doc.CreateAttribute("validation"));
                            machineKeyNode.Attributes.Append(doc.CreateAttribute("decryptionKey"));
                            machineKeyNode.Attributes.Append(doc.CreateAttribute("validationKey"));
                            doc.SelectSingleNode("/configuration/system.web").AppendChild(machineKeyNode);
                        }

                        // Each attribute is set, and added when an existing machineKey element
                        // lacks it.
                        ((XmlElement)machineKeyNode).SetAttribute("decryption", data.Decryption);
                        ((XmlElement)machineKeyNode).SetAttribute("validation", data.Validation);
                        ((XmlElement)machineKeyNode).SetAttribute("decryptionKey", data.DecryptionKey);
                        ((XmlElement)machineKeyNode).SetAttribute("validationKey", data.ValidationKey);
                    }

                    // Saving targets the Web.config in verifyPath, never the template file.
                    doc.Save(webConfigFile);
                }
            }

            // All IIS changes below are staged on this ServerManager and persisted only by
            // CommitChanges near the end.
            using (var serverManager = new Microsoft.Web.Administration.ServerManager())
            {
                // The pool is looked up by its expanded name and created when absent. It is then
                // reconfigured on every run, so the step can be repeated against an existing
                // install.
                var appPool = serverManager.ApplicationPools[data.AppPoolName];

                if (appPool == null)
                {
                    appPool = serverManager.ApplicationPools.Add(data.AppPoolName);
                }

                // ManagedRuntimeVersion is copied as given, without token expansion; the boolean
                // flags are stored as strings in the step data and converted here.
                appPool.ManagedRuntimeVersion = data.ManagedRuntimeVersion;
                appPool.ProcessModel.LoadUserProfile = BooleanHelper.GetBoolValue(data.LoadUserProfile);
                appPool.Enable32BitAppOnWin64 = BooleanHelper.GetBoolValue(data.Enable32BitAppOnWin64);
                appPool.AutoStart = true;

                // The four well-known account names map to built-in identities by exact,
                // case-sensitive match. Any other value, including null or empty, is treated as a
                // specific user account with the given username and a token-expanded password.
                switch (data.AppPoolIdentity)
                {
                    case "NT AUTHORITY\\NETWORK SERVICE":

                        appPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.NetworkService;
                        break;

                    case "NT AUTHORITY\\LOCAL SERVICE":

                        appPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.LocalService;
                        break;

                    case "NT AUTHORITY\\LOCAL SYSTEM":

                        appPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.LocalSystem;
                        break;

                    case "DefaultAppPoolIdentity":

                        appPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.ApplicationPoolIdentity;
                        break;

                    default:

                        appPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.SpecificUser;
                        appPool.ProcessModel.UserName = data.AppPoolIdentityUsername;
                        appPool.ProcessModel.Password = Tokeniser.Expand(data.AppPoolIdentityPassword, Tokens);
                        break;
                }

                // The site is keyed by ApplicationName, so the application name also serves as the
                // IIS site name.
                var site = serverManager.Sites[data.ApplicationName];

                if (site == null)
                {
                    // A new site gets a random positive ID from a Guid's hash; for example, a hash
                    // of -48213 becomes 48213.
                    var id = Guid.NewGuid().GetHashCode();

                    if (id < 0)
                    {
                        id *= -1; // Ensure a Positive ID.
                    }

                    // The new site element is given its ID and name and added to the collection
                    // before the settings that follow are applied to it.
                    site = serverManager.Sites.CreateElement();
                    site.Id = Convert.ToInt64(id);
                    site.SetAttributeValue("name", data.ApplicationName);
                    serverManager.Sites.Add(site);
                }

                // Auto start is set on both new and existing sites.
                site.ServerAutoStart = true;

                // http: Bind.
                foreach (var binding in data.HttpBindings)
                {
                    // Set Token Values.
                    binding.HostHeader = Tokeniser.Expand(binding.HostHeader, Tokens);
                    binding.IPAddress = Tokeniser.Expand(binding.IPAddress, Tokens);
                    binding.TCPPort = Tokeniser.Expand(binding.TCPPort, Tokens);
                    binding.CertificateThumbprint = Tokeniser.Expand(binding.CertificateThumbprint, Tokens);
                    
                    // configBinding marks a newly created element, so only new bindings are added
                    // to the collection while an existing one is edited in place.
                    var configBinding = false;
                    // A binding matches an existing one when both BindingInformation and protocol
                    // are equal ignoring case. This runs after token expansion, so resolved values
                    // are compared.
                    var configModel = site.Bindings.FirstOrDefault(b => string.Equals(b.BindingInformation, binding.BindingInformation, StringComparison.OrdinalIgnoreCase) && string.Equals(b.Protocol, binding.Protocol.ToString(), StringComparison.OrdinalIgnoreCase));

                    if (configModel == null)
                    {
                        configModel = site.Bindings.CreateElement();
                        configBinding = true;
                    }
                    else if (CompareBinding(binding, configModel))
                    {
                        // An existing binding that CompareBinding finds identical needs no change
                        // and is skipped.
                        continue; 
                    }

                    // A matched but differing http binding gets the same protocol and information
                    // written back; its certificate and SNI settings are not touched.
                    configModel.Protocol = binding.Protocol.ToString();
                    configModel.BindingInformation = binding.BindingInformation;

                    if (configBinding)
                    {
                        site.Bindings.Add(configModel);
                    }
                }

                // https: Bind.
                foreach (var binding in data.HttpsBindings)
                {
                    // Set Token Values.
                    binding.HostHeader = Tokeniser.Expand(binding.HostHeader, Tokens);
                    binding.IPAddress = Tokeniser.Expand(binding.IPAddress, Tokens);
                    binding.TCPPort = Tokeniser.Expand(binding.TCPPort, Tokens);
                    binding.CertificateThumbprint = Tokeniser.Expand(binding.CertificateThumbprint, Tokens);

                    // Matching follows the same rule as the http loop.
                    var configModel = site.Bindings.FirstOrDefault(b => string.Equals(b.BindingInformation, binding.BindingInformation, StringComparison.OrdinalIgnoreCase) && string.Equals(b.Protocol, binding.Protocol.ToString(), StringComparison.OrdinalIgnoreCase));

                    if (configModel != null)
                    {
                        if (CompareBinding(binding, configModel))
                        {
                            continue;
                        }

                        // An https binding that differs, for example in certificate or SNI flag,
                        // is removed and rebuilt rather than edited, so its certificate hash and
                        // sslFlags are written from scratch.
                        site.Bindings.Remove(configModel);
                    }

                    configModel = site.Bindings.CreateElement();
                    configModel.Protocol = binding.Protocol.ToString();
                    configModel.BindingInformation = binding.BindingInformation;
                    // The thumbprint hex string becomes the certificate hash bytes; for example,
                    // AB12 gives 0xAB, 0x12.
                    configModel.CertificateHash = StringToByteArray(binding.CertificateThumbprint);

                    // sslFlags is 1 when SNI is enabled and 0 otherwise, the same two values
                    // CompareBinding checks against.
                    configModel["sslFlags"] = BooleanHelper.GetBoolValue(binding.SniEnabled) ? (1) : (0);

                    site.Bindings.Add(configModel);
                }

                // / App.
                var application = site.Applications["/"];

                // The root application is created when missing and is assigned to the pool
                // configured above on every run.
                if (application == null)
                {
                    application = site.Applications.CreateElement();
                    application.Path = "/";
                    site.Applications.Add(application);
                }

                application.ApplicationPoolName = data.AppPoolName;

                // / Dir.
                var virtualDirectory = application.VirtualDirectories["/"];

                // The root virtual directory is created when missing and always pointed at
                // verifyPath, so a WebAppPath makes that subfolder the site's content root.
                if (virtualDirectory == null)
                {
                    virtualDirectory = application.VirtualDirectories.CreateElement();
                    virtualDirectory.Path = "/";
                    application.VirtualDirectories.Add(virtualDirectory);
                }

                virtualDirectory.PhysicalPath = verifyPath;

                // The authentication sections are read from applicationHost.config with the site
                // name as location path, so the enabled flags apply to this site only.
                var depConfig = serverManager.GetApplicationHostConfiguration();

                var anonymousAuthentication = depConfig.GetSection("system.webServer/security/authentication/anonymousAuthentication", data.ApplicationName);
                anonymousAuthentication["enabled"] = BooleanHelper.GetBoolValue(data.AnonymousAuthentication);

                var windowsAuthentication = depConfig.GetSection("system.webServer/security/authentication/windowsAuthentication", data.ApplicationName);
                windowsAuthentication["enabled"] = BooleanHelper.GetBoolValue(data.WindowsAuthentication);

                // Save Changes.
                serverManager.CommitChanges();

                // Start
                if (appPool.State == Microsoft.Web.Administration.ObjectState.Stopped)
                {
                    // The pool is started after the commit, and only when it reports Stopped.
                    appPool.Start();
                }
            }

            return StepExecuteResult.Success;
        }

        #region Transform Methods

        /// <summary>
        /// Serializes the step data to an indented XML Command element. Scalar fields become
        /// attributes, followed by MachineKey, Bindings, AppSettings and ConnectionStrings
        /// children, in that order.
        /// </summary>
        public override string TransformMessage(IISAppInstallStepHandlerData message)
        {
            using (var s = new MemoryStream())
            {
                // No declaration is written, so the output starts directly at the Command element.
                var xw = new XmlTextWriter(s, new System.Text.UTF8Encoding());
                xw.Formatting = Formatting.Indented;
                xw.WriteStartElement("Command");
                
                xw.WriteAttributeString("ApplicationName", message.ApplicationName);
                xw.WriteAttributeString("PhysicalPath", message.PhysicalPath);
                xw.WriteAttributeString("WebAppPath", message.WebAppPath);
                xw.WriteAttributeString("CopyFilesFrom", message.CopyFilesFrom);
                xw.WriteAttributeString("CopyWebConfigFrom", message.CopyWebConfigFrom);
                xw.WriteAttributeString("AppPoolName", message.AppPoolName);
                xw.WriteAttributeString("AppPoolIdentity", message.AppPoolIdentity);
                xw.WriteAttributeString("AppPoolIdentityUsername", message.AppPoolIdentityUsername);
                // The pool password is encrypted before storage; the reading overload passes the
                // stored text through SecurityService.GetEncryptedString.
                xw.WriteAttributeString("AppPoolIdentityPassword", SecurityService.EncryptString(message.AppPoolIdentityPassword));
                xw.WriteAttributeString("ManagedRuntimeVersion", message.ManagedRuntimeVersion);
                xw.WriteAttributeString("LoadUserProfile", message.LoadUserProfile);
                xw.WriteAttributeString("Enable32BitAppOnWin64", message.Enable32BitAppOnWin64);
                xw.WriteAttributeString("AnonymousAuthentication", message.AnonymousAuthentication);
                xw.WriteAttributeString("WindowsAuthentication", message.WindowsAuthentication);

                // MachineKey.
                xw.WriteStartElement("MachineKey");
                // Machine key values are stored as plain attributes, unlike the password.
                xw.WriteAttributeString("Decryption", message.Decryption);
                xw.WriteAttributeString("DecryptionKey", message.DecryptionKey);
                xw.WriteAttributeString("Validation", message.Validation);
                xw.WriteAttributeString("ValidationKey", message.ValidationKey);
                xw.WriteEndElement();

                // Bindings.
                xw.WriteStartElement("Bindings");

                foreach (var binding in message.HttpBindings)
                {
                    // Bindings with no port are left out of the message.
                    if (!string.IsNullOrEmpty(binding.TCPPort))
                    {
                        xw.WriteStartElement("Binding");
                        // The protocol written comes from the list the binding sits in, not from
                        // the binding's own Protocol, so reading it back puts the binding in the
                        // same list.
                        xw.WriteAttributeString("Protocol", IISAppInstallBindingProtocol.HTTP.ToString());
                        xw.WriteAttributeString("IPAddress", binding.IPAddress);
                        xw.WriteAttributeString("TCPPort", binding.TCPPort);
                        xw.WriteAttributeString("HostHeader", binding.HostHeader);
                        xw.WriteEndElement();
                    }
                }

                foreach (var binding in message.HttpsBindings)
                {
                    if (!string.IsNullOrEmpty(binding.TCPPort))
                    {
                        xw.WriteStartElement("Binding");
                        xw.WriteAttributeString("Protocol", IISAppInstallBindingProtocol.HTTPS.ToString());
                        xw.WriteAttributeString("IPAddress", binding.IPAddress);
                        xw.WriteAttributeString("TCPPort", binding.TCPPort);
                        xw.WriteAttributeString("HostHeader", binding.HostHeader);
                        // Only https bindings carry the certificate thumbprint and SNI flag.
                        xw.WriteAttributeString("CertificateThumbprint", binding.CertificateThumbprint);
                        xw.WriteAttributeString("SniEnabled", binding.SniEnabled);
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();

                // AppSettings / ConnectionStrings.
                xw.WriteStartElement("AppSettings");

                foreach (var appSetting in message.AppSettings)
                {
                    // App settings and connection strings without a name are left out.
                    if (!string.IsNullOrEmpty(appSetting.Name))
                    {
                        xw.WriteStartElement("AppSetting");
                        xw.WriteAttributeString("Name", appSetting.Name);
                        xw.WriteAttributeString("Value", appSetting.Value);
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();

                xw.WriteStartElement("ConnectionStrings");

                foreach (var connectionString in message.ConnectionStrings)
                {
                    if (!string.IsNullOrEmpty(connectionString.Name))
                    {
                        xw.WriteStartElement("ConnectionString");
                        xw.WriteAttributeString("Name", connectionString.Name);
                        xw.WriteAttributeString("Provider", connectionString.Provider);
                        xw.WriteAttributeString("ConnectionString", connectionString.ConnectionString);
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();

                xw.WriteEndElement();
                // The writer is flushed and the stream rewound, so the reader sees every written
                // byte from the start.
                xw.Flush();
                s.Seek(0, SeekOrigin.Begin);

                using (var sr = new StreamReader(s, new System.Text.UTF8Encoding()))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Parses a message written by the other overload into new step data; a null or empty
        /// message returns the object exactly as its constructor sets it up.
        /// </summary>
        public override IISAppInstallStepHandlerData TransformMessage(string message)
        {
            var result = new IISAppInstallStepHandlerData();

            if (!string.IsNullOrEmpty(message))
            {
                // The lists are cleared so that only entries from the message end up in the
                // result.
                result.HttpBindings.Clear();
                result.HttpsBindings.Clear();
                result.AppSettings.Clear();
                result.ConnectionStrings.Clear();

                using (var sr = new StringReader(message))
                {
                    var xr = new XmlTextReader(sr);

                    // Elements are recognized by name, ignoring case, wherever they sit in the
                    // tree; nesting is not checked.
                    while (xr.Read())
                    {
                        if (xr.NodeType == XmlNodeType.Element)
                        {
                            if (xr.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                            {
                                result.ApplicationName = xr.GetAttributeVal<string>("ApplicationName");
                                result.PhysicalPath = xr.GetAttributeVal<string>("PhysicalPath");
                                result.WebAppPath = xr.GetAttributeVal<string>("WebAppPath");
                                result.CopyFilesFrom = xr.GetAttributeVal<string>("CopyFilesFrom");
                                result.CopyWebConfigFrom = xr.GetAttributeVal<string>("CopyWebConfigFrom");
                                result.AppPoolName = xr.GetAttributeVal<string>("AppPoolName");
                                // The second argument supplies the fallback value: identity
                                // DefaultAppPoolIdentity, LoadUserProfile false, 32-bit apps on,
                                // anonymous authentication on and Windows authentication off.
                                result.AppPoolIdentity = xr.GetAttributeVal<string>("AppPoolIdentity", "DefaultAppPoolIdentity");
                                result.AppPoolIdentityUsername = xr.GetAttributeVal<string>("AppPoolIdentityUsername");
                                result.AppPoolIdentityPassword = SecurityService.GetEncryptedString(xr.GetAttributeVal<string>("AppPoolIdentityPassword"));
                                result.ManagedRuntimeVersion = xr.GetAttributeVal<string>("ManagedRuntimeVersion");
                                // Booleans are read as bool and stored back as strings through
                                // BooleanHelper.
                                result.LoadUserProfile = BooleanHelper.GetBoolString(xr.GetAttributeVal<bool>("LoadUserProfile", false));
                                result.Enable32BitAppOnWin64 = BooleanHelper.GetBoolString(xr.GetAttributeVal<bool>("Enable32BitAppOnWin64", true));
                                result.AnonymousAuthentication = BooleanHelper.GetBoolString(xr.GetAttributeVal<bool>("AnonymousAuthentication", true));
                                result.WindowsAuthentication = BooleanHelper.GetBoolString(xr.GetAttributeVal<bool>("WindowsAuthentication", false));
                            }

                            if (xr.Name.Equals("MachineKey", StringComparison.OrdinalIgnoreCase))
                            {
                                result.Decryption = xr.GetAttributeVal<string>("Decryption");
                                result.DecryptionKey = xr.GetAttributeVal<string>("DecryptionKey");
                                result.Validation = xr.GetAttributeVal<string>("Validation");
                                result.ValidationKey = xr.GetAttributeVal<string>("ValidationKey");
                            }

                            if (xr.Name.Equals("Binding", StringComparison.OrdinalIgnoreCase))
                            {
                                // Protocol is parsed ignoring case; the IP address falls back to *
                                // and SNI to enabled.
                                var binding = new IISAppInstallBinding()
                                {
                                    Protocol = (IISAppInstallBindingProtocol)Enum.Parse(typeof(IISAppInstallBindingProtocol), xr.GetAttributeVal<string>("Protocol"), true),
                                    IPAddress = xr.GetAttributeVal<string>("IPAddress", "*"),
                                    TCPPort = xr.GetAttributeVal<string>("TCPPort"),
                                    HostHeader = xr.GetAttributeVal<string>("HostHeader"),
                                    CertificateThumbprint = xr.GetAttributeVal<string>("CertificateThumbprint"),
                                    SniEnabled = BooleanHelper.GetBoolString(xr.GetAttributeVal<bool>("SniEnabled", true))
                                };

                                // Any protocol other than HTTP goes to the https list.
                                if (binding.Protocol == IISAppInstallBindingProtocol.HTTP)
                                {
                                    result.HttpBindings.Add(binding);
                                }
                                else
                                {
                                    result.HttpsBindings.Add(binding);
                                }
                            }

                            if (xr.Name.Equals("AppSetting", StringComparison.OrdinalIgnoreCase))
                            {
                                result.AppSettings.Add(new IISAppInstallAppSetting()
                                {
                                    Name = xr.GetAttributeVal<string>("Name"),
                                    Value = xr.GetAttributeVal<string>("Value")
                                });
                            }

                            if (xr.Name.Equals("ConnectionString", StringComparison.OrdinalIgnoreCase))
                            {
                                result.ConnectionStrings.Add(new IISAppInstallConnectionString()
                                {
                                    Name = xr.GetAttributeVal<string>("Name"),
                                    Provider = xr.GetAttributeVal<string>("Provider"),
                                    ConnectionString = xr.GetAttributeVal<string>("ConnectionString")
                                });
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Copies a folder tree. A target folder is created only when its source level holds files,
        /// so an empty source subfolder yields no target folder unless a descendant has files.
        /// Subfolders are still visited when a level has no files.
        /// </summary>
        private void RecursiveFileCopy(string fromFileName, string toFileName, bool overwrite, bool recursive)
        {
            var fromDirectoryInfo = new DirectoryInfo(fromFileName);
            var toDirectoryInfo = new DirectoryInfo(toFileName);

            var files = fromDirectoryInfo.GetFiles();

            if (files.Length > 0)
            {
                if (!Directory.Exists(toDirectoryInfo.FullName))
                {
                    Directory.CreateDirectory(toDirectoryInfo.FullName);
                }

                foreach (var fileInfo in files)
                {
                    // Files keep their names; existing target files are replaced when overwrite is
                    // true.
                    File.Copy(fileInfo.FullName, Path.Combine(toDirectoryInfo.FullName, fileInfo.Name), overwrite);
                }
            }

            if (recursive)
            {
                foreach (var subDirectoryInfo in fromDirectoryInfo.GetDirectories())
                {
                    RecursiveFileCopy(subDirectoryInfo.FullName, Path.Combine(toDirectoryInfo.FullName, subDirectoryInfo.Name), overwrite, recursive);
                }
            }
        }

        /// <summary>
        /// Updates the value attribute of the add element whose key matches, or appends a new add
        /// element with key and value when none does.
        /// </summary>
        private void AppendAppSetting(XmlNode appSettingsNode, string key, string value)
        {
            var existingNode = appSettingsNode.SelectSingleNode(string.Format("add[@key='{0}']", key));

            if (existingNode != null)
            {
                existingNode.Attributes["value"].InnerText = value;
                return;
            }

            var appSettingAdd = appSettingsNode.OwnerDocument.CreateElement("add");
            var appSettingKey = appSettingsNode.OwnerDocument.CreateAttribute("key");
            appSettingKey.Value = key;
            var appSettingValue = appSettingsNode.OwnerDocument.CreateAttribute("value");
            appSettingValue.Value = value;
            appSettingAdd.Attributes.Append(appSettingKey);
            appSettingAdd.Attributes.Append(appSettingValue);
            appSettingsNode.AppendChild(appSettingAdd);
        }

        /// <summary>
        /// Uses the same update-or-append rule keyed on name. For an existing entry, providerName
        /// is added if absent and set only when a non-blank provider is given, so a blank provider
        /// leaves any existing one in place.
        /// </summary>
        private void AppendConnectionString(XmlNode connectionStringsNode, string name, string provider, string connectionString)
        {
            var existingNode = connectionStringsNode.SelectSingleNode(string.Format("add[@name='{0}']", name));

            if (existingNode != null)
            {
                if (!string.IsNullOrWhiteSpace(provider))
                {
                    if (existingNode.Attributes["providerName"] == null)
                    {
                        existingNode.Attributes.Append(connectionStringsNode.OwnerDocument.CreateAttribute("providerName"));
                    }

                    existingNode.Attributes["providerName"].InnerText = provider;
                }

                existingNode.Attributes["connectionString"].InnerText = connectionString;
                return;
            }

            var connectionStringAdd = connectionStringsNode.OwnerDocument.CreateElement("add");
            var connectionStringName = connectionStringsNode.OwnerDocument.CreateAttribute("name");
            connectionStringName.Value = name;
            connectionStringAdd.Attributes.Append(connectionStringName);

            if (!string.IsNullOrWhiteSpace(provider))
            {
                var connectionStringProvider = connectionStringsNode.OwnerDocument.CreateAttribute("providerName");
                connectionStringProvider.Value = provider;
                connectionStringAdd.Attributes.Append(connectionStringProvider);
            }

            var connectionStringValue = connectionStringsNode.OwnerDocument.CreateAttribute("connectionString");
            connectionStringValue.Value = connectionString;
            connectionStringAdd.Attributes.Append(connectionStringValue);

            connectionStringsNode.AppendChild(connectionStringAdd);
        }
        
        /// <summary>
        /// Renders bytes as uppercase hex, two digits per byte; for example, {0xAB, 0x0C} gives
        /// AB0C. Null yields null and an empty array an empty string.
        /// </summary>
        private string ToArrayString(byte[] value)
        {
            return value?.Aggregate(string.Empty, (current, b) => current + b.ToString("X2"));
        }

        /// <summary>
        /// Reads the hex string two characters at a time from even offsets; for example, 0A1B gives
        /// {0x0A, 0x1B}.
        /// </summary>
        private byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Returns true only when protocol, binding information, certificate thumbprint and SNI
        /// flag all match the IIS binding. Text comparisons ignore case, so a lowercase thumbprint
        /// matches the uppercase hex of the stored hash.
        /// </summary>
        private bool CompareBinding(IISAppInstallBinding toBinding, Microsoft.Web.Administration.Binding fromBinding)
        {
            // A null on either side counts as a mismatch, so the caller treats the binding as
            // needing an update.
            if (toBinding == null || fromBinding == null)
            {
                return false;
            }

            if (!string.Equals(toBinding.Protocol.ToString(), fromBinding.Protocol, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.Equals(toBinding.BindingInformation, fromBinding.BindingInformation, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.Equals(toBinding.CertificateThumbprint, ToArrayString(fromBinding.CertificateHash), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // The SNI flag is compared as the text 1 or 0 against sslFlags, so any other flag
            // value counts as different.
            if (!string.Equals(BooleanHelper.GetBoolValue(toBinding.SniEnabled) ? "1" : "0", fromBinding["sslFlags"]?.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
