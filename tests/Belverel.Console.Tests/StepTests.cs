using System;
using System.IO;
using System.Linq;
using Belverel.Console.Library.Entities;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// One step of each kind, queued on the server stand-in and run by AgentService as the agent runs it.
    /// </summary>
    public class StepTests
    {
        [Fact]
        public void DelayStep_WaitsAndSucceeds()
        {
            using (var agent = new AgentHarness(s => s.Settings["DelayThreshold"] = "10"))
            {
                var end = agent.RunStep("DelayStepHandler", "<Command Interval=\"00:00:01\" />");
                Assert.Equal((int)StepStatus.Success, Result(end));
                Assert.True((end["EndTime"].ToObject<DateTime>() - end["StartTime"].ToObject<DateTime>()).TotalMilliseconds >= 900);
            }
        }

        [Fact]
        public void ExternalProgram_ExitCodeDecidesResult()
        {
            using (var agent = new AgentHarness())
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("CmdStepHandler", "<Command Program=\"/bin/sh\" Arguments=\"-c &quot;echo hello&quot;\" Timeout=\"00:00:30\" />")));
                var failed = agent.RunStep("CmdStepHandler", "<Command Program=\"/bin/sh\" Arguments=\"-c &quot;exit 3&quot;\" Timeout=\"00:00:30\" />");
                Assert.Equal((int)StepStatus.Failure, Result(failed));
                Assert.Contains("Exit Code: 3", (string)failed["ExceptionMessage"]);
            }
        }

        [Fact]
        public void ExternalProgram_LogsOutputAndError()
        {
            using (var agent = new AgentHarness())
            {
                // The output lines arrived in only some runs, so the step runs several times.
                for (var i = 0; i < 10; i++)
                {
                    var failed = agent.RunStep("CmdStepHandler", "<Command Program=\"/bin/sh\" Arguments=\"-c &quot;echo out; echo err 1&gt;&amp;2; exit 1&quot;\" Timeout=\"00:00:30\" />");
                    Assert.Equal((int)StepStatus.Failure, Result(failed));
                    Assert.Equal(i + 1, agent.Server.LogEntries.Count(l => (string)l["Message"] == "StandardOutput" && ((string)l["Trace"]).Trim() == "out"));
                    Assert.Equal(i + 1, agent.Server.LogEntries.Count(l => (string)l["Message"] == "StandardError" && ((string)l["Trace"]).Trim() == "err"));
                }
            }
        }

        [Fact]
        public void CreateAndDeleteDirectory()
        {
            using (var agent = new AgentHarness())
            {
                var path = Path.Combine(agent.TempFolder, "a", "b");
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("DirectoryCreateStepHandler", $"<Command Path=\"{path}\" />")));
                Assert.True(Directory.Exists(path));
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("DirectoryDeleteStepHandler", $"<Command Path=\"{Path.Combine(agent.TempFolder, "a")}\" Recursive=\"True\" />")));
                Assert.False(Directory.Exists(path));
            }
        }

        [Fact]
        public void LogEntry_ReachesServerLog()
        {
            using (var agent = new AgentHarness())
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("TraceStepHandlerHandler", "<Command Severity=\"Warning\" Category=\"Test\" Message=\"hello from a step\" Trace=\"t\" />")));
                Assert.Contains(agent.Server.LogEntries, l => (string)l["Message"] == "hello from a step" && (string)l["Severity"] == "Warning");
            }
        }

        [Fact]
        public void MemoryTrace_LogsWorkingSet()
        {
            using (var agent = new AgentHarness())
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("MemoryTraceStepHandler", "<Command RunGC=\"True\" Limit=\"0\" />")));
                Assert.Contains(agent.Server.LogEntries, l => ((string)l["Message"] ?? "").StartsWith("WorkingSet"));
            }
        }

        [Fact]
        public void HttpRequest_ValidatesResponse()
        {
            using (var agent = new AgentHarness())
            using (var web = new LocalHttp(r => "status: all good"))
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("HttpRequestStepHandler", $"<Command Url=\"{web.Url}\" ValidateExpression=\"all good\" Timeout=\"00:00:10\" />")));
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("HttpRequestStepHandler", $"<Command Url=\"{web.Url}\" ValidateExpression=\"^broken$\" Timeout=\"00:00:10\" />")));
            }
        }

        [Fact]
        public void HttpFileDownload_WritesFile()
        {
            using (var agent = new AgentHarness())
            using (var web = new LocalHttp(r => "file content"))
            {
                var file = Path.Combine(agent.TempFolder, "down", "x.txt");
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("HttpFileDownloadStepHandler", $"<Command SourceUrl=\"{web.Url}x.txt\" Filename=\"{file}\" />")));
                Assert.Equal("file content", File.ReadAllText(file));
            }
        }

        [Fact]
        public void HttpFileDownload_ShortPlainPassword()
        {
            using (var agent = new AgentHarness())
            using (var web = new LocalHttp(r => "file content"))
            {
                var file = Path.Combine(agent.TempFolder, "x.txt");
                Succeeded(agent.RunStep("HttpFileDownloadStepHandler", $"<Command SourceUrl=\"{web.Url}x.txt\" Filename=\"{file}\" Username=\"u\" Password=\"abcd\" />"));
                Assert.Equal("file content", File.ReadAllText(file));
            }
        }

        [Fact]
        public void HttpFileUpload_PutsTheFile()
        {
            using (var agent = new AgentHarness())
            using (var web = new LocalHttp(r => r.HttpMethod + " " + r.Url.AbsolutePath))
            {
                var file = Path.Combine(agent.TempFolder, "up.txt");
                File.WriteAllText(file, "uploaded body");
                Succeeded(agent.RunStep("HttpFileUploadStepHandler", $"<Command Filename=\"{file}\" DestinationUrl=\"{web.Url}files\" DeleteFile=\"False\" />"));
                Assert.Contains("uploaded body", web.Bodies);
            }
        }

        [Fact]
        public void SlackAndTeams_PostTheMessage()
        {
            using (var agent = new AgentHarness())
            using (var web = new LocalHttp(r => "ok"))
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("SlackMessageStepHandler", $"<Command SlackWebHookURL=\"{web.Url}slack\" Message=\"{{&quot;text&quot;:&quot;slack {{{{PROJECTNAME}}}}&quot;}}\" />")));
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("TeamsMessageStepHandler", $"<Command TeamsWebHookURL=\"{web.Url}teams\" Message=\"{{&quot;text&quot;:&quot;teams&quot;}}\" />")));
                Assert.Contains(web.Bodies, b => b.Contains("slack Stand-in Project"));
                Assert.Contains(web.Bodies, b => b.Contains("teams"));
            }
        }

        [Fact]
        public void WebApiTest_AssertsStatusAndJson()
        {
            using (var agent = new AgentHarness())
            using (var web = new LocalHttp(r => "{\"name\":\"ouvvi\"}", "application/json"))
            {
                var config = $"<Command HttpMethod=\"GET\" HttpUrl=\"{web.Url}\" HttpTimeout=\"00:00:10\"><Assertions>" +
                             "<Item Type=\"StatusCode\" Comparison=\"Equals\" Value=\"200\" />" +
                             "<Item Type=\"JsonProperty\" Property=\"name\" Comparison=\"Equals\" Value=\"ouvvi\" /></Assertions></Command>";
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("WebApiTestStepHandler", config)));
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("WebApiTestStepHandler", config.Replace("Value=\"ouvvi\"", "Value=\"other\""))));
            }
        }

        [Fact]
        public void ForEachFile_StartsProjectPerFile()
        {
            using (var agent = new AgentHarness(s => s.Projects.Add(new Newtonsoft.Json.Linq.JObject { ["ID"] = 7, ["Name"] = "Per File", ["Enabled"] = true })))
            {
                File.WriteAllText(Path.Combine(agent.TempFolder, "1.txt"), "1");
                File.WriteAllText(Path.Combine(agent.TempFolder, "2.txt"), "2");
                var config = $"<Command Path=\"{Path.Combine(agent.TempFolder, "*.txt")}\" ProjectName=\"Per File\" Context=\"FILENAME\" SortOrder=\"NAME\" MaxFiles=\"10\" Recursive=\"False\" />";

                var end = agent.RunStep("ForEachFileStepHandler", config);
                for (var i = 0; i < 5 && Result(end) == (int)StepStatus.Suspended; i++)
                    end = agent.RunStep("ForEachFileStepHandler", config, (string)end["State"]);

                Assert.Equal((int)StepStatus.Success, Result(end));
                Assert.Equal(new[] { "1.txt", "2.txt" }, agent.Server.StartedProjects.Select(p => (string)p["Context"]).ToArray());
            }
        }

        [Fact]
        public void ProjectStep_StartsAndWaitsForProject()
        {
            using (var agent = new AgentHarness(s => s.Projects.Add(new Newtonsoft.Json.Linq.JObject { ["ID"] = 8, ["Name"] = "Child", ["Enabled"] = true })))
            {
                var first = agent.RunStep("ProjectStepHandler", "<Command ProjectName=\"Child\" WaitForProject=\"True\" />");
                Assert.Equal((int)StepStatus.Suspended, Result(first));
                var started = agent.Server.StartedProjects.Single();
                Assert.Equal(8, (int)started["ProjectID"]);
                Assert.Equal((string)first["State"], ((long)started["StartedInstanceID"]).ToString());

                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("ProjectStepHandler", "<Command ProjectName=\"Child\" WaitForProject=\"True\" />", (string)first["State"])));
            }
        }
    }
}

namespace Belverel.Console.Tests
{
    using System;
    using System.IO;
    using Belverel.Console.Library.Entities;
    using Xunit;
    using static Belverel.Console.Tests.AgentHarness;

    /// <summary>
    /// FTP upload, download and the FTP trigger against a local FTP server; SMS through the gateway the
    /// ConsoleSmsServiceGateway setting names.
    /// </summary>
    public class TransferTests
    {
        [Fact]
        public void FtpUploadDownloadAndTrigger()
        {
            using (var agent = new AgentHarness())
            using (var ftp = new LocalFtp(Directory.CreateDirectory(Path.Combine(agent.TempFolder, "ftproot")).FullName))
            {
                var local = Path.Combine(agent.TempFolder, "report.csv");
                File.WriteAllText(local, "a,b");
                var common = $"FTPServerPassive=\"True\" FTPServerSSL=\"False\" FTPServerAcceptSSLCertificate=\"False\" Username=\"u\" Password=\"\" Timeout=\"00:00:20\"";

                Succeeded(agent.RunStep("FtpFileUploadStepHandler", $"<Command Filename=\"{local}\" FTPServer=\"{ftp.Url}in\" DeleteFile=\"False\" {common} />"));
                Assert.Equal("a,b", File.ReadAllText(Path.Combine(ftp.Root, "in", "report.csv")));

                var copy = Path.Combine(agent.TempFolder, "copy", "report.csv");
                Succeeded(agent.RunStep("FtpFileDownloadStepHandler", $"<Command Filename=\"{copy}\" FTPServer=\"{ftp.Url}in/report.csv\" {common} />"));
                Assert.Equal("a,b", File.ReadAllText(copy));

                var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(Path.Combine(ftp.Root, "in", "report.csv"), when);
                var value = agent.PulseTrigger("FtpTrigger", $"<Trigger FTPServer=\"{ftp.Url}in/report.csv\" Delay=\"00:00:00\" {common} />");
                Assert.Equal(when, DateTime.FromFileTimeUtc(value));
            }
        }

        [Fact]
        public void Sms_PostsToTheConfiguredGateway()
        {
            using (var gateway = new LocalHttp(r => "158"))
            using (var agent = new AgentHarness(s => s.Settings["ConsoleSmsServiceGateway"] = gateway.Url.Substring("http://".Length) + "sendsms"))
            {
                Succeeded(agent.RunStep("SmsStepHandler", "<Command To=\"447700900123\">build done</Command>"));
                Assert.Contains(gateway.Bodies, b => b.Contains("SendTo=447700900123") && b.Contains("build"));
            }
        }

        [Fact]
        public void Sms_FailsWhenTheGatewayRefusesTheMessage()
        {
            using (var gateway = new LocalHttp(r => "ERROR 102: bad PIN"))
            using (var agent = new AgentHarness(s => s.Settings["ConsoleSmsServiceGateway"] = gateway.Url.Substring("http://".Length) + "sendsms"))
            {
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("SmsStepHandler", "<Command To=\"447700900123\">build done</Command>")));
            }
        }
    }
}
