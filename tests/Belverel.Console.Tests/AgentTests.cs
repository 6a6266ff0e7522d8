using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Factories;
using Belverel.Console.Services;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// The agent program's worker and the rules the dispatch rests on.
    /// </summary>
    public class AgentTests
    {
        [Fact]
        public void Worker_StartsServices_RunsQueuedStep_AndMaintenance()
        {
            using (var agent = new AgentHarness(s =>
            {
                s.AddService(1, AgentName, "Agent Service", "Belverel.Console.Services.AgentService, Belverel.Console.Services");
                s.AddService(2, AgentName, "Agent Maintenance Service", "Belverel.Console.Services.AgentMaintenanceService, Belverel.Console.Services");
            }))
            {
                var workerType = Type.GetType("Belverel.Console.Service.AgentQueueWorker, Belverel.Console.Service", true);
                var worker = Activator.CreateInstance(workerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { agent.Container }, null);
                workerType.GetMethod("StartService").Invoke(worker, null);
                try
                {
                    var qid = agent.Server.EnqueueStep(Step("DirectoryCreateStepHandler"), $"<Command Path=\"{agent.TempFolder}/w\" />");
                    var end = agent.Server.WaitForEnd(qid, TimeSpan.FromSeconds(30));
                    Assert.Equal((int)StepStatus.Success, Result(end));
                    SpinWait.SpinUntil(() => agent.Server.MaintenanceCalls.Count >= 2, TimeSpan.FromSeconds(10));
                    Assert.Contains("api/maintenance/queuemaintenance", agent.Server.MaintenanceCalls);
                    Assert.Contains(agent.Server.ServiceUpdates, u => (int)u["ID"] == 1 && (int)u["Status"] == (int)ServiceStatus.Running);
                }
                finally
                {
                    workerType.GetMethod("StopService").Invoke(worker, null);
                    workerType.GetMethod("WaitForStop").Invoke(worker, new object[] { TimeSpan.FromSeconds(30) });
                }
                Assert.True((bool)workerType.GetProperty("Stopped").GetValue(worker));
                Assert.Contains(agent.Server.ServiceUpdates, u => (int)u["ID"] == 1 && (int)u["Status"] == (int)ServiceStatus.None);
            }
        }

        [Fact]
        public void WrongSignature_FailsTheStep_WithoutRunningIt()
        {
            using (var agent = new AgentHarness())
            {
                var path = agent.TempFolder + "/never";
                var qid = agent.Server.EnqueueStep(Step("DirectoryCreateStepHandler"), $"<Command Path=\"{path}\" />", signature: "0000");
                agent.Service.Execute();
                var end = agent.Server.WaitForEnd(qid, TimeSpan.FromSeconds(10));
                Assert.Equal((int)StepStatus.Failure, Result(end));
                Assert.Contains("Signature", (string)end["ExceptionMessage"]);
                Assert.False(System.IO.Directory.Exists(path));
            }
        }

        [Fact]
        public void MissingRequiredField_EndsInFailure_AndAgentGoesOn()
        {
            using (var agent = new AgentHarness())
            {
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("CmdStepHandler", "<Command Program=\"\" />")));
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("NoSuchStepHandler", "<Command />")));
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("DirectoryCreateStepHandler", $"<Command Path=\"{agent.TempFolder}/after\" />")));
            }
        }

        [Fact]
        public void WindowsOnlySteps_EndInFailure_OnThisMachine()
        {
            using (var agent = new AgentHarness())
            {
                // ServiceController is not implemented by Mono
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("ServiceStartStepHandler", "<Command ServiceName=\"cron\" Timeout=\"00:00:05\" />")));
                Assert.Equal((int)StepStatus.Failure, Result(agent.RunStep("ServiceStopStepHandler", "<Command ServiceName=\"cron\" Timeout=\"00:00:05\" />")));
            }
        }

        [Fact]
        public void LongDelay_IsReQueuedWithItsEndTime()
        {
            using (var agent = new AgentHarness(s => s.Settings["DelayThreshold"] = "5"))
            {
                var end = agent.RunStep("DelayStepHandler", "<Command Interval=\"01:00:00\" />");
                Assert.Equal((int)StepStatus.Suspended, Result(end));
                var until = DateTime.FromFileTimeUtc(long.Parse((string)end["State"]));
                Assert.InRange(until, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(61));

                // the next pass with an end time already past succeeds
                var again = agent.RunStep("DelayStepHandler", "<Command Interval=\"01:00:00\" />", DateTime.UtcNow.AddSeconds(-1).ToFileTimeUtc().ToString());
                Assert.Equal((int)StepStatus.Success, Result(again));
            }
        }

        [Fact]
        public void Tokens_AreExpandedFromSettings()
        {
            using (var agent = new AgentHarness(s => s.Settings["TargetFolder"] = "from-setting"))
            {
                Assert.Equal((int)StepStatus.Success, Result(agent.RunStep("DirectoryCreateStepHandler", $"<Command Path=\"{agent.TempFolder}/{{{{TargetFolder}}}}\" />")));
                Assert.True(System.IO.Directory.Exists(agent.TempFolder + "/from-setting"));
            }
        }

        [Fact]
        public void Discovery_ListsHandlersAndTriggers()
        {
            using (var agent = new AgentHarness())
            {
                var discovery = agent.Container.DiscoveryService;
                Assert.Contains("DelayStepHandler", discovery.StepHandlers.Keys);
                Assert.Contains("SqlStepHandler", discovery.StepHandlers.Keys);
                Assert.Contains("FileTrigger", discovery.TriggerHandlers.Keys);
                Assert.Contains("ExchangeTrigger", discovery.TriggerHandlers.Keys);
            }
        }

        [Fact]
        public void SecurityService_Takes24CharacterPlainValueAsTyped_AndDecryptsItsOwn()
        {
            // 24 base64 characters decode to 18 bytes: past the 16-byte vector, but not whole AES blocks.
            using (var agent = new AgentHarness())
            {
                var security = agent.Container.SecurityService;
                Assert.Equal("abcdefghijklmnopqrstuvwx", security.GetEncryptedString("abcdefghijklmnopqrstuvwx"));
                Assert.Equal("abcdefghijklmnopqrstuvwx", security.GetEncryptedString(security.EncryptString("abcdefghijklmnopqrstuvwx")));
            }
        }
    }
}
