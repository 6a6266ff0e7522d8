using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library.Entities;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// Steps and triggers that work on the server's own data (settings, projects, triggers, instances,
    /// solutions) or send mail through the configured SMTP server.
    /// </summary>
    public class ServerStepTests
    {
        [Fact]
        public void VersionNumberIncrement_WritesTheSetting()
        {
            using (var agent = new AgentHarness(s => s.Settings["BuildVersion"] = "1.2.3"))
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("VersionNumberIncrementStepHandler", "<Command SettingName=\"BuildVersion\" Major=\"0\" Minor=\"1\" Build=\"5\" />")));
                Assert.Equal("1.3.8", agent.Server.Settings["BuildVersion"]);
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("VersionNumberIncrementStepHandler", "<Command SettingName=\"NoSuchSetting\" Major=\"1\" />")));
            }
        }

        [Fact]
        public void VersionNumberIncrement_TwoPartSetting()
        {
            using (var agent = new AgentHarness(s => s.Settings["BuildVersion"] = "1.2"))
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("VersionNumberIncrementStepHandler", "<Command SettingName=\"BuildVersion\" Major=\"0\" Minor=\"0\" Build=\"0\" />")));
                Assert.Equal("1.2.0", agent.Server.Settings["BuildVersion"]);
            }
        }

        [Fact]
        public void Email_SkipsAnEmptyEntryInTheAddressList()
        {
            using (var smtp = new LocalSmtp())
            using (var agent = new AgentHarness(s =>
            {
                s.Settings["SMTPServer"] = "127.0.0.1";
                s.Settings["SMTPPort"] = smtp.Port.ToString();
                s.Settings["SMTPUseSSL"] = "False";
            }))
            {
                Succeeded(agent.RunStep("SmtpStepHandler", "<Command From=\"agent@example.test\" To=\"ops@example.test;\" Subject=\"Done\" Message=\"finished\" AttachLog=\"False\" />"));

                Assert.Contains("ops@example.test", smtp.Messages.Single().Item1);
            }
        }

        [Fact]
        public void ProjectAndTriggerStatusChange_UpdateTheServer()
        {
            using (var agent = new AgentHarness(s =>
            {
                s.Projects.Add(new JObject { ["ID"] = 3, ["Name"] = "Nightly", ["Enabled"] = true });
                s.Triggers.Add(new JObject { ["ID"] = 9, ["Name"] = "Hourly", ["Status"] = 1 });
            }))
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("ProjectStatusChangeStepHandler", "<Command ProjectName=\"Nightly\" ProjectStatus=\"False\" />")));
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("TriggerStatusChangeStepHandler", "<Command TriggerID=\"9\" TriggerStatus=\"0\" />")));
                Assert.Contains(agent.Server.ListUpdates, u => u.Item1 == "projects" && (int)u.Item2["ID"] == 3 && u.Item2["Enabled"].ToObject<bool>() == false);
                Assert.Contains(agent.Server.ListUpdates, u => u.Item1 == "triggers" && (int)u.Item2["ID"] == 9);
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("ProjectStatusChangeStepHandler", "<Command ProjectName=\"Missing\" ProjectStatus=\"False\" />")));
            }
        }

        [Fact]
        public void SolutionImportAndBackup_GoToTheServer()
        {
            using (var agent = new AgentHarness())
            {
                var file = Path.Combine(agent.TempFolder, "solution.zip");
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("OuvviImportSolutionFileStepHandler", $"<Command SolutionFileName=\"{file}\" />")));
                Assert.Equal(new byte[] { 1, 2, 3 }, agent.Server.ImportedSolutions.Single());

                Succeeded(agent.RunStep("OuvviSqlBackupDatabaseStepHandler", "<Command BackupToFileName=\"/tmp/ouvvi.bak\" BackupTimeOut=\"60\" />"));
                Assert.Contains("api/maintenance/backupdatabase", agent.Server.MaintenanceCalls);
            }
        }

        [Fact]
        public void EmailAndReports_AreMailedThroughSmtp()
        {
            using (var smtp = new LocalSmtp())
            using (var web = new LocalHttp(r => "<html><body>report page</body></html>", "text/html"))
            using (var agent = new AgentHarness(s =>
            {
                s.Settings["SMTPServer"] = "127.0.0.1";
                s.Settings["SMTPPort"] = smtp.Port.ToString();
                s.Settings["SMTPUseSSL"] = "False";
                s.StatusPage = "<html><body>all projects ok</body></html>";
            }))
            {
                Succeeded(agent.RunStep("SmtpStepHandler", "<Command From=\"agent@example.test\" To=\"ops@example.test\" Subject=\"Done {{PROJECTNAME}}\" Message=\"finished\" AttachLog=\"False\" />"));
                Succeeded(agent.RunStep("StatusReportStepHandler", "<Command From=\"agent@example.test\" To=\"ops@example.test\" Subject=\"Status\" TimeWindow=\"24\" OnlyRun=\"False\" />"));
                Succeeded(agent.RunStep("ReportToEmailStepHandler", $"<Command From=\"agent@example.test\" To=\"ops@example.test\" Subject=\"Report\" ReportUrl=\"{web.Url}\" />"));
                Succeeded(agent.RunStep("ProjectStatusReportStepHandler", "<Command From=\"agent@example.test\" To=\"ops@example.test\" Subject=\"Project\" />"));

                Assert.Equal(4, smtp.Messages.Count);
                Assert.All(smtp.Messages, m => Assert.Contains("ops@example.test", m.Item1));
                Assert.Contains(smtp.Messages, m => m.Item2.Contains("Done Stand-in Project"));
                Assert.Contains(smtp.Messages, m => m.Item2.Contains("all projects ok"));
                Assert.Contains(smtp.Messages, m => m.Item2.Contains("report page"));
            }
        }

        [Fact]
        public void ProjectErrorTrigger_ReportsLatestFailure()
        {
            var failedAt = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            using (var agent = new AgentHarness(s => s.Instances.Add(new JObject { ["ID"] = 44, ["ProjectID"] = 3, ["Result"] = (int)LogInstanceResult.Failure, ["EndTime"] = failedAt })))
            {
                Assert.Equal(failedAt.ToFileTimeUtc(), agent.PulseTrigger("OuvviProjectErrorTrigger", "<Trigger />"));
            }
        }

        [Fact]
        public void ThreadSynchronise_WaitsWhileServerSaysReQueue()
        {
            using (var agent = new AgentHarness())
            {
                lock (agent.Server.InstanceResults)
                    agent.Server.InstanceResults[7001] = (int)StepExecuteResultType.ReQueue;
                var qid = agent.Server.EnqueueStep(Step("ProjectThreadSynchroniseStepHandler"), "<Command FailIfError=\"True\" />", instanceID: 7001);
                agent.Service.Execute();
                Assert.Equal((int)StepStatus.Suspended, Result(agent.Server.WaitForEnd(qid, TimeSpan.FromSeconds(10))));

                lock (agent.Server.InstanceResults)
                    agent.Server.InstanceResults[7001] = (int)StepExecuteResultType.Success;
                qid = agent.Server.EnqueueStep(Step("ProjectThreadSynchroniseStepHandler"), "<Command FailIfError=\"True\" />", instanceID: 7001);
                agent.Service.Execute();
                Assert.Equal((int)StepStatus.Success, Result(agent.Server.WaitForEnd(qid, TimeSpan.FromSeconds(10))));
            }
        }

        [Fact]
        public void ThreadSynchronise_IgnoresFailureWhenFailIfErrorIsOff()
        {
            using (var agent = new AgentHarness())
            {
                lock (agent.Server.InstanceResults)
                    agent.Server.InstanceResults[7002] = (int)StepExecuteResultType.Failure;
                var qid = agent.Server.EnqueueStep(Step("ProjectThreadSynchroniseStepHandler"), "<Command FailIfError=\"False\" />", instanceID: 7002);
                agent.Service.Execute();
                Assert.Equal((int)StepStatus.Success, Result(agent.Server.WaitForEnd(qid, TimeSpan.FromSeconds(10))));
            }
        }
    }
}
