using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Belverel.DataSync.Providers;
using Independentsoft.Exchange;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// Email report target (044) with the parameters the Studio's Create Email Dataset action gives it: the rows
    /// are sent as one mail through the library connection's Exchange service (the stand-in store).
    /// </summary>
    public class EmailReportJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Report = "Belverel.DataSync.Providers.Email.EmailReport.EmailReportDataSourceReader, Belverel.DataSync.Providers.Email";

        [Fact]
        public void Rows_AreSentAsOneMailWithTableAndCsvAttachment()
        {
            var store = JobRunner.TempFolder();
            var root = JobRunner.TempFolder();
            var connection = new ConnectionRegistryItem
            {
                Key = "Mail",
                DataType = Report,
                Parameters = new List<ProviderParameter> { new ProviderParameter("ExchangeServerUrl", new Uri(store).AbsoluteUri), new ProviderParameter("Username", "reports@example.test"), new ProviderParameter("Password", "secret") }
            };
            File.WriteAllText(Path.Combine(root, "Mail.xml"), ConnectionRegistryItem.ToXmlString(connection));
            var csv = Path.Combine(root, "orders.csv");
            File.WriteAllText(csv, "Id,Product\r\n1,Widget\r\n2,\"Bolt <M6>\"\r\n");

            var project = JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                Report, new Dictionary<string, string>
                {
                    { "RegistryKey", "Mail" }, { "ToAddress", "bob@example.test" }, { "Subject", "Daily orders" }, { "HeaderText", "<h1>Orders</h1>" },
                    { "Body", "<p>Today:</p>" }, { "FooterText", "<p>Reports</p>" }, { "Attachment", "True" }, { "AttachmentName", "orders.csv" },
                    { "Column", "Id;System.Int32\nProduct;System.String" }
                },
                new[] { new MapColumn("Id", typeof(int), true), new MapColumn("Product", typeof(string)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            var inbox = new Service(new Uri(store).AbsoluteUri, null).FindItem(new StandardFolderId(StandardFolder.Inbox, new Mailbox("bob@example.test")), new List<PropertyPath>()).Items;
            var mail = Assert.IsType<Message>(Assert.Single(inbox));
            Assert.Equal("Daily orders", mail.Subject);
            Assert.Equal("reports@example.test", mail.From.EmailAddress);
            Assert.True(mail.HasAttachments);
            Assert.Contains("<h1>Orders</h1><p>Today:</p><table border=\"1\"><tr><th>Id</th><th>Product</th></tr>", mail.BodyHtmlText);
            Assert.Contains("<tr><td>1</td><td>Widget</td></tr><tr><td>2</td><td>Bolt &lt;M6&gt;</td></tr></table><p>Reports</p>", mail.BodyHtmlText);
            Assert.Single(Directory.GetFiles(Path.Combine(store, "reports@example.test", "SentItems")));
            Assert.Empty(Directory.GetFiles(Path.Combine(store, "reports@example.test", "Drafts")));

            var eml = File.ReadAllText(Directory.GetFiles(Path.Combine(store, "bob@example.test", "Inbox")).Single());
            var part = Regex.Match(eml, "filename=\"orders.csv\"\r\nContent-Transfer-Encoding: base64\r\n\r\n([A-Za-z0-9+/=\r\n]+?)\r\n--").Groups[1].Value;
            Assert.Equal("\"Id\",\"Product\"\r\n\"1\",\"Widget\"\r\n\"2\",\"Bolt <M6>\"\r\n", Encoding.UTF8.GetString(Convert.FromBase64String(part)).Replace(Environment.NewLine, "\r\n"));
        }
    }
}
