using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Belverel.Console.Library.Entities;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// The IIS Application Install step, run by the agent against the IIS stand-in's applicationHost.config in a temp folder.
    /// </summary>
    public class IISStepTests
    {
        private static string Command(AgentHarness agent, string bindings) =>
            "<Command ApplicationName=\"Ouvvi\" PhysicalPath=\"" + Path.Combine(agent.TempFolder, "site") + "\" CopyFilesFrom=\"" + Path.Combine(agent.TempFolder, "source") + "\"" +
            " AppPoolName=\"OuvviAppPool\" AppPoolIdentity=\"NT AUTHORITY\\NETWORK SERVICE\" ManagedRuntimeVersion=\"v4.0\" Enable32BitAppOnWin64=\"False\">" +
            "<Bindings>" + bindings + "</Bindings><AppSettings><AppSetting Name=\"Site\" Value=\"Ouvvi\" /></AppSettings></Command>";

        /// <summary>Points the IIS stand-in at a config file in the temp folder and writes the site's files to copy; returns the config file.</summary>
        private static string Prepare(AgentHarness agent)
        {
            var file = Path.Combine(agent.TempFolder, "applicationHost.config");
            Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", file);
            Directory.CreateDirectory(Path.Combine(agent.TempFolder, "source"));
            File.WriteAllText(Path.Combine(agent.TempFolder, "source", "Web.config"), "<configuration><appSettings /></configuration>");
            return file;
        }

        private static XElement Load(string file) => XDocument.Load(file).Root.Element("system.applicationHost");

        [Fact]
        public void IISAppInstall_CopiesFilesAndWritesSitePoolAndBinding()
        {
            using (var agent = new AgentHarness())
            {
                var file = Prepare(agent);
                Succeeded(agent.RunStep("IISAppInstallStepHandler", Command(agent, "<Binding Protocol=\"HTTP\" TCPPort=\"8089\" HostHeader=\"ouvvi.test\" />")));

                var config = Load(file);
                var pool = config.Element("applicationPools").Elements("add").Single();
                Assert.Equal("OuvviAppPool", (string)pool.Attribute("name"));
                Assert.Equal("v4.0", (string)pool.Attribute("managedRuntimeVersion"));
                Assert.Equal("False", (string)pool.Attribute("enable32BitAppOnWin64"));
                Assert.Equal("True", (string)pool.Attribute("autoStart"));
                Assert.Equal("NetworkService", (string)pool.Element("processModel").Attribute("identityType"));

                var site = config.Element("sites").Elements("site").Single();
                Assert.Equal("Ouvvi", (string)site.Attribute("name"));
                Assert.Equal("OuvviAppPool", (string)site.Element("application").Attribute("applicationPool"));
                Assert.Equal(Path.Combine(agent.TempFolder, "site"), (string)site.Element("application").Element("virtualDirectory").Attribute("physicalPath"));
                var binding = site.Element("bindings").Elements("binding").Single();
                Assert.Equal("HTTP", (string)binding.Attribute("protocol"));
                Assert.Equal("*:8089:ouvvi.test", (string)binding.Attribute("bindingInformation"));

                Assert.Contains("<add key=\"Site\" value=\"Ouvvi\" />", File.ReadAllText(Path.Combine(agent.TempFolder, "site", "Web.config")));
            }
        }

        [Fact]
        public void IISAppInstall_AddsAppSettingsToAWebConfigWithoutThatSection()
        {
            using (var agent = new AgentHarness())
            {
                Prepare(agent);
                File.WriteAllText(Path.Combine(agent.TempFolder, "source", "Web.config"), "<configuration />");
                Succeeded(agent.RunStep("IISAppInstallStepHandler", Command(agent, "<Binding Protocol=\"HTTP\" TCPPort=\"8089\" HostHeader=\"ouvvi.test\" />")));

                Assert.Contains("<add key=\"Site\" value=\"Ouvvi\" />", File.ReadAllText(Path.Combine(agent.TempFolder, "site", "Web.config")));
            }
        }

        [Fact]
        public void IISAppInstall_UpdatesAnExistingSite()
        {
            using (var agent = new AgentHarness())
            {
                var file = Prepare(agent);
                var http = "<Binding Protocol=\"HTTP\" TCPPort=\"8089\" HostHeader=\"ouvvi.test\" />";
                Succeeded(agent.RunStep("IISAppInstallStepHandler", Command(agent, http)));
                var id = (string)Load(file).Element("sites").Element("site").Attribute("id");

                // An HTTPS binding takes its certificate hash from the thumbprint; without one the step fails.
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("IISAppInstallStepHandler", Command(agent, "<Binding Protocol=\"HTTPS\" TCPPort=\"8443\" />"))));
                Succeeded(agent.RunStep("IISAppInstallStepHandler", Command(agent, http + "<Binding Protocol=\"HTTPS\" TCPPort=\"8443\" HostHeader=\"ouvvi.test\" CertificateThumbprint=\"0a1b\" SniEnabled=\"True\" />")));

                var site = Load(file).Element("sites").Elements("site").Single();
                Assert.Equal(id, (string)site.Attribute("id"));
                var bindings = site.Element("bindings").Elements("binding").ToList();
                Assert.Equal(new[] { "HTTP *:8089:ouvvi.test", "HTTPS *:8443:ouvvi.test" }, bindings.Select(b => b.Attribute("protocol").Value + " " + b.Attribute("bindingInformation").Value));
                Assert.Equal("0A1B", (string)bindings[1].Attribute("certificateHash"));
                Assert.Equal("1", (string)bindings[1].Attribute("sslFlags"));
            }
        }
    }
}
