using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SimpleDB;
using Amazon.SimpleDB.Model;
using Xunit;

namespace Belverel.DataSync.ServiceProviders.Tests
{
    /// <summary>
    /// Amazon S3 (against fauxqs) and SimpleDB (against the stand-in store) jobs, each run from a .dsprj.
    /// </summary>
    [Collection("StandIns")]
    public class AmazonJobTests
    {
        private const string Files = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";
        private const string S3 = "Belverel.DataSync.Providers.AmazonS3.AmazonS3DataSourceReader, Belverel.DataSync.Providers.AmazonS3";
        private const string SimpleDb = "Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3";
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";

        private static readonly MapColumn[] FileMap = { new MapColumn("FullFileName", typeof(string), true), new MapColumn("Length", typeof(long)) };

        // Forward-slash paths, the form this (non-Windows) file system takes.
        private static Dictionary<string, string> S3Parameters(string bucket, string prefix) => new Dictionary<string, string>
        {
            { "AccessKeyID", StandIns.S3Key }, { "SecretAccessKey", StandIns.S3Secret }, { "Region", "USEast1" },
            { "BucketName", bucket }, { "Prefix", prefix }, { "WebFriendlyPaths", "True" }
        };

        private static AmazonS3Client Client()
        {
            StandIns.S3();
            return new AmazonS3Client(StandIns.S3Key, StandIns.S3Secret, RegionEndpoint.USEast1);
        }

        [Fact]
        public void S3Job_UploadsReplacesDeletesThenDownloads()
        {
            var bucket = "dssvc" + Guid.NewGuid().ToString("N").Substring(0, 12);
            using (var client = Client())
            {
                client.PutBucket(new PutBucketRequest { BucketName = bucket });
                client.PutObject(new PutObjectRequest { BucketName = bucket, Key = "data/a.txt", ContentBody = "old", UseChunkEncoding = false });
                client.PutObject(new PutObjectRequest { BucketName = bucket, Key = "data/stale.txt", ContentBody = "x", UseChunkEncoding = false });
                client.PutObject(new PutObjectRequest { BucketName = bucket, Key = "other/keep.txt", ContentBody = "keep", UseChunkEncoding = false });
            }

            var root = JobRunner.TempFolder();
            var src = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "world!");

            // Files -> S3 under the prefix "data": add sub/b.txt, replace a.txt, delete stale.txt.
            var upload = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                Files, new Dictionary<string, string> { { "Path", src } },
                S3, S3Parameters(bucket, "data"), FileMap);
            var result = JobRunner.Run(upload);

            Assert.Equal(1, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            Assert.Empty(result.Messages);

            using (var client = Client())
            {
                var keys = client.ListObjectsV2(new ListObjectsV2Request { BucketName = bucket }).S3Objects.Select(o => o.Key).OrderBy(k => k).ToList();
                Assert.Equal(new[] { "data/a.txt", "data/sub/b.txt", "other/keep.txt" }, keys);
                using (var body = client.GetObject(bucket, "data/a.txt").ResponseStream)
                using (var reader = new StreamReader(body))
                {
                    Assert.Equal("hello", reader.ReadToEnd());
                }
            }

            // S3 -> Files: list the prefix as file rows and download the bodies.
            var dst = Directory.CreateDirectory(Path.Combine(root, "dst")).FullName;
            var download = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                S3, S3Parameters(bucket, "data"),
                Files, new Dictionary<string, string> { { "Path", dst } }, FileMap);
            result = JobRunner.Run(download);

            Assert.Equal(2, result.Added);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dst, "a.txt")));
            Assert.Equal("world!", File.ReadAllText(Path.Combine(dst, "sub", "b.txt")));
        }

        [Fact]
        public void SimpleDbJob_ReadsDomainItemsIntoCsv()
        {
            var store = JobRunner.TempFolder();
            Environment.SetEnvironmentVariable("AWS_SIMPLEDB_LOCAL_PATH", store);
            using (var client = new AmazonSimpleDBClient("key", "secret", RegionEndpoint.USWest1))
            {
                client.CreateDomain(new CreateDomainRequest("people"));
                client.BatchPutAttributes(new BatchPutAttributesRequest("people", new List<ReplaceableItem>
                {
                    new ReplaceableItem("1", new List<ReplaceableAttribute> { new ReplaceableAttribute("Name", "Alice", true), new ReplaceableAttribute("City", "Leeds", true) }),
                    new ReplaceableItem("2", new List<ReplaceableAttribute> { new ReplaceableAttribute("Name", "Bob", true), new ReplaceableAttribute("City", "York", true) }),
                    new ReplaceableItem("3", new List<ReplaceableAttribute> { new ReplaceableAttribute("Name", "Carol", true), new ReplaceableAttribute("City", "Leeds", true) })
                }));
            }

            var root = JobRunner.TempFolder();
            var csv = Path.Combine(root, "people.csv");
            File.WriteAllText(csv, "ID,Name\r\n");

            var project = JobRunner.WriteProject(root,
                SimpleDb, new Dictionary<string, string>
                {
                    { "AccessKeyID", "key" }, { "SecretAccessKey", "secret" }, { "Region", "USWest1" }, { "Domain", "people" },
                    { "WhereFilter", "`City` = 'Leeds'" }, { "RequestLimit", "1" }, { "Column", "Name;System.String\nCity;System.String" }
                },
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                new[] { new MapColumn("ID", typeof(string), true), new MapColumn("Name", typeof(string)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "ID,Name", "\"1\",\"Alice\"", "\"3\",\"Carol\"" }, File.ReadAllLines(csv));
        }
    
        [Fact]
        public void SimpleDbWriter_PutsReplacesAndDeletesItems()
        {
            var store = JobRunner.TempFolder();
            Environment.SetEnvironmentVariable("AWS_SIMPLEDB_LOCAL_PATH", store);
            using (var client = new AmazonSimpleDBClient("key", "secret", RegionEndpoint.USWest1))
            {
                client.CreateDomain(new CreateDomainRequest("staff"));
                client.BatchPutAttributes(new BatchPutAttributesRequest("staff", new List<ReplaceableItem>
                {
                    new ReplaceableItem("1", new List<ReplaceableAttribute> { new ReplaceableAttribute("Name", "Alice", true), new ReplaceableAttribute("City", "Leeds", true) }),
                    new ReplaceableItem("9", new List<ReplaceableAttribute> { new ReplaceableAttribute("Name", "Gone", true) })
                }));
            }

            var root = JobRunner.TempFolder();
            var csv = Path.Combine(root, "staff.csv");
            File.WriteAllText(csv, "ID,Name,City\r\n1,Alice B,\r\n2,Bob,York\r\n3,Carol,Hull\r\n");

            var project = JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", csv } },
                SimpleDb, new Dictionary<string, string>
                {
                    { "AccessKeyID", "key" }, { "SecretAccessKey", "secret" }, { "Region", "USWest1" }, { "Domain", "staff" },
                    { "UpdateBatchSize", "2" }, { "Column", "Name;System.String\nCity;System.String" }
                },
                new[] { new MapColumn("ID", typeof(string), true), new MapColumn("Name", typeof(string)), new MapColumn("City", typeof(string)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            using (var client = new AmazonSimpleDBClient("key", "secret", RegionEndpoint.USWest1))
            {
                var items = client.Select(new SelectRequest("SELECT * FROM staff")).Items
                    .Select(i => i.Name + ":" + string.Join(",", i.Attributes.OrderBy(a => a.Name).Select(a => a.Name + "=" + a.Value))).ToList();
                Assert.Equal(new[] { "1:City=,Name=Alice B", "2:City=York,Name=Bob", "3:City=Hull,Name=Carol" }, items);
            }
        }
    }
}
