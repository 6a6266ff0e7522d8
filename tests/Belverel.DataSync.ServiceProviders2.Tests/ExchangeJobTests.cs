using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.DataSync.Providers.ExchangeWebServices;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// Exchange Web Services readers (045) against the Independentsoft.Exchange stand-in store: a folder per
    /// mailbox with Contacts / Calendar / Tasks folders of item files, reached through a file:// ExchangeUrl.
    /// </summary>
    public class ExchangeJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Contacts = "Belverel.DataSync.Providers.ExchangeWebServices.ExchangeContactDataSourceReader, Belverel.DataSync.Providers.ExchangeWebServices";
        private const string Calendar = "Belverel.DataSync.Providers.ExchangeWebServices.ExchangeCalendarDataSourceReader, Belverel.DataSync.Providers.ExchangeWebServices";
        private const string Tasks = "Belverel.DataSync.Providers.ExchangeWebServices.ExchangeTaskDataSourceReader, Belverel.DataSync.Providers.ExchangeWebServices";

        private static string Store(out string mailbox)
        {
            var store = JobRunner.TempFolder();
            mailbox = "alice@example.test";
            var root = Path.Combine(store, mailbox);
            Directory.CreateDirectory(Path.Combine(root, "Inbox"));

            var contacts = Directory.CreateDirectory(Path.Combine(root, "Contacts")).FullName;
            File.WriteAllText(Path.Combine(contacts, "1.xml"), "<Contact><GivenName>Bob</GivenName><Surname>Smith</Surname><Email1Address>bob@example.test</Email1Address><Categories>Customers</Categories></Contact>");
            File.WriteAllText(Path.Combine(contacts, "2.xml"), "<Contact><GivenName>Carol</GivenName><Surname>Jones</Surname><Email1Address>carol@example.test</Email1Address><Categories>Staff, Customers</Categories></Contact>");
            File.WriteAllText(Path.Combine(contacts, "3.xml"), "<Contact><GivenName>Dan</GivenName><Surname>Brown</Surname><Categories>Staff</Categories></Contact>");

            var calendar = Directory.CreateDirectory(Path.Combine(root, "Calendar")).FullName;
            var today = DateTime.Today;
            File.WriteAllText(Path.Combine(calendar, "near.xml"), $"<Appointment><Subject>Review</Subject><StartTime>{today.AddDays(2):s}</StartTime><EndTime>{today.AddDays(2).AddHours(1):s}</EndTime><Organizer>bob@example.test</Organizer><RequiredAttendees><Attendee>carol@example.test</Attendee><Attendee>dan@example.test</Attendee></RequiredAttendees><BodyHtmlText>&lt;p&gt;Agenda&lt;/p&gt;</BodyHtmlText></Appointment>");
            File.WriteAllText(Path.Combine(calendar, "far.xml"), $"<Appointment><Subject>Old</Subject><StartTime>{today.AddDays(-100):s}</StartTime><EndTime>{today.AddDays(-100).AddHours(1):s}</EndTime></Appointment>");

            var tasks = Directory.CreateDirectory(Path.Combine(root, "Tasks")).FullName;
            File.WriteAllText(Path.Combine(tasks, "t.xml"), "<Task><Subject>Send report</Subject><PercentComplete>50</PercentComplete><IsComplete>false</IsComplete></Task>");

            return new Uri(store).AbsoluteUri;
        }

        [Fact]
        public void ContactsCalendarAndTasks_AreReadFromTheMailbox()
        {
            var url = Store(out var mailbox);
            var root = JobRunner.TempFolder();

            // Contacts with the category "Customers" -> CSV.
            var csv = Path.Combine(root, "contacts.csv");
            File.WriteAllText(csv, "GivenName,Surname,Email1Address,Mailbox\r\n");
            var project = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "c")).FullName,
                Contacts, new Dictionary<string, string> { { "ExchangeUrl", url }, { "MailBox", mailbox }, { "Filter.ByCategory", "Customers" } },
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                new[] { new MapColumn("GivenName", typeof(string), true), new MapColumn("Surname", typeof(string)), new MapColumn("Email1Address", typeof(string)), new MapColumn("Mailbox", typeof(string)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "GivenName,Surname,Email1Address,Mailbox", "\"Bob\",\"Smith\",\"bob@example.test\",\"alice@example.test\"", "\"Carol\",\"Jones\",\"carol@example.test\",\"alice@example.test\"" }, File.ReadAllLines(csv));

            // Appointments in the default window (15 days back and forward), with attendees and the HTML body.
            csv = Path.Combine(root, "calendar.csv");
            File.WriteAllText(csv, "Subject,Organizer,RequiredAttendees,BodyHtmlText\r\n");
            project = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "a")).FullName,
                Calendar, new Dictionary<string, string> { { "ExchangeUrl", url }, { "MailBox", mailbox } },
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                new[] { new MapColumn("Subject", typeof(string), true), new MapColumn("Organizer", typeof(string)), new MapColumn("RequiredAttendees", typeof(string)), new MapColumn("BodyHtmlText", typeof(string)) });

            result = JobRunner.Run(project);

            Assert.Equal(1, result.Added);
            var line = File.ReadAllLines(csv)[1];
            Assert.Equal("\"Review\",\"bob@example.test\",\"carol@example.test;dan@example.test\",\"<p>Agenda</p>\"", line);

            // Tasks.
            csv = Path.Combine(root, "tasks.csv");
            File.WriteAllText(csv, "Subject,PercentComplete,IsComplete\r\n");
            project = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "t")).FullName,
                Tasks, new Dictionary<string, string> { { "ExchangeUrl", url }, { "MailBox", mailbox } },
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                new[] { new MapColumn("Subject", typeof(string), true), new MapColumn("PercentComplete", typeof(double)), new MapColumn("IsComplete", typeof(bool)) });

            result = JobRunner.Run(project);

            Assert.Equal(1, result.Added);
            Assert.Equal("\"Send report\",50,False", File.ReadAllLines(csv)[1]);
        }

        [Fact]
        public void Validate_WithoutExchangeClaim_RefusesRuntimeButAllowsDesigner()
        {
            var reader = new ExchangeContactDataSourceReader();

            using (var request = new LicenseValidatorRequest { Mode = LicenseValidatorRequestMode.Export })
            {
                var response = reader.Validate(request);
                Assert.False(response.IsValid);
                Assert.Equal("A Exchange Runtime License is required.", response.ReasonText);
            }

            using (var request = new LicenseValidatorRequest { Mode = LicenseValidatorRequestMode.Designer })
            {
                Assert.True(reader.Validate(request).IsValid);
            }
        }

        [Fact]
        public void UnknownMailbox_FailsTheRunWhenFailOnMailboxAccessError()
        {
            var url = Store(out _);
            var root = JobRunner.TempFolder();
            var csv = Path.Combine(root, "contacts.csv");
            File.WriteAllText(csv, "GivenName\r\n");

            // A name the store cannot resolve is skipped; a mailbox without a Contacts folder fails the run.
            var missingFolder = Path.Combine(new Uri(url).LocalPath, "nobox@example.test", "Inbox");
            Directory.CreateDirectory(missingFolder);
            var project = JobRunner.WriteProject(root,
                Contacts, new Dictionary<string, string> { { "ExchangeUrl", url }, { "MailBox", "ghost@example.test\nnobox@example.test" } },
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                new[] { new MapColumn("GivenName", typeof(string), true) });

            var error = Assert.Throws<ApplicationException>(() => JobRunner.Run(project));
            Assert.Contains("nobox@example.test", error.Message);
        }
    }
}
