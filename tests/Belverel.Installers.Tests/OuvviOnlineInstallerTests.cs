using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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

        /// <summary>
        /// The main window with no agents, saving to a temp file.
        /// </summary>
        private static FInstaller NewWindow()
        {
            var window = new FInstaller();
            ((ServiceRepository)TestUtil.Field(window, "repository")).RepositoryFileName = Path.Combine(TestUtil.NewTempFolder(), "OuvviOnline.xml");
            ((List<TenantConfiguration>)TestUtil.Field(window, "configurations")).Clear();
            TestUtil.Call(window, "UpdateConfigurations");
            window.Show();
            return window;
        }

        private static void Click(FInstaller window, string text)
        {
            ((ToolStrip)TestUtil.Field(window, "toolStrip")).Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
        }

        [Fact]
        public void InstallShortcut_KeepsTheNewAgentSelectedAcrossTheSave_SoItsStageLogsItsOwnError()
        {
            using (var window = NewWindow())
            {
                Click(window, "New");
                Click(window, "Install Shortcut");

                var log = ((ListView)TestUtil.Field(window, "listViewLog")).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + ": " + i.SubItems[2].Text);
                Assert.Contains(log, line => line.StartsWith("Error.InstallShortcutStage: ") && line.Contains("WScript.Shell"));
            }
        }

        [Fact]
        public void New_AfterAnAgentIsDeleted_TakesTheNextFreeName()
        {
            using (var window = NewWindow())
            {
                Click(window, "New");
                Click(window, "New");
                var list = (ListView)TestUtil.Field(window, "listViewTenants");
                list.Items[0].Selected = true;
                Click(window, "Delete");
                Click(window, "New");

                Assert.Equal(new[] { "Agent2", "Agent3" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void ServiceQueries_WhereNoServiceCanBeQueried_TakeTheServiceAsNotInstalled()
        {
            var tenant = Tenant();
            // Asked twice: the first check must not leave the agent looking as if it runs.
            Helper.Validate(tenant);
            var result = Helper.Validate(tenant);
            Assert.False(result.ServiceInstalled);
            Assert.False(result.ServiceRunning);

            // UnInstall goes on to its own sc.exe delete, which is not there to start.
            var log = new List<string>();
            var installer = InstallerSetup.GetServiceInstaller(Helper.GetEnvironmentConfiguration(), tenant, (severity, category, message) => log.Add(category));
            Assert.Throws<Win32Exception>(() => installer.UnInstall());
            Assert.Contains("Service.UnInstall", log);
        }

        [Fact]
        public void StartupParameters_QuoteTheSecretForScExe()
        {
            Assert.Equal("/url https://127.0.0.1:8443 /agent A1 /dep D /id client /secret \\\"s3cret\\\"", Tenant().WebConfiguration.GetStartupParameters());
        }
    }
}
