using System;
using System.IO;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// One trigger of each kind, pulsed through the agent's dispatch; the value it reports is what the
    /// server compares with the last one to start projects.
    /// </summary>
    public class TriggerTests
    {
        private static readonly DateTime When = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        [Fact]
        public void FileTrigger_ReportsLastWriteTime()
        {
            using (var agent = new AgentHarness())
            {
                var file = Path.Combine(agent.TempFolder, "watch.txt");
                Assert.Equal(0, agent.PulseTrigger("FileTrigger", $"<Trigger Filename=\"{file}\" Delay=\"\" />"));
                File.WriteAllText(file, "x");
                File.SetLastWriteTimeUtc(file, When);
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("FileTrigger", $"<Trigger Filename=\"{file}\" Delay=\"\" />"));
            }
        }

        [Fact]
        public void FolderTrigger_MovesWhenAFileChanges()
        {
            using (var agent = new AgentHarness())
            {
                var config = $"<Trigger Directory=\"{agent.TempFolder}\" Delay=\"\" />";
                var before = agent.PulseTrigger("FolderTrigger", config);
                var file = Path.Combine(agent.TempFolder, "new.txt");
                File.WriteAllText(file, "x");
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(5));
                Assert.True(agent.PulseTrigger("FolderTrigger", config) > before);
            }
        }

        [Fact]
        public void TimeIntervalTrigger_FiresInsideTheWindow()
        {
            using (var agent = new AgentHarness())
            {
                // every day, every 30 minutes from midnight; the pulse covers the last hour
                var config = "<Trigger Days=\"127\" StartTime=\"00:00:00\" EndTime=\"23:59:59\" Interval=\"00:30:00\" />";
                Assert.NotEqual(0, agent.PulseTrigger("TimeIntervalTrigger", config, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow));
            }
        }

        [Fact]
        public void TimeIntervalTrigger_ZeroIntervalFiresAtTheStart()
        {
            var now = DateTime.UtcNow;
            if (now.TimeOfDay < TimeSpan.FromMinutes(5))
                return; // the window would cross midnight

            var at = new TimeSpan(now.Hour, now.Minute, 0) - TimeSpan.FromMinutes(1);
            using (var agent = new AgentHarness())
            {
                var config = $"<Trigger Days=\"127\" StartTime=\"{at}\" EndTime=\"23:59:59\" Interval=\"00:00:00\" />";
                Assert.Equal(now.Date.Add(at).ToFileTimeUtc(), agent.PulseTrigger("TimeIntervalTrigger", config, now.AddMinutes(-3), now));
            }
        }

        [Fact]
        public void TimeTrigger_SavedTimesWithAQuoteReadBack()
        {
            var trigger = new Belverel.Console.Triggers.TimeTrigger();
            var saved = trigger.TransformMessage(new Belverel.Console.Triggers.TimeTriggerData { StartTime = "{{ \"08:00\" }}", EndTime = "{{ 'a' & 'b' }}" });
            var read = trigger.TransformMessage(saved);
            Assert.Equal("{{ \"08:00\" }}", read.StartTime);
            Assert.Equal("{{ 'a' & 'b' }}", read.EndTime);
        }

        [Fact]
        public void TimeAndDateTriggers_FireAtTheirTime()
        {
            var now = DateTime.UtcNow;
            if (now.TimeOfDay < TimeSpan.FromMinutes(5) || now.TimeOfDay > new TimeSpan(23, 50, 0))
                return; // the window would cross midnight

            var at = new TimeSpan(now.Hour, now.Minute, 0) - TimeSpan.FromMinutes(1);
            using (var agent = new AgentHarness())
            {
                var expected = now.Date.Add(at).ToFileTimeUtc();
                Assert.Equal(expected, agent.PulseTrigger("TimeTrigger", $"<Trigger Months=\"4095\" Occurrence=\"Every\" Days=\"127\" StartTime=\"{at}\" EndTime=\"23:59:59\" />", now.AddMinutes(-3), now));
                Assert.Equal(0, agent.PulseTrigger("TimeTrigger", $"<Trigger Months=\"4095\" Occurrence=\"Every\" Days=\"127\" StartTime=\"{at}\" EndTime=\"23:59:59\" />", now.AddSeconds(-10), now));
                Assert.Equal(expected, agent.PulseTrigger("DateTrigger", $"<Trigger Months=\"4095\" Occurrence=\"{now.Day}\" StartTime=\"{at}\" />", now.AddMinutes(-3), now));
            }
        }

        [Fact]
        public void HttpJsonXmlTriggers_ReadTheDate()
        {
            using (var agent = new AgentHarness())
            using (var text = new LocalHttp(r => "2024-05-06T07:08:09Z"))
            using (var json = new LocalHttp(r => "{\"data\":{\"modified\":\"2024-05-06T07:08:09Z\"}}", "application/json"))
            using (var xml = new LocalHttp(r => "<feed><updated>2024-05-06T07:08:09Z</updated></feed>", "text/xml"))
            {
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("HttpTrigger", $"<Trigger Url=\"{text.Url}\" Method=\"GET\" Timeout=\"00:00:10\" />"));
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("JsonTrigger", $"<Trigger Url=\"{json.Url}\" Expression=\"$.data.modified\" Method=\"GET\" Timeout=\"00:00:10\" />"));
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("XmlTrigger", $"<Trigger Url=\"{xml.Url}\" Expression=\"/feed/updated\" Method=\"GET\" Timeout=\"00:00:10\" />"));
            }
        }

        [Fact]
        public void ODataTrigger_ReadsTheLatestDate()
        {
            const string metadata = "<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\"><edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"1.0\">" +
                "<Schema Namespace=\"Shop\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm\">" +
                "<EntityType Name=\"Order\"><Key><PropertyRef Name=\"ID\" /></Key><Property Name=\"ID\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"Modified\" Type=\"Edm.DateTime\" Nullable=\"true\" /></EntityType>" +
                "<EntityContainer Name=\"Shop\" m:IsDefaultEntityContainer=\"true\"><EntitySet Name=\"Orders\" EntityType=\"Shop.Order\" /></EntityContainer></Schema></edmx:DataServices></edmx:Edmx>";
            const string feed = "<feed xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" xmlns=\"http://www.w3.org/2005/Atom\">" +
                "<entry><id>1</id><content type=\"application/xml\"><m:properties><d:ID m:type=\"Edm.Int32\">1</d:ID><d:Modified m:type=\"Edm.DateTime\">2024-05-06T07:08:09</d:Modified></m:properties></content></entry>" +
                "<entry><id>2</id><content type=\"application/xml\"><m:properties><d:ID m:type=\"Edm.Int32\">2</d:ID><d:Modified m:type=\"Edm.DateTime\">2023-01-01T00:00:00</d:Modified></m:properties></content></entry></feed>";
            using (var agent = new AgentHarness())
            using (var service = new LocalHttp(r => r.Url.AbsolutePath.EndsWith("$metadata") ? metadata : feed, "application/xml"))
            {
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("ODataTrigger", $"<Trigger Url=\"{service.Url}svc\" Entity=\"Orders\" Field=\"Modified\" Command=\"\" Version=\"V2\" Timeout=\"00:00:10\" Username=\"\" Password=\"\" Domain=\"\" Delay=\"\" />"));
            }
        }

        [Fact]
        public void AtomTrigger_ReadsFeedUpdated()
        {
            using (var agent = new AgentHarness())
            using (var feed = new LocalHttp(r => "<?xml version=\"1.0\"?><feed version=\"0.3\" xmlns=\"http://purl.org/atom/ns#\"><title>t</title><modified>2024-05-06T07:08:09Z</modified></feed>", "application/atom+xml"))
            {
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("AtomTrigger", $"<Trigger FeedUrl=\"{feed.Url}\" Timeout=\"00:00:10\" />"));
            }
        }

        [Fact]
        public void ChangeServiceAndWebListTriggers_ReadLastChange()
        {
            using (var agent = new AgentHarness())
            using (var change = new LocalHttp(r => "{\"lastchange\":\"2024-05-06T07:08:09Z\"}", "application/json"))
            using (var list = new LocalHttp(r => r.Url.AbsolutePath.EndsWith("/list/orders/lastchange") ? "\"2024-05-06T07:08:09Z\"" : "null", "application/json"))
            {
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("BelverelChangeTrigger", $"<Trigger ServiceUrl=\"{change.Url}\" ChangeGuid=\"{Guid.NewGuid()}\" Timeout=\"00:00:10\" />"));
                Assert.Equal(When.ToFileTimeUtc(), agent.PulseTrigger("WebListTrigger", $"<Trigger WorkstreamUrl=\"{list.Url}\" ListName=\"orders\" />"));

                // the Change Service step marks the change the trigger watches
                var changeGuid = Guid.NewGuid();
                Succeeded(agent.RunStep("BelverelChangeStepHandler", $"<Command ServiceUrl=\"{change.Url}\" ChangeGuid=\"{changeGuid}\" Timeout=\"00:00:10\" />"));
            }
        }

        [Fact]
        public void ExchangeTrigger_ReadsTheStandInMailbox()
        {
            using (var agent = new AgentHarness())
            {
                var received = DateTime.UtcNow.AddMinutes(-5);
                var inbox = Path.Combine(agent.TempFolder, "store", "orders@example.test", "Inbox");
                Directory.CreateDirectory(inbox);
                File.WriteAllText(Path.Combine(inbox, "1.eml"), $"From: a@example.test\r\nDate: {received:r}\r\nSubject: order\r\n\r\nbody");

                var value = agent.PulseTrigger("ExchangeTrigger", $"<Trigger ExchangeUrl=\"{new Uri(Path.Combine(agent.TempFolder, "store"))}\" Mailbox=\"orders@example.test\" Username=\"\" Password=\"\" />");
                Assert.Equal(new DateTime(received.Ticks - received.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc).ToFileTimeUtc(), value);
            }
        }
    }
}
