// Stand-in for Microsoft.Web.Administration (the IIS configuration API). No package registry
// serves it and IIS cannot run on this machine, so ServerManager keeps the sites and application
// pools the callers create in an XML file shaped like IIS's applicationHost.config
// (APPLICATIONHOST_CONFIG names the file; default <temp>/inetsrv/applicationHost.config).
// Only the members the Ouvvi installer and the IIS app install step call are here; no web server is started.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    /// <summary>
    /// An element of the configuration: its attributes by name.
    /// </summary>
    public class ConfigurationElement
    {
        internal readonly Dictionary<string, object> Attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }

        public object GetAttributeValue(string attributeName)
        {
            object value;
            return Attributes.TryGetValue(attributeName, out value) ? value : null;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Attributes[attributeName] = value;
        }

        internal string GetString(string name)
        {
            return GetAttributeValue(name) as string;
        }

        internal void WriteAttributes(XElement element)
        {
            foreach (var attribute in Attributes)
            {
                if (attribute.Value != null)
                    element.SetAttributeValue(attribute.Key, Convert.ToString(attribute.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        internal void ReadAttributes(XElement element)
        {
            foreach (var attribute in element.Attributes())
                Attributes[attribute.Name.LocalName] = attribute.Value;
        }
    }

    public class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement, new()
    {
        internal readonly List<T> Items = new List<T>();

        public int Count => Items.Count;

        public T this[int index] => Items[index];

        public T CreateElement()
        {
            return new T();
        }

        public T Add(T element)
        {
            Items.Add(element);
            return element;
        }

        public void Remove(T element)
        {
            Items.Remove(element);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        public string Path { get { return GetString("path"); } set { this["path"] = value; } }

        public string PhysicalPath { get { return GetString("physicalPath"); } set { this["physicalPath"] = value; } }
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        /// <summary>
        /// The virtual directory with this path, or null.
        /// </summary>
        public VirtualDirectory this[string path] => Items.FirstOrDefault(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
    }

    public class Application : ConfigurationElement
    {
        public string Path { get { return GetString("path"); } set { this["path"] = value; } }

        public string ApplicationPoolName { get { return GetString("applicationPool"); } set { this["applicationPool"] = value; } }

        public VirtualDirectoryCollection VirtualDirectories { get; } = new VirtualDirectoryCollection();
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        /// <summary>
        /// The application with this path, or null.
        /// </summary>
        public Application this[string path] => Items.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase));
    }

    public class Binding : ConfigurationElement
    {
        public string Protocol { get { return GetString("protocol"); } set { this["protocol"] = value; } }

        /// <summary>
        /// "address:port:host", e.g. "*:8080:localhost".
        /// </summary>
        public string BindingInformation { get { return GetString("bindingInformation"); } set { this["bindingInformation"] = value; } }

        public string Host => (BindingInformation ?? "::").Split(':')[2];

        /// <summary>
        /// The hash of the server certificate of an https binding; kept as hex in the
        /// certificateHash attribute.
        /// </summary>
        public byte[] CertificateHash
        {
            get
            {
                var hex = GetString("certificateHash");
                if (string.IsNullOrEmpty(hex))
                    return null;
                var hash = new byte[hex.Length / 2];
                for (var i = 0; i < hash.Length; i++)
                    hash[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                return hash;
            }
            set { this["certificateHash"] = value == null ? null : BitConverter.ToString(value).Replace("-", ""); }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                var parts = (BindingInformation ?? "*:0:").Split(':');
                var address = parts[0] == "*" || parts[0].Length == 0 ? IPAddress.Any : IPAddress.Parse(parts[0]);
                return new IPEndPoint(address, int.Parse(parts[1]));
            }
        }
    }

    public class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
    }

    public class Site : ConfigurationElement
    {
        public string Name { get { return GetString("name"); } set { this["name"] = value; } }

        public long Id { get { return Convert.ToInt64(GetAttributeValue("id") ?? 0L); } set { this["id"] = value; } }

        public bool ServerAutoStart { get { return Convert.ToBoolean(GetAttributeValue("serverAutoStart") ?? false); } set { this["serverAutoStart"] = value; } }

        public ApplicationCollection Applications { get; } = new ApplicationCollection();

        public BindingCollection Bindings { get; } = new BindingCollection();
    }

    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        /// <summary>
        /// The site with this name, or null.
        /// </summary>
        public Site this[string name] => Items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        public bool LoadUserProfile { get { return Convert.ToBoolean(GetAttributeValue("loadUserProfile") ?? false); } set { this["loadUserProfile"] = value; } }

        public ProcessModelIdentityType IdentityType
        {
            get { var value = GetString("identityType") ?? Convert.ToString(GetAttributeValue("identityType")); return string.IsNullOrEmpty(value) ? ProcessModelIdentityType.ApplicationPoolIdentity : (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), value); }
            set { this["identityType"] = value.ToString(); }
        }

        public string UserName { get { return GetString("userName"); } set { this["userName"] = value; } }

        public string Password { get { return GetString("password"); } set { this["password"] = value; } }
    }

    public class ApplicationPool : ConfigurationElement
    {
        public string Name { get { return GetString("name"); } set { this["name"] = value; } }

        public string ManagedRuntimeVersion { get { return GetString("managedRuntimeVersion"); } set { this["managedRuntimeVersion"] = value; } }

        public bool Enable32BitAppOnWin64 { get { return Convert.ToBoolean(GetAttributeValue("enable32BitAppOnWin64") ?? false); } set { this["enable32BitAppOnWin64"] = value; } }

        public bool AutoStart { get { return Convert.ToBoolean(GetAttributeValue("autoStart") ?? true); } set { this["autoStart"] = value; } }

        public ApplicationPoolProcessModel ProcessModel { get; } = new ApplicationPoolProcessModel();

        /// <summary>
        /// The pool's run state; there is no worker process here, so Start and Stop change it at
        /// once, and (like IIS) without CommitChanges.
        /// </summary>
        public ObjectState State
        {
            get { var value = GetString("state"); return string.IsNullOrEmpty(value) ? ObjectState.Started : (ObjectState)Enum.Parse(typeof(ObjectState), value); }
            private set { this["state"] = value.ToString(); ServerManager.SavePoolState(this); }
        }

        public ObjectState Start()
        {
            State = ObjectState.Started;
            return State;
        }

        public ObjectState Stop()
        {
            State = ObjectState.Stopped;
            return State;
        }
    }

    public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        /// <summary>
        /// The pool with this name, or null.
        /// </summary>
        public ApplicationPool this[string name] => Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public ApplicationPool Add(string name)
        {
            return Add(new ApplicationPool { Name = name });
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal string SectionPath { get; set; }

        internal string Location { get; set; }
    }

    /// <summary>
    /// The applicationHost configuration: sections by path and location.
    /// </summary>
    public class Configuration
    {
        internal readonly List<ConfigurationSection> Sections = new List<ConfigurationSection>();

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            var section = Sections.FirstOrDefault(s => s.SectionPath == sectionPath && s.Location == locationPath);
            if (section == null)
            {
                section = new ConfigurationSection { SectionPath = sectionPath, Location = locationPath };
                Sections.Add(section);
            }
            return section;
        }
    }

    public sealed class ServerManager : IDisposable
    {
        private readonly Configuration applicationHost = new Configuration();

        public SiteCollection Sites { get; } = new SiteCollection();

        public ApplicationPoolCollection ApplicationPools { get; } = new ApplicationPoolCollection();

        public static string ApplicationHostConfigPath => Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "inetsrv", "applicationHost.config");

        public ServerManager()
        {
            if (File.Exists(ApplicationHostConfigPath))
                Load(XDocument.Load(ApplicationHostConfigPath).Root);
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return applicationHost;
        }

        public void CommitChanges()
        {
            var directory = System.IO.Path.GetDirectoryName(ApplicationHostConfigPath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            var pools = new XElement("applicationPools");
            foreach (var pool in ApplicationPools)
            {
                var add = new XElement("add");
                pool.WriteAttributes(add);
                var processModel = new XElement("processModel");
                pool.ProcessModel.WriteAttributes(processModel);
                add.Add(processModel);
                pools.Add(add);
            }

            var sites = new XElement("sites");
            foreach (var site in Sites)
            {
                var siteElement = new XElement("site");
                site.WriteAttributes(siteElement);
                foreach (var application in site.Applications)
                {
                    var applicationElement = new XElement("application");
                    application.WriteAttributes(applicationElement);
                    foreach (var directoryElement in application.VirtualDirectories)
                    {
                        var virtualDirectory = new XElement("virtualDirectory");
                        directoryElement.WriteAttributes(virtualDirectory);
                        applicationElement.Add(virtualDirectory);
                    }
                    siteElement.Add(applicationElement);
                }
                var bindings = new XElement("bindings");
                foreach (var binding in site.Bindings)
                {
                    var bindingElement = new XElement("binding");
                    binding.WriteAttributes(bindingElement);
                    bindings.Add(bindingElement);
                }
                siteElement.Add(bindings);
                sites.Add(siteElement);
            }

            var locations = new List<XElement>();
            foreach (var section in applicationHost.Sections)
            {
                var sectionElement = new XElement("section", new XAttribute("path", section.SectionPath));
                section.WriteAttributes(sectionElement);
                locations.Add(new XElement("location", new XAttribute("path", section.Location ?? ""), sectionElement));
            }

            new XDocument(new XElement("configuration", new XElement("system.applicationHost", pools, sites), locations)).Save(ApplicationHostConfigPath);
        }

        private void Load(XElement root)
        {
            var host = root.Element("system.applicationHost");
            if (host != null)
            {
                foreach (var add in host.Elements("applicationPools").Elements("add"))
                {
                    var pool = new ApplicationPool();
                    pool.ReadAttributes(add);
                    var processModel = add.Element("processModel");
                    if (processModel != null)
                        pool.ProcessModel.ReadAttributes(processModel);
                    ApplicationPools.Add(pool);
                }

                foreach (var siteElement in host.Elements("sites").Elements("site"))
                {
                    var site = new Site();
                    site.ReadAttributes(siteElement);
                    foreach (var applicationElement in siteElement.Elements("application"))
                    {
                        var application = new Application();
                        application.ReadAttributes(applicationElement);
                        foreach (var directoryElement in applicationElement.Elements("virtualDirectory"))
                        {
                            var virtualDirectory = new VirtualDirectory();
                            virtualDirectory.ReadAttributes(directoryElement);
                            application.VirtualDirectories.Add(virtualDirectory);
                        }
                        site.Applications.Add(application);
                    }
                    foreach (var bindingElement in siteElement.Elements("bindings").Elements("binding"))
                    {
                        var binding = new Binding();
                        binding.ReadAttributes(bindingElement);
                        site.Bindings.Add(binding);
                    }
                    Sites.Add(site);
                }
            }

            foreach (var location in root.Elements("location"))
            {
                foreach (var sectionElement in location.Elements("section"))
                {
                    var section = applicationHost.GetSection((string)sectionElement.Attribute("path"), (string)location.Attribute("path"));
                    section.ReadAttributes(sectionElement);
                    section.Attributes.Remove("path");
                }
            }
        }

        internal static void SavePoolState(ApplicationPool pool)
        {
            if (!File.Exists(ApplicationHostConfigPath))
                return;

            var document = XDocument.Load(ApplicationHostConfigPath);
            var add = document.Root.Elements("system.applicationHost").Elements("applicationPools").Elements("add").FirstOrDefault(e => string.Equals((string)e.Attribute("name"), pool.Name, StringComparison.OrdinalIgnoreCase));
            if (add != null)
            {
                add.SetAttributeValue("state", pool.GetString("state"));
                document.Save(ApplicationHostConfigPath);
            }
        }

        public void Dispose()
        {
        }
    }
}
