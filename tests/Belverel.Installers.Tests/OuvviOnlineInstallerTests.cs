using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Belverel.OuvviOnline.Installer;
using Belverel.OuvviOnline.Installer.Configuration;
using Belverel.OuvviOnline.Installer.Install;
using Xunit;

namespace Belverel.Installers.Tests
{
    public class OuvviOnlineInstallerTests
    {
        private static TenantConfiguration Tenant() => new TenantConfiguration
        {
            Name = "Agent1",
            WebConfiguration = new WebConfiguration { Url = "https://127.0.0.1:8443", Agent = "A1", Dependency = "D", ClientId = "client", ClientSecret = "s3cret" }
        };

        [Fact]
        public void Repository_SavesAgentConfiguration_WithSecretProtected()
        {
            var repository = new ServiceRepository { RepositoryFileName = Path.Combine(TestUtil.NewTempFolder(), "OuvviOnline.xml") };

            repository.SaveConfigurations(new[] { Tenant() });

            var text = File.ReadAllText(repository.RepositoryFileName);
            Assert.Contains("agent=\"A1\"", text);
            Assert.DoesNotContain("s3cret", text);
            var loaded = repository.GetConfigurations().Single();
            Assert.Equal("Agent1", loaded.Name);
            Assert.Equal("s3cret", loaded.WebConfiguration.ClientSecret);
            Assert.Equal("OuvviOnlineA1#D", loaded.ServiceName);
        }

        [Fact]
        public void ServiceInstall_WithoutScExe_LogsTheErrorAndRollsBack()
        {
            var log = new List<string>();
            var installer = InstallerSetup.GetServiceInstaller(Helper.GetEnvironmentConfiguration(), Tenant(), (severity, category, message) => log.Add(severity + ":" + category));

            // sc.exe is not there to start: the stage logs the error, and rolling back (sc.exe
            // delete) throws the same way.
            Assert.Throws<Win32Exception>(() => installer.Install());
            Assert.Contains("Information:Install.Start", log);
            Assert.Contains("Error:Error.InstallServiceStage", log);
        }

        [Fact]
        public void StartupParameters_QuoteTheSecretForScExe()
        {
            Assert.Equal("/url https://127.0.0.1:8443 /agent A1 /dep D /id client /secret \\\"s3cret\\\"", Tenant().WebConfiguration.GetStartupParameters());
        }
    }
}
