using System.Diagnostics;
using System.IO;
using System.Security;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// The Data Sync Project File step runs a project through the core engine: a folder synchronised to
    /// another. The engine's licence check stands (the agent assembly is not the signed one it trusts), so
    /// the run ends at that check with nothing written.
    /// </summary>
    public class DataSyncTests
    {
        [Fact]
        public void DataSyncProjectFile_ComparesFolders_AndStopsAtTheLicenceCheck()
        {
            using (var agent = new AgentHarness())
            {
                var source = Directory.CreateDirectory(Path.Combine(agent.TempFolder, "source")).FullName;
                var target = Directory.CreateDirectory(Path.Combine(agent.TempFolder, "target")).FullName;
                File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
                File.WriteAllText(Path.Combine(target, "old.txt"), "gone");

                var project = FolderProject(agent.TempFolder, source, target);

                var end = agent.RunStep("DataSyncFileStepHandler", $"<Command ProjectFileName=\"{SecurityElement.Escape(project)}\" ChangeSetMode=\"Default\"><AppSettings /></Command>");
                Assert.Equal((int)Library.Entities.StepStatus.Failure, Result(end));
                Assert.Contains("Synchronisation Terminated", (string)end["ExceptionMessage"]);
                Assert.False(File.Exists(Path.Combine(target, "a.txt")));
                Assert.True(File.Exists(Path.Combine(target, "old.txt")));
            }
        }

        /// <summary>
        /// The agent program as the README starts it, from its own bin folder: the built-in providers the project
        /// names are found there.
        /// </summary>
        [Fact]
        public void DataSyncProjectFile_FromTheAgentProgram_ReadsBothSides()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ouvvi-tests-" + Process.GetCurrentProcess().Id);
            var source = Directory.CreateDirectory(Path.Combine(folder, "source")).FullName;
            var target = Directory.CreateDirectory(Path.Combine(folder, "target")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            var project = FolderProject(folder, source, target);
            using (var server = new ServerStandIn.ServerStandIn(0, ""))
            {
                server.AddService(1, "agent1", "Agent Service", "Belverel.Console.Services.AgentService, Belverel.Console.Services");
                var qid = server.EnqueueStep(Step("DataSyncFileStepHandler"), $"<Command ProjectFileName=\"{SecurityElement.Escape(project)}\" ChangeSetMode=\"Default\"><AppSettings /></Command>");

                var exe = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../Belverel.Console.Service/bin/Debug/Belverel.Console.Service.exe"));
                using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" /url {server.Url} /agent agent1 /instance t{Process.GetCurrentProcess().Id} /start") { UseShellExecute = false }))
                {
                    try
                    {
                        var end = server.WaitForEnd(qid, System.TimeSpan.FromSeconds(60));
                        Assert.Contains("Synchronisation Terminated", (string)end["ExceptionMessage"]);
                        Assert.Contains(server.LogEntries, l => ((string)l["Message"] ?? "").StartsWith("SynchronizationAgent1Way.LoadDataSourceB"));
                    }
                    finally
                    {
                        process.Kill();
                        Directory.Delete(folder, true);
                    }
                }
            }
        }

        private static string FolderProject(string folder, string source, string target)
        {
            const string type = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";
            var project = Path.Combine(folder, "folders.dsprj");
            File.WriteAllText(project,
                "<Project Name=\"Folders\" Version=\"3.0\" SyncOption=\"SyncAtoB\">" +
                $"<DataSource Direction=\"Source\" Type=\"{type}\"><Initialization><Parameter Name=\"Path\" Value=\"{SecurityElement.Escape(source)}\" /></Initialization></DataSource>" +
                $"<DataSource Direction=\"Destination\" Type=\"{type}\"><Initialization><Parameter Name=\"Path\" Value=\"{SecurityElement.Escape(target)}\" /></Initialization></DataSource>" +
                "<DataSourceMap>" +
                "<Map ColumnName=\"FullFileName\" ColumnNameA=\"FullFileName\" ColumnNameB=\"FullFileName\" DataType=\"System.String\" Unique=\"true\" AllowNull=\"false\" Length=\"-1\" />" +
                "<Map ColumnName=\"Length\" ColumnNameA=\"Length\" ColumnNameB=\"Length\" DataType=\"System.Int64\" Unique=\"false\" AllowNull=\"true\" Length=\"-1\" />" +
                "</DataSourceMap></Project>");
            return project;
        }
    }
}
