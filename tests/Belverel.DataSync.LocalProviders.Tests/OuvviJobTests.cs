using System.Linq;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    public class OuvviJobTests
    {
        [Fact]
        public void OuvviQueue_ReadsRowsByXPathFromTheGivenDocument()
        {
            var dir = JobRunner.TempFolder();
            var dst = SqliteJobTests.CreateDatabase(dir, "b.sqlite", "CREATE TABLE Queue (ID INTEGER PRIMARY KEY, Name TEXT)");
            const string document = "<q:queue xmlns:q=\"urn:q\"><q:item><q:id>1</q:id><q:name>First</q:name></q:item><q:item><q:id>2</q:id><q:name>Second</q:name></q:item></q:queue>";

            var project = JobRunner.WriteProject(dir,
                "Belverel.DataSync.Providers.Ouvvi.OuvviQueueDataSourceReader, Belverel.DataSync.Providers.Ouvvi",
                JobRunner.P("XmlItemElementXPath", "//q:item", "Namespace", "q;urn:q", "Column", "ID;q:id;System.Int32", "Column", "Name;q:name;System.String"),
                "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite",
                JobRunner.P("ConnectionString", dst, "SourceTable", "Queue"),
                new[] { new MapColumn("ID", typeof(int), true), new MapColumn("Name", typeof(string)) },
                document);

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "1|First", "2|Second" }, SqliteJobTests.Query(dst, "SELECT ID, Name FROM Queue ORDER BY ID"));
        }

        [Fact]
        public void OuvviQueue_MappedColumnWithNoXmlColumnIsLeftEmpty()
        {
            var dir = JobRunner.TempFolder();
            var dst = SqliteJobTests.CreateDatabase(dir, "b.sqlite", "CREATE TABLE Queue (ID INTEGER PRIMARY KEY, Name TEXT)");

            // Name stays in the map after its XML column was removed.
            var project = JobRunner.WriteProject(dir,
                "Belverel.DataSync.Providers.Ouvvi.OuvviQueueDataSourceReader, Belverel.DataSync.Providers.Ouvvi",
                JobRunner.P("XmlItemElementXPath", "//item", "Column", "ID;id;System.Int32"),
                "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite",
                JobRunner.P("ConnectionString", dst, "SourceTable", "Queue"),
                new[] { new MapColumn("ID", typeof(int), true), new MapColumn("Name", typeof(string)) },
                "<queue><item><id>1</id></item></queue>");

            var result = JobRunner.Run(project);

            Assert.Equal(1, result.Added);
            Assert.Equal(new[] { "1|" }, SqliteJobTests.Query(dst, "SELECT ID, Name FROM Queue"));
        }
    }
}
