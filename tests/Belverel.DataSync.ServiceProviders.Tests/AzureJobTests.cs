using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Azure.Data.Tables;
using Azure.Storage;
using Azure.Storage.Blobs;
using Xunit;

namespace Belverel.DataSync.ServiceProviders.Tests
{
    /// <summary>
    /// Azure Table and Blob jobs against azurite on 127.0.0.1, each run from a .dsprj.
    /// </summary>
    [Collection("StandIns")]
    public class AzureJobTests
    {
        private const string Table = "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure";
        private const string Blob = "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure";
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Files = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";

        private static readonly MapColumn[] PeopleMap =
        {
            new MapColumn("PartitionKey", typeof(string), true), new MapColumn("RowKey", typeof(string), true),
            new MapColumn("Name", typeof(string)), new MapColumn("Age", typeof(int))
        };

        [Fact]
        public void TableJob_WritesInBatchesThenReadsBack()
        {
            StandIns.Azure();
            var tableName = "people" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var service = new TableServiceClient(new Uri("http://127.0.0.1:10002/" + StandIns.AzureAccount), new TableSharedKeyCredential(StandIns.AzureAccount, StandIns.AzureKey));
            var client = service.GetTableClient(tableName);
            client.CreateIfNotExists();
            client.AddEntity(new TableEntity("uk", "2") { { "Name", "Robert" }, { "Age", 40 } });

            var root = JobRunner.TempFolder();
            var source = Path.Combine(root, "people.csv");
            File.WriteAllText(source, "PartitionKey,RowKey,Name,Age\r\nuk,1,Alice,30\r\nuk,2,Bob,41\r\nuk,3,Carol,52\r\nfr,4,Dan,23\r\n");

            var azure = new Dictionary<string, string>
            {
                { "AccountName", StandIns.AzureAccount }, { "AccessKey", StandIns.AzureKey }, { "TableName", tableName },
                { "UpdateBatchSize", "2" }, { "Column", "Name;System.String\nAge;System.Int32" }
            };

            var write = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "write")).FullName,
                Csv, new Dictionary<string, string> { { "FileName", source } }, Table, azure, PeopleMap);
            var result = JobRunner.Run(write);

            Assert.Equal(3, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Empty(result.Messages);
            var stored = client.Query<TableEntity>().OrderBy(e => e.RowKey).Select(e => $"{e.PartitionKey}/{e.RowKey}/{e.GetString("Name")}/{e.GetInt32("Age")}").ToList();
            Assert.Equal(new[] { "uk/1/Alice/30", "uk/2/Bob/41", "uk/3/Carol/52", "fr/4/Dan/23" }, stored);

            // Table -> CSV with a filter.
            var target = Path.Combine(root, "uk.csv");
            File.WriteAllText(target, "PartitionKey,RowKey,Name,Age\r\n");
            azure["TableFilter"] = "PartitionKey eq 'uk'";
            var read = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "read")).FullName,
                Table, azure, Csv, new Dictionary<string, string> { { "FileName", target } }, PeopleMap);
            result = JobRunner.Run(read);

            Assert.Equal(3, result.Added);
            Assert.Equal(4, File.ReadAllLines(target).Length);
            Assert.Contains("\"uk\",\"3\",\"Carol\",52", File.ReadAllLines(target));
        }

        [Fact]
        public void BlobJob_DownloadsContainerFiles()
        {
            StandIns.Azure();
            var containerName = "files" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var blobs = new BlobServiceClient(new Uri("http://127.0.0.1:10000/" + StandIns.AzureAccount), new StorageSharedKeyCredential(StandIns.AzureAccount, StandIns.AzureKey));
            var container = blobs.GetBlobContainerClient(containerName);
            container.CreateIfNotExists();
            container.UploadBlob("a.txt", new MemoryStream(Encoding.UTF8.GetBytes("alpha")));
            container.UploadBlob("docs/b.txt", new MemoryStream(Encoding.UTF8.GetBytes("bravo!")));

            var root = JobRunner.TempFolder();
            var dst = Directory.CreateDirectory(Path.Combine(root, "dst")).FullName;
            var project = JobRunner.WriteProject(root,
                Blob, new Dictionary<string, string>
                {
                    { "AccountName", StandIns.AzureAccount }, { "AccessKey", StandIns.AzureKey }, { "ContainerName", containerName }, { "WebFriendlyPaths", "True" }
                },
                Files, new Dictionary<string, string> { { "Path", dst } },
                new[] { new MapColumn("FullFileName", typeof(string), true), new MapColumn("Length", typeof(long)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dst, "a.txt")));
            Assert.Equal("bravo!", File.ReadAllText(Path.Combine(dst, "docs", "b.txt")));
        }
    }
}
