using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Belverel.Console.Web.Library;
using Xunit;

namespace Belverel.Console.Web.Tests
{
    public class SolutionImportTests
    {
        static void Add(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8))
                writer.Write(text);
        }

        [Fact]
        public void ParsesSettingsGroupsDashboardsAndProjectsFromASolutionZip()
        {
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    Add(zip, "solution/settings.xml", "<Settings version=\"1.0\">\n  <Setting name=\"ApiUrl\" description=\"Service\" type=\"Text\">http://127.0.0.1/</Setting>\n</Settings>");
                    Add(zip, "solution/groups.xml", "<Groups version=\"1.0\"><Group name=\"Nightly\" description=\"Night runs\" /></Groups>");
                    Add(zip, "solution/dashboards.xml", "<Dashboards version=\"1.0\"><Dashboard name=\"Ops\" description=\"Operations\" defaultview=\"List\" /></Dashboards>");
                    Add(zip, "solution/projects/Export/project.xml", "<Projects version=\"1.0\">\n  <Project>\n    <Index>2</Index>\n    <Group>Nightly</Group>\n    <Name>Export</Name>\n  </Project>\n</Projects>");
                }
                bytes = stream.ToArray();
            }

            var solution = SolutionFileParser.Parse(bytes, 3);

            var setting = Assert.Single(solution.Settings);
            Assert.Equal("ApiUrl", setting.Name);
            Assert.Equal("http://127.0.0.1/", setting.Value);
            Assert.Equal("Nightly", Assert.Single(solution.Groups).Name);
            Assert.Equal("Ops", Assert.Single(solution.Dashboards).Name);
            var project = Assert.Single(solution.Projects);
            Assert.Equal("Export", project.Name);
            Assert.Equal("Nightly", project.Group);
            Assert.Equal(2, project.Index);
        }
    }
}
