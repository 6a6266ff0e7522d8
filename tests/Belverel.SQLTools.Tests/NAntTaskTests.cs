using System;
using System.IO;
using NAnt.Core;
using Xunit;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// The NAnt tasks, loaded and run by the NAnt host from a build file. Every task checks the
    /// licence first; with no licence the build fails before any server is reached.
    /// </summary>
    public class NAntTaskTests
    {
        [Fact]
        public void SqlExecuteTask_WithoutLicence_FailsTheBuildBeforeConnecting()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sqltools-nant-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string tasks = typeof(Belverel.SQLTools.Tasks.Global).Assembly.Location;
                File.WriteAllText(Path.Combine(folder, "script.sql"), "select 1");
                string buildFile = Path.Combine(folder, "default.build");
                File.WriteAllText(buildFile,
                    "<project name=\"sql\">\n" +
                    "  <loadtasks assembly=\"" + tasks + "\" />\n" +
                    "  <sqlexecute srcServer=\"127.0.0.1\" srcDatabaseName=\"master\" fileName=\"" + Path.Combine(folder, "script.sql") + "\" />\n" +
                    "</project>\n");
                StringWriter log = new StringWriter();

                BuildException error = Assert.Throws<BuildException>(() => new Project { Output = log }.Execute(buildFile));

                Assert.Contains("No Valid User License Found", error.Message);
                Assert.Contains("default.build", error.Message);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
