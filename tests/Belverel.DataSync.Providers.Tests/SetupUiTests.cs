using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Xunit;

namespace Belverel.DataSync.Providers.Tests
{
    /// <summary>
    /// The setup page of each file provider (run under Xvfb by CI): it opens in a host window,
    /// shows the provider's settings in its property grid and hands back the reader.
    /// </summary>
    public class SetupUiTests
    {
        [Theory]
        [InlineData("Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader", "Path")]
        [InlineData("Belverel.DataSync.Providers.Csv.CSVFileReader", "FileName")]
        [InlineData("Belverel.DataSync.Providers.XmlDataSet.XmlDataSetSourceReader", "FileName")]
        [InlineData("Belverel.DataSync.Providers.ChangeSet.ChangeSetDataSourceReader", "FileName")]
        [InlineData("Belverel.DataSync.Providers.TestDataGenerator.TestDataGeneratorDataSourceReader", "RowCount")]
        [InlineData("Belverel.DataSync.Providers.Static.StaticDataSourceReader", "Columns")]
        [InlineData("Belverel.DataSync.Providers.Null.NullDataSourceReader", "Columns")]
        public void SetupPage_ShowsTheSettingsAndGivesTheReader(string typeName, string property)
        {
            var reader = (IDataSourceReader)Activator.CreateInstance(Type.GetType(typeName + ", Belverel.DataSync.Providers", true));
            var setup = reader.GetSetupInterface();

            using (var host = new Form { Width = 400, Height = 400 })
            {
                host.Show();
                setup.DisplayConfigurationUI(host.Handle);

                var grid = host.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<PropertyGrid>().Single();
                Assert.NotNull(grid.SelectedObject.GetType().GetProperty(property));

                Assert.Same(reader, setup.GetReader());
            }
        }
        [Fact]
        public void AdoSetupPage_OpensTheConnectionOfTheChosenProvider()
        {
            var reader = new Belverel.DataSync.Providers.Ado.AdoDataSourceReader
            {
                ProviderName = "Mono.Data.Sqlite",
                ConnectionString = new DataSyncSqlConnectionString(null, "Data Source=" + Path.Combine(JobRunner.TempFolder(), "ui.db"))
            };

            // The ADO.NET reader loads its setup page from Belverel.DataSync.Providers.UI by name.
            var setup = reader.GetSetupInterface();

            using (var host = new Form { Width = 400, Height = 400 })
            {
                host.Show();
                setup.DisplayConfigurationUI(host.Handle);

                var grid = host.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<PropertyGrid>().Single();
                Assert.Equal("Mono.Data.Sqlite", grid.SelectedObject.GetType().GetProperty("ProviderName").GetValue(grid.SelectedObject));
                Assert.True(setup.Validate());
            }
        }

        [Fact]
        public void SqlClientSetupPage_BrowseReachesTheServer()
        {
            // The page's string goes to 027's System.Data.SqlClient schema browser: a dead port must give the
            // client's connection error, not a keyword it does not know.
            var setup = new Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader().GetSetupInterface();

            using (var host = new Form { Width = 400, Height = 400 })
            {
                host.Show();
                setup.DisplayConfigurationUI(host.Handle);

                var settings = host.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<PropertyGrid>().Single().SelectedObject;
                settings.GetType().GetProperty("ServerName").SetValue(settings, "127.0.0.1,1");

                Assert.IsType<System.Data.SqlClient.SqlException>(Record.Exception(() => setup.GetReader()));
            }
        }
    }
}
