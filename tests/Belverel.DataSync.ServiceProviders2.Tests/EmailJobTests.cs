using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// Email reader (044) against the Independentsoft.Exchange stand-in store: a mail folder of .eml files in a
    /// mailbox folder, reached through a file:// ExchangeServerUrl.
    /// </summary>
    public class EmailJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Email = "Belverel.DataSync.Providers.Email.EmailDataSourceReader, Belverel.DataSync.Providers.Email";

        [Fact]
        public void MailFolder_IsReadFromTheMailbox()
        {
            var store = JobRunner.TempFolder();
            var inbox = Directory.CreateDirectory(Path.Combine(store, "alice@example.test", "Inbox")).FullName;
            var sent = Directory.CreateDirectory(Path.Combine(store, "alice@example.test", "SentItems")).FullName;
            File.WriteAllText(Path.Combine(inbox, "1.eml"), "From: Bob Smith <bob@example.test>\r\nTo: alice@example.test, carol@example.test\r\nSubject: =?utf-8?B?UXVvdGUg4oKsMTA=?=\r\nDate: Tue, 1 Dec 2026 10:00:00 +0000\r\n\r\nHello Alice\r\n");
            File.WriteAllText(Path.Combine(inbox, "2.eml"), "From: dan@example.test\r\nTo: alice@example.test\r\nSubject: Report\r\nDate: Wed, 2 Dec 2026 09:30:00 +0000\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/html; charset=utf-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\n<p>See =E2=82=AC</p>\r\n--b1\r\nContent-Type: text/csv; name=\"r.csv\"\r\nContent-Disposition: attachment; filename=\"r.csv\"\r\n\r\na,b\r\n--b1--\r\n");
            File.WriteAllText(Path.Combine(sent, "3.eml"), "From: alice@example.test\r\nTo: bob@example.test\r\nSubject: Sent\r\n\r\nBye\r\n");

            var root = JobRunner.TempFolder();
            var csv = Path.Combine(root, "mail.csv");
            File.WriteAllText(csv, "Subject,From,ToRecipients,SentTime,BodyPlainText,BodyHtmlText,HasAttachments\r\n");
            var project = JobRunner.WriteProject(root,
                Email, new Dictionary<string, string> { { "ExchangeServerUrl", new Uri(store).AbsoluteUri }, { "Mailbox", "alice@example.test" }, { "Folder", "Inbox" } },
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                new[] { new MapColumn("Subject", typeof(string), true), new MapColumn("From", typeof(string)), new MapColumn("ToRecipients", typeof(string)), new MapColumn("SentTime", typeof(DateTime)),
                        new MapColumn("BodyPlainText", typeof(string)), new MapColumn("BodyHtmlText", typeof(string)), new MapColumn("HasAttachments", typeof(bool)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            var lines = File.ReadAllLines(csv);
            Assert.Equal(3, lines.Length);
            Assert.Contains("\"Quote €10\",\"bob@example.test\",\"alice@example.test;carol@example.test\"", lines[1] + lines[2]);
            Assert.Contains("\"Report\",\"dan@example.test\",\"alice@example.test\"", lines[1] + lines[2]);
            Assert.Contains("\"Hello Alice\"", lines[1] + lines[2]);
            Assert.Contains("\"<p>See €</p>\",True", lines[1] + lines[2]);
            Assert.DoesNotContain("Sent", lines[1] + lines[2]);
        }
    }
}
