using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    /// <summary>
    /// Each provider's setup page (IDataSourceSetup) hosted in a window, as the Studio does, under
    /// the X display CI gives (xvfb-run).
    /// </summary>
    public class SetupUiTests
    {
        public static IEnumerable<object[]> Providers()
        {
            yield return new object[] { "Belverel.DataSync.Providers.OpenXML.OpenXMLDataSourceReader, Belverel.DataSync.Providers.OpenXML", "FileName", "x.xlsx" };
            yield return new object[] { "Belverel.DataSync.Providers.Rss.RssDataSourceReader, Belverel.DataSync.Providers.Rss", "XmlDocumentUrl", "feed.xml" };
            yield return new object[] { "Belverel.DataSync.Providers.Ouvvi.OuvviQueueDataSourceReader, Belverel.DataSync.Providers.Ouvvi", "XmlItemElementXPath", "//item" };
            yield return new object[] { "Belverel.DataSync.Providers.Analysis.AnalysisGroupByDataSourceReader, Belverel.DataSync.Providers.Analysis", "ExcludeNullValues", "true" };
            yield return new object[] { "Belverel.DataSync.Providers.Json.JsonDatasourceReader, Belverel.DataSync.Providers.Json", "Datasource", "People" };
        }

        [Theory]
        [MemberData(nameof(Providers))]
        public void SetupPage_HostsAPropertyGridOfTheReader(string typeName, string property, string value)
        {
            var reader = (IDataSourceReader)Activator.CreateInstance(Type.GetType(typeName, true));
            reader.Initialize(new DefaultSecurityService());
            var prop = reader.GetType().GetProperty(property);
            prop.SetValue(reader, prop.PropertyType == typeof(bool) ? (object)bool.Parse(value) : value.EndsWith(".xml") || value.EndsWith(".xlsx") ? Path.Combine(JobRunner.TempFolder(), value) : value);

            using (var form = new Form())
            {
                var setup = reader.GetSetupInterface();
                setup.DisplayConfigurationUI(form.Handle);
                form.Show();
                Application.DoEvents();

                var grid = form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<PropertyGrid>().Single();
                Assert.NotNull(grid.SelectedObject);
                Assert.True(setup.Validate());
                Assert.Same(reader, setup.GetReader());
                form.Close();
            }
        }
    }
}
