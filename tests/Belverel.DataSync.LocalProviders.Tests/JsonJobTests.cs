using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    public class JsonJobTests
    {
        private const string JsonType = "Belverel.DataSync.Providers.Json.JsonDatasourceReader, Belverel.DataSync.Providers.Json";
        private const string SchemaAction = "<Action name=\"GetDataSchema\"><StaticSchemaMap><Column name=\"ID\" data-type=\"System.Int32\" unique=\"true\" /><Column name=\"Name\" data-type=\"System.String\" /></StaticSchemaMap></Action>";

        private static readonly MapColumn[] Map = { new MapColumn("ID", typeof(int), true), new MapColumn("Name", typeof(string)) };

        private static string Run(string dir, string configurationXml, params string[] readerParameters)
        {
            var dst = SqliteJobTests.CreateDatabase(dir, "b.sqlite", "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT)");
            var parameters = JobRunner.P(readerParameters);
            parameters.Add(new KeyValuePair<string, string>("Datasource", "People"));
            var project = JobRunner.WriteProject(dir, JsonType, parameters,
                "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite",
                JobRunner.P("ConnectionString", dst, "SourceTable", "People"), Map, configurationXml);
            JobRunner.Run(project);
            return string.Join(",", SqliteJobTests.Query(dst, "SELECT ID, Name FROM People ORDER BY ID"));
        }

        [Fact]
        public void ReadFile_ForEachFileTransformsItsItemsIntoRows()
        {
            var dir = JobRunner.TempFolder();
            File.WriteAllText(Path.Combine(dir, "index.json"), "{\"files\":[{\"file\":\"a.json\"},{\"file\":\"b.json\"}]}");
            File.WriteAllText(Path.Combine(dir, "a.json"), "{\"people\":[{\"ID\":1,\"Name\":\"Ann\"},{\"ID\":2,\"Name\":\"Bob\"}]}");
            File.WriteAllText(Path.Combine(dir, "b.json"), "{\"people\":[{\"ID\":3,\"Name\":\"Cy\"}]}");

            var config = "<Connector name=\"Files\"><Parameter name=\"Folder\" value=\"unset\" /><Datasource name=\"People\">" + SchemaAction
                + "<Action name=\"GetDataTable\"><ReadFile path=\"{Folder}/index.json\"><ForEach path=\"files\"><ReadFile path=\"{Folder}/{$file}\"><DataTableTransform path=\"people\" /></ReadFile></ForEach></ReadFile></Action>"
                + "</Datasource></Connector>";

            Assert.Equal("1|Ann,2|Bob,3|Cy", Run(dir, config, "Folder", dir));
        }

        [Fact]
        public void ReadFile_PrefixOfAForEachEndsWithItsItems()
        {
            var dir = JobRunner.TempFolder();
            File.WriteAllText(Path.Combine(dir, "index.json"), "{\"last\":\"c.json\",\"files\":[{\"file\":\"a.json\"}]}");
            File.WriteAllText(Path.Combine(dir, "a.json"), "{\"parts\":[{\"file\":\"b.json\"}]}");
            File.WriteAllText(Path.Combine(dir, "b.json"), "{\"people\":[{\"ID\":1,\"Name\":\"Ann\"}]}");
            File.WriteAllText(Path.Combine(dir, "c.json"), "{\"people\":[{\"ID\":2,\"Name\":\"Bob\"}]}");

            // The nested loop has no prefix, and the last step runs after the prefixed loop: both read plain "$name"s.
            var config = "<Connector name=\"Files\"><Parameter name=\"Folder\" value=\"unset\" /><Datasource name=\"People\">" + SchemaAction
                + "<Action name=\"GetDataTable\"><ReadFile path=\"{Folder}/index.json\"><ForEach path=\"files\" prefix=\"f\"><ReadFile path=\"{Folder}/{$f.file}\">"
                + "<ForEach path=\"parts\"><ReadFile path=\"{Folder}/{$file}\"><DataTableTransform path=\"people\" /></ReadFile></ForEach></ReadFile></ForEach>"
                + "<ReadFile path=\"{Folder}/{$last}\"><DataTableTransform path=\"people\" /></ReadFile></ReadFile></Action>"
                + "</Datasource></Connector>";

            Assert.Equal("1|Ann,2|Bob", Run(dir, config, "Folder", dir));
        }

        /// <summary>A JSON web service on 127.0.0.1: each request is answered by the handler.</summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener _http = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly string Url;

            public LocalServer(Func<HttpListenerContext, string, string> handler)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                Url = $"http://127.0.0.1:{port}/";
                _http.Prefixes.Add(Url);
                _http.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (_http.IsListening)
                        {
                            var ctx = _http.GetContext();
                            string body;
                            using (var reader = new StreamReader(ctx.Request.InputStream))
                                body = reader.ReadToEnd();
                            lock (Requests) Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                            var bytes = Encoding.UTF8.GetBytes(handler(ctx, body));
                            ctx.Response.ContentType = "application/json";
                            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                    catch (InvalidOperationException) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                _http.Stop();
                _http.Close();
            }
        }

        [Fact]
        public void FetchWithPaging_SendsBasicAndHeaderAuthAndReadsEveryPage()
        {
            var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:secret"));
            using (var server = new LocalServer((ctx, body) =>
            {
                if (ctx.Request.Headers["Authorization"] != basic || ctx.Request.Headers["X-Api-Key"] != "k1")
                {
                    ctx.Response.StatusCode = 401;
                    return "{}";
                }
                switch (ctx.Request.QueryString["page"])
                {
                    case "1": return "{\"items\":[{\"ID\":1,\"Name\":\"Ann\"},{\"ID\":2,\"Name\":\"Bob\"}]}";
                    case "2": return "{\"items\":[{\"ID\":3,\"Name\":\"Cy\"}]}";
                    default: return "{\"items\":[]}";
                }
            }))
            {
                var config = "<Connector name=\"Api\"><Parameter name=\"BaseUrl\" value=\"unset\" />"
                    + "<Authentication><BasicAuth username=\"user\" password=\"secret\" /><HttpHeader name=\"X-Api-Key\" value=\"k1\" /></Authentication>"
                    + "<Datasource name=\"People\">" + SchemaAction
                    + "<Action name=\"GetDataTable\"><PagingRequest path=\"items\"><Fetch url=\"{BaseUrl}people?page={PagingRequest.Page}\"><DataTableTransform path=\"items\" /></Fetch></PagingRequest></Action>"
                    + "</Datasource></Connector>";

                Assert.Equal("1|Ann,2|Bob,3|Cy", Run(JobRunner.TempFolder(), config, "BaseUrl", server.Url));
                Assert.Equal(new[] { "GET /people?page=1 ", "GET /people?page=2 ", "GET /people?page=3 " }, server.Requests.ToArray());
            }
        }

        [Fact]
        public void DefaultWriter_PostsPutsAndDeletesItemsOfTheService()
        {
            var items = new SortedDictionary<int, string> { { 2, "Bobby" }, { 9, "Old" } };
            using (var server = new LocalServer((ctx, body) =>
            {
                var path = ctx.Request.Url.AbsolutePath;
                lock (items)
                {
                    switch (ctx.Request.HttpMethod)
                    {
                        case "GET":
                            return "{\"items\":[" + string.Join(",", items.Select(i => $"{{\"ID\":{i.Key},\"Name\":\"{i.Value}\"}}")) + "]}";
                        case "POST":
                        case "PUT":
                            var item = Newtonsoft.Json.Linq.JObject.Parse(body);
                            items[(int)item["ID"]] = (string)item["Name"];
                            return body;
                        case "DELETE":
                            items.Remove(int.Parse(path.Substring(path.LastIndexOf('/') + 1)));
                            return "{}";
                    }
                }
                return "{}";
            }))
            {
                var dir = JobRunner.TempFolder();
                var src = SqliteJobTests.CreateDatabase(dir, "a.sqlite",
                    "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT)",
                    "INSERT INTO People VALUES (1,'Ann'),(2,'Bob'),(3,'Cy')");
                var config = "<Connector name=\"Api\"><Parameter name=\"BaseUrl\" value=\"unset\" /><Datasource name=\"People\">" + SchemaAction
                    + "<Action name=\"GetDataTable\"><Fetch url=\"{BaseUrl}people\"><DataTableTransform path=\"items\"><IdentifierColumn path=\"ID\" type=\"System.Int32\" /></DataTableTransform></Fetch></Action>"
                    + "<Writer name=\"Default\"><AddItem method=\"POST\" url=\"{BaseUrl}people\" />"
                    + "<UpdateItem method=\"PUT\" url=\"{BaseUrl}people/{Identifier0}\" mode=\"AllColumns\" />"
                    + "<DeleteItem method=\"DELETE\" url=\"{BaseUrl}people/{Identifier0}\" mode=\"DirtyColumns\" /></Writer>"
                    + "</Datasource></Connector>";

                var project = JobRunner.WriteProject(dir,
                    "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite",
                    JobRunner.P("ConnectionString", src, "SourceTable", "People"),
                    JsonType, JobRunner.P("Datasource", "People", "BaseUrl", server.Url), Map,
                    destinationInitializationXml: config);

                var result = JobRunner.Run(project);

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Equal("1:Ann,2:Bob,3:Cy", string.Join(",", items.Select(i => i.Key + ":" + i.Value)));
                Assert.Contains(server.Requests, r => r.StartsWith("PUT /people/2 "));
                Assert.Contains(server.Requests, r => r.StartsWith("DELETE /people/9 "));
            }
        }
    }
}
