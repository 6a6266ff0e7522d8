using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    public class RssJobTests
    {
        private const string RssType = "Belverel.DataSync.Providers.Rss.RssDataSourceReader, Belverel.DataSync.Providers.Rss";

        private static string Feed(string file, params string[] items)
        {
            File.WriteAllText(file, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Feed</title><link>http://127.0.0.1/</link><description>d</description>"
                + string.Concat(items.Select(i => { var p = i.Split('|'); return $"<item><guid>{p[0]}</guid><title>{p[1]}</title><link>http://127.0.0.1/{p[0]}</link></item>"; }))
                + "</channel></rss>");
            return file;
        }

        private static readonly MapColumn[] Map =
        {
            new MapColumn("Guid", typeof(string), true),
            new MapColumn("Title", typeof(string)),
            new MapColumn("Link", typeof(string))
        };

        private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> Params(string file) =>
            JobRunner.P("XmlDocumentUrl", file, "XmlItemElementXPath", "//item",
                "Column", "Guid;guid;System.String", "Column", "Title;title;System.String", "Column", "Link;link;System.String");

        [Fact]
        public void RssToRss_ReadsItemsByXPathAndRewritesTheFeed()
        {
            var dir = JobRunner.TempFolder();
            var src = Feed(Path.Combine(dir, "in.xml"), "g1|One", "g2|Two", "g3|Three");
            var dst = Feed(Path.Combine(dir, "out.xml"), "g2|Old two", "g9|Gone");

            var project = JobRunner.WriteProject(dir, RssType, Params(src), RssType, Params(dst), Map);
            var result = JobRunner.Run(project);

            Assert.Equal(3, result.SourceTable.Rows.Count);
            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);

            var doc = new XmlDocument();
            doc.Load(dst);
            Assert.Equal("2.0", doc.DocumentElement.GetAttribute("version"));
            var items = doc.SelectNodes("//item").Cast<XmlNode>().Select(n => n["guid"].InnerText + "|" + n["title"].InnerText).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { "g1|One", "g2|Two", "g3|Three" }, items);
            Assert.False(File.Exists(dst + ".tmp"));
        }

        [Fact]
        public void Reader_BuildsTheSchemaOfAnXElementColumn()
        {
            var reader = new Belverel.DataSync.Providers.Rss.RssDataSourceReader();
            reader.Columns.Add(new Belverel.DataSync.Providers.Rss.XmlColumnProperty { Name = "Body", DataType = "System.Xml.Linq.XElement", XPathExpression = "description" });
            Assert.Contains(reader.GetDefaultDataSchema().Map, c => c.ColumnName == "Body");
        }

        [Fact]
        public void WebFeed_GetsTheNullWriter()
        {
            // Only a file feed can be written; a feed read over http is read-only.
            var reader = new Belverel.DataSync.Providers.Rss.RssDataSourceReader { XmlDocumentUrl = "http://127.0.0.1/feed.xml" };
            Assert.False(reader.ReadWrite);
            Assert.IsType<NullWriterDataSourceProvider>(reader.GetWriter());

            reader.XmlDocumentUrl = Path.Combine(JobRunner.TempFolder(), "feed.xml");
            Assert.True(reader.ReadWrite);
            Assert.IsType<Belverel.DataSync.Providers.Rss.RssDataSourceWriter>(reader.GetWriter());
        }
    }
}
