using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.Static;

namespace Belverel.DataSync.Providers.TestDataGenerator
{
    /// <summary>
    /// Property-grid view of the Data Generator reader; every property writes straight through.
    /// </summary>
    class ConnectionProperties
    {
        private readonly TestDataGeneratorDataSourceReader _reader;

        public ConnectionProperties(TestDataGeneratorDataSourceReader reader)
        {
            _reader = reader;
        }

        [Category("Connection")]
        [Description("The number of rows to generate.")]
        public int RowCount
        {
            get => _reader.RowCount;
            set => _reader.RowCount = value;
        }

        [Category("Connection")]
        [Description("Random Seed number.")]
        public int Seed
        {
            get => _reader.Seed;
            set => _reader.Seed = value;
        }

        [Category("Settings")]
        [Description("The user property collection.")]
        [Editor(typeof(ConfigPropertyEditor), typeof(UITypeEditor))]
        public List<ConfigProperty> Properties
        {
            get => _reader.Properties;
            set => _reader.Properties = value;
        }
    }
}
