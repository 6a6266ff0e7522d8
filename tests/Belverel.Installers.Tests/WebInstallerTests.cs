using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Belverel.Console.Web.Installer;
using Belverel.Console.Web.Installer.Configuration;
using Belverel.Console.Web.Installer.Install;
using Belverel.Console.Web.Installer.Update;
using Microsoft.Web.Administration;
using Xunit;

namespace Belverel.Installers.Tests
{
    /// <summary>
    /// A Data Sync folder with the Ouvvi web and agent files in a temp folder, tenants beside it,
    /// and the IIS stand-in's applicationHost.config there too.
    /// </summary>
    public class WebInstallerTests
    {
        private readonly string root = TestUtil.NewTempFolder();
        private readonly EnvironmentConfiguration environment;
        private readonly List<string> log = new List<string>();

        public WebInstallerTests()
        {
            Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", Path.Combine(root, "applicationHost.config"));
            var dataSync = Path.Combine(root, "DataSync");
            TestUtil.CopyFolder(Path.Combine(TestUtil.DataFolder, "Ouvvi"), Path.Combine(dataSync, "Ouvvi"));
            // Any managed assembly stands for the installed Data Sync and Ouvvi libraries: the
            // installer only reads their versions (13.0 here).
            var library = typeof(Newtonsoft.Json.JsonConvert).Assembly.Location;
            File.Copy(library, Path.Combine(dataSync, "Belverel.DataSync.Core.dll"));
            Directory.CreateDirectory(Path.Combine(dataSync, "Ouvvi", "Web", "bin"));
            File.Copy(library, Path.Combine(dataSync, "Ouvvi", "Web", "bin", "Belverel.Console.Library.dll"));
            environment = new EnvironmentConfiguration { DataSyncPath = dataSync };
        }

        private TenantConfiguration Tenant(string name) => new TenantConfiguration
        {
            Name = name,
            Path = Path.Combine(root, "Tenants"),
            MessageSignatureKey = "signature-key",
            AuthMode = AuthMode.Windows,
            WebConfiguration = new WebConfiguration { Name = "Ouvvi" + name, Port = 8123, Username = "ApplicationPoolIdentity" },
            DatabaseConfiguration = new DatabaseConfiguration { ServerName = "127.0.0.1,1", DatabaseName = "Ouvvi" + name, Username = "sa", Password = "x", TrustServerCertificate = true }
        };

        private void Log(InstallStageLogSeverity severity, string category, string message) => log.Add(severity + ":" + category);

        private static XmlDocument Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        [Fact]
        public void InstallTenant_RunsStagesInOrder_AndRollsBackWhenSqlServerIsAbsent()
        {
            var tenant = Tenant("T1");

            var result = InstallerSetup.GetInstaller(environment, tenant, Log).Install();

            Assert.False(result);
            var order = new[] { "Information:Install.Start", "Information:InstallFiles.Install", "Information:InstallIISApp.Install", "Information:ConfigureIISApp.Install", "Information:ConfigureDatabase.Install" };
            Assert.Equal(order.Take(4), log.Where(order.Contains).Distinct());
            Assert.Contains("Error:Error.InstallDatabaseStage", log);
            // The rollback walks back: the IIS site and the copied files are gone again.
            Assert.Contains("Information:InstallIISApp.UnInstall", log);
            Assert.False(Directory.Exists(tenant.TenantPath));
            Assert.Empty(new ServerManager().Sites);
        }

        [Fact]
        public void ConfigStages_EditWebConfigAndAgentConfig()
        {
            var tenant = Tenant("T2");
            var installer = new Installer();
            var first = new FirstStage(Log);
            var files = new InstallFilesStage(first, Log) { SourceFolder = Path.Combine(environment.DataSyncPath, "Ouvvi"), TargetFolder = tenant.TenantPath };
            var web = new ConfigureIISAppStage(files, Log) { TargetFolder = tenant.WebPath, MessageSignatureKey = tenant.MessageSignatureKey, DataSyncFileVersion = new Version(6, 1, 2, 3), AuthMode = AuthMode.Forms };
            var database = new ConfigureDatabaseStage(web, Log) { TargetFolder = tenant.TenantPath, ConnectionString = tenant.DatabaseConfiguration.GetConnectionString() };
            var service = new ConfigureServiceStage(database, Log) { TargetFolder = tenant.ServicePath, MessageSignatureKey = tenant.MessageSignatureKey, DataSyncFileVersion = new Version(6, 1, 2, 3), ServiceLocation = "http://127.0.0.1:8123/", AgentName = "Agent" };
            installer.InstallStages.AddRange(new InstallStage[] { first, files, web, database, service });

            Assert.True(installer.Install());

            var webConfig = Load(Path.Combine(tenant.WebPath, "Web.config"));
            Assert.Equal("signature-key", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='MessageSignatureKey']/@value").Value);
            Assert.Equal(8, webConfig.SelectSingleNode("/configuration/appSettings/add[@key='AppID']/@value").Value.Length);
            Assert.Equal("~/account", webConfig.SelectSingleNode("/configuration/system.web/authentication[@mode='Forms']/forms/@loginUrl").Value);
            Assert.Contains("Initial Catalog=OuvviT2", webConfig.SelectSingleNode("/configuration/connectionStrings/add[@name='DefaultConnection']/@connectionString").Value);
            var ns = new XmlNamespaceManager(webConfig.NameTable);
            ns.AddNamespace("b", "urn:schemas-microsoft-com:asm.v1");
            Assert.Equal("6.1.2.3", webConfig.SelectSingleNode("//b:bindingRedirect/@newVersion", ns).Value);
            var agentConfig = Load(Path.Combine(tenant.ServicePath, "Belverel.Console.Service32.exe.config"));
            Assert.Equal("http://127.0.0.1:8123/", agentConfig.SelectSingleNode("/configuration/appSettings/add[@key='OuvviServiceUrl']/@value").Value);
            Assert.Equal("Agent", agentConfig.SelectSingleNode("/configuration/appSettings/add[@key='AgentName']/@value").Value);
        }

        [Fact]
        public void ConfigStages_ConfigsWithoutAppIDOrBindingRedirect_AreUpdated()
        {
            var web = Path.Combine(root, "web");
            Directory.CreateDirectory(web);
            File.WriteAllText(Path.Combine(web, "Web.config"), File.ReadAllText(Path.Combine(TestUtil.DataFolder, "Ouvvi", "Web", "Web.config")).Replace("<add key=\"AppID\" value=\"\" />", "")
                .Replace("<bindingRedirect oldVersion=\"0.0.0.0-1.0.0.0\" newVersion=\"1.0.0.0\" />", ""));
            var stage = new ConfigureIISAppStage(null, Log) { TargetFolder = web, MessageSignatureKey = "k", DataSyncFileVersion = new Version(6, 0, 0, 0), AuthMode = AuthMode.Windows };

            Assert.True(new Installer().Install(stage));

            var webConfig = Load(Path.Combine(web, "Web.config"));
            Assert.Equal(8, webConfig.SelectSingleNode("/configuration/appSettings/add[@key='AppID']/@value").Value.Length);
            Assert.Equal("Windows", webConfig.SelectSingleNode("/configuration/system.web/authentication/@mode").Value);

            // The agent's config stage, on a config without a binding redirect, goes on likewise.
            File.WriteAllText(Path.Combine(web, "Belverel.Console.Service.exe.config"), File.ReadAllText(Path.Combine(TestUtil.DataFolder, "Ouvvi", "Service", "Belverel.Console.Service.exe.config"))
                .Replace("<bindingRedirect oldVersion=\"0.0.0.0-1.0.0.0\" newVersion=\"1.0.0.0\" />", ""));
            Assert.True(new Installer().Install(new ConfigureServiceStage(null, Log) { TargetFolder = web, MessageSignatureKey = "k", DataSyncFileVersion = new Version(6, 0, 0, 0), ServiceLocation = "http://127.0.0.1:8123/", AgentName = "Agent" }));
        }

        /// <summary>
        /// An installed tenant without its database: its files and its IIS site.
        /// </summary>
        private void InstallFilesAndSite(TenantConfiguration tenant)
        {
            var installer = new Installer();
            var first = new FirstStage(Log);
            var files = new InstallFilesStage(first, Log) { SourceFolder = Path.Combine(environment.DataSyncPath, "Ouvvi"), TargetFolder = tenant.TenantPath };
            var iis = new InstallIISAppStage(files, Log) { Name = tenant.WebConfiguration.Name, TCPPort = 8123, WebFolder = tenant.WebPath, AppPoolUsername = "ApplicationPoolIdentity", AuthMode = AuthMode.Windows };
            installer.InstallStages.AddRange(new InstallStage[] { first, files, iis });
            Assert.True(installer.Install());
        }

        [Fact]
        public void UpdateTenant_CopiesNewFiles_KeepsWebConfig_AndRestartsAppPool()
        {
            var tenant = Tenant("T3");
            InstallFilesAndSite(tenant);
            File.WriteAllText(Path.Combine(tenant.WebPath, "Web.config"), File.ReadAllText(Path.Combine(tenant.WebPath, "Web.config")).Replace("key=\"AppID\" value=\"\"", "key=\"AppID\" value=\"kept\"").Replace(" targetFramework=\"4.6.2\"", ""));
            File.WriteAllText(Path.Combine(environment.DataSyncPath, "Ouvvi", "Web", "new.js"), "new");

            var update = UpdateSetup.GetUpdateInstaller(environment, tenant, tenant.WebConfiguration, null, tenant.DatabaseConfiguration, Log);

            Assert.True(update.Install());
            Assert.True(File.Exists(Path.Combine(tenant.WebPath, "new.js")));
            var webConfig = Load(Path.Combine(tenant.WebPath, "Web.config"));
            Assert.Equal("kept", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='AppID']/@value").Value);
            Assert.Equal("4.8", webConfig.SelectSingleNode("/configuration/system.web/httpRuntime/@targetFramework").Value);
            Assert.Equal("4.8", webConfig.SelectSingleNode("/configuration/system.web/compilation/@targetFramework").Value);
            Assert.Equal(ObjectState.Started, new ServerManager().ApplicationPools.Single(p => p.Name == "OuvviT3AppPool").State);
        }

        [Fact]
        public void UpdateInstallFiles_KeepsFilesInSubfoldersOfAppData()
        {
            var tenant = Tenant("T6");
            InstallFilesAndSite(tenant);
            var data = Path.Combine(tenant.WebPath, "App_Data", "Logs", "log.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(data));
            File.WriteAllText(data, "kept");

            var stage = new UpdateInstallFilesStage(null, Log) { SourceFolder = Path.Combine(environment.DataSyncPath, "Ouvvi"), TargetFolder = tenant.TenantPath };

            Assert.True(new Installer().Install(stage));
            Assert.Equal("kept", File.ReadAllText(data));
        }

        [Fact]
        public void UpdateInstallServiceFiles_KeepsFilesInSubfoldersOfConnections()
        {
            var tenant = Tenant("T7");
            TestUtil.CopyFolder(Path.Combine(environment.DataSyncPath, "Ouvvi", "Service"), tenant.ServicePath);
            var data = Path.Combine(tenant.ServicePath, "Connections", "Sql", "connection.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(data));
            File.WriteAllText(data, "kept");

            var stage = new UpdateInstallServiceFilesStage(null, Log) { SourceFolder = Path.Combine(environment.DataSyncPath, "Ouvvi"), TargetFolder = tenant.TenantPath };

            Assert.True(new Installer().Install(stage));
            Assert.Equal("kept", File.ReadAllText(data));
        }

        [Fact]
        public void InstalledTenantWithAService_IsListedUpdatedAndUnInstalled_WhereNoServiceCanBeQueried()
        {
            var tenant = Tenant("T4");
            tenant.ServiceConfiguration = new ServiceConfiguration { ServiceName = "OuvviT4" };
            InstallFilesAndSite(tenant);

            var status = Helper.Validate(tenant);

            Assert.True(status.Installed);
            Assert.False(status.ServiceRunning);
            Assert.True(UpdateSetup.GetUpdateInstaller(environment, tenant, Log).Install());
            Assert.True(InstallerSetup.GetInstaller(environment, tenant, Log).UnInstall());
            Assert.False(Directory.Exists(tenant.TenantPath));
            Assert.Empty(new ServerManager().Sites);
        }

        [Fact]
        public void Repository_RoundTripsTenantsOncePerTenant()
        {
            var repository = new ServiceRepository(Path.Combine(root, "repo"));
            repository.SaveConfigurations(new[] { Tenant("A"), Tenant("B") });

            var loaded = repository.GetConfigurations();

            Assert.Equal(new[] { "A", "B" }, loaded.Select(t => t.Name).ToArray());
            Assert.Equal("x", loaded.First().DatabaseConfiguration.Password);
            Assert.Equal(8123, loaded.First().WebConfiguration.Port);
        }
    }
}
