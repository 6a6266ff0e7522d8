using System.IO;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    public class AnalysisJobTests
    {
        private const string SqliteType = "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite";

        [Fact]
        public void GroupBy_SummarisesAnotherProjectsSource()
        {
            var dir = JobRunner.TempFolder();
            var sales = SqliteJobTests.CreateDatabase(dir, "sales.sqlite",
                "CREATE TABLE Sales (ID INTEGER PRIMARY KEY, Region TEXT, Amount REAL)",
                "INSERT INTO Sales VALUES (1,'North',10),(2,'North',5),(3,'South',7),(4,NULL,1)");
            var summary = SqliteJobTests.CreateDatabase(dir, "summary.sqlite",
                "CREATE TABLE Summary (Region TEXT PRIMARY KEY, Total REAL, Orders INTEGER, Largest REAL)");

            // The project whose source is analysed.
            var inner = Path.Combine(dir, "inner");
            Directory.CreateDirectory(inner);
            var innerProject = JobRunner.WriteProject(inner,
                SqliteType, JobRunner.P("ConnectionString", sales, "SourceTable", "Sales"),
                SqliteType, JobRunner.P("ConnectionString", sales, "SourceTable", "Sales"),
                new[] { new MapColumn("ID", typeof(int), true), new MapColumn("Region", typeof(string)), new MapColumn("Amount", typeof(double)) });

            var project = JobRunner.WriteProject(dir,
                "Belverel.DataSync.Providers.Analysis.AnalysisGroupByDataSourceReader, Belverel.DataSync.Providers.Analysis",
                JobRunner.P("Source", innerProject, "GroupBy", "Region",
                    "Value", "Total;Amount;Sum;System.Double", "Value", "Orders;Amount;Count;System.Int32", "Value", "Largest;Amount;Max;System.Double"),
                SqliteType, JobRunner.P("ConnectionString", summary, "SourceTable", "Summary"),
                new[] { new MapColumn("Region", typeof(string), true), new MapColumn("Total", typeof(double)), new MapColumn("Orders", typeof(int)), new MapColumn("Largest", typeof(double)) });

            var result = JobRunner.Run(project);

            // The row with no Region is left out, as ExcludeNullValues is on by default.
            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "North|15|2|10", "South|7|1|7" }, SqliteJobTests.Query(summary, "SELECT Region, Total, Orders, Largest FROM Summary ORDER BY Region"));
        }

        [Fact]
        public void GroupBy_MergesTwoSourceProjectsIntoOneRowPerGroup()
        {
            var dir = JobRunner.TempFolder();
            var sales = SqliteJobTests.CreateDatabase(dir, "sales.sqlite",
                "CREATE TABLE Sales (ID INTEGER PRIMARY KEY, Region TEXT, Amount REAL)",
                "INSERT INTO Sales VALUES (1,'North',10),(2,'South',7)");
            var summary = SqliteJobTests.CreateDatabase(dir, "summary.sqlite", "CREATE TABLE Summary (Region TEXT PRIMARY KEY, Total REAL)");
            var inner = Path.Combine(dir, "inner");
            Directory.CreateDirectory(inner);
            var innerProject = JobRunner.WriteProject(inner,
                SqliteType, JobRunner.P("ConnectionString", sales, "SourceTable", "Sales"),
                SqliteType, JobRunner.P("ConnectionString", sales, "SourceTable", "Sales"),
                new[] { new MapColumn("ID", typeof(int), true), new MapColumn("Region", typeof(string)), new MapColumn("Amount", typeof(double)) });

            // The same project read twice: each group is written once, with both projects' rows.
            var project = JobRunner.WriteProject(dir,
                "Belverel.DataSync.Providers.Analysis.AnalysisGroupByDataSourceReader, Belverel.DataSync.Providers.Analysis",
                JobRunner.P("Source", innerProject, "Source", innerProject, "GroupBy", "Region", "Value", "Total;Amount;Sum;System.Double"),
                SqliteType, JobRunner.P("ConnectionString", summary, "SourceTable", "Summary"),
                new[] { new MapColumn("Region", typeof(string), true), new MapColumn("Total", typeof(double)) });

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "North|20", "South|14" }, SqliteJobTests.Query(summary, "SELECT Region, Total FROM Summary ORDER BY Region"));
        }

        [Theory]
        [InlineData("AllButFirst", "a@x|Ann,b@x|Bob")]
        [InlineData("All", "b@x|Bob")]
        public void DuplicateRemoval_DropsRowsWithRepeatedKeys(string mode, string expected)
        {
            var dir = JobRunner.TempFolder();
            var contacts = SqliteJobTests.CreateDatabase(dir, "contacts.sqlite",
                "CREATE TABLE Contacts (ID INTEGER PRIMARY KEY, Email TEXT, Name TEXT)",
                "INSERT INTO Contacts VALUES (1,'a@x','Ann'),(2,'b@x','Bob'),(3,'a@x','Ann again')");
            var unique = SqliteJobTests.CreateDatabase(dir, "unique.sqlite", "CREATE TABLE Contacts (Email TEXT PRIMARY KEY, Name TEXT)");

            var inner = Path.Combine(dir, "inner");
            Directory.CreateDirectory(inner);
            var innerProject = JobRunner.WriteProject(inner,
                SqliteType, JobRunner.P("ConnectionString", contacts, "SourceTable", "Contacts"),
                SqliteType, JobRunner.P("ConnectionString", contacts, "SourceTable", "Contacts"),
                new[] { new MapColumn("ID", typeof(int), true), new MapColumn("Email", typeof(string)), new MapColumn("Name", typeof(string)) });

            var project = JobRunner.WriteProject(dir,
                "Belverel.DataSync.Providers.Analysis.DuplicateRemovalDataSourceReader, Belverel.DataSync.Providers.Analysis",
                JobRunner.P("FileName", innerProject, "Mode", mode),
                SqliteType, JobRunner.P("ConnectionString", unique, "SourceTable", "Contacts"),
                new[] { new MapColumn("Email", typeof(string), true), new MapColumn("Name", typeof(string)) });

            JobRunner.Run(project);

            Assert.Equal(expected, string.Join(",", SqliteJobTests.Query(unique, "SELECT Email, Name FROM Contacts ORDER BY Email")));
        }
    }
}
