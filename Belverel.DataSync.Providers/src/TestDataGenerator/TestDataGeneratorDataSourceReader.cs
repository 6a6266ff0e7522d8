/*
 * Generates synthetic rows in which every included column holds the 1-based row number converted
 * to that column's type, and pairs this with a writer that accepts the same schema map. Settings
 * round-trip as provider parameters: GetInitializationParameters emits RowCount, Seed and each
 * user property, and Initialize parses them back. The configuration UI hosts a property grid that
 * edits this reader through a ConnectionProperties wrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Static;

namespace Belverel.DataSync.Providers.TestDataGenerator
{
    [ProviderInfo(Name = "Data Generator", Description = "Use with Dynamic Columns to generate data.", Group = "Other")]
    public class TestDataGeneratorDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup
    {
        private ConnectionInterface _connectionIf;

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The number of rows to generate.")]
        public Int32 RowCount { get; set; }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("Random Seed number.")]
        public int Seed { get; set; }

        [Category("Settings")]
        [Description("The user property collection.")]
        [Editor(typeof(ConfigPropertyEditor), typeof(UITypeEditor))]
        public List<ConfigProperty> Properties { get; set; }

        public TestDataGeneratorDataSourceReader()
        {
            RowCount = 1000;
            // A new Guid's hash code gives each instance its own starting seed until Initialize
            // supplies one.
            Seed = Guid.NewGuid().GetHashCode();
            Properties = new List<ConfigProperty>();
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var columns = SchemaMap.GetIncludedColumns();
            // A RowCount of zero or less adds no rows.
            for (var i = 0; i < RowCount; i++)
            {
                var row = dt.NewRow();

                foreach (var col in columns)
                {
                    // Every column in a row gets the same number, so with RowCount 3 each column
                    // holds 1, 2 and 3 across the rows.
                    row[col.ColumnName] = DataSchemaTypeConverter.ConvertTo((i + 1), col.DataType);
                }

                // Stops early when the store signals ABORT; rows added before that stay in dt.
                if (dt.Rows.Add(row) == DataTableStore.ABORT)
                    break;
            }

            return dt;
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();
            // The default schema is a single int column named ID.
            schema.Map.Add(new DataSchemaItem("ID", typeof(int), true, false, false, -1));
            return schema;
        }

        public override IDataSourceWriter GetWriter()
        {
            // The writer is given this reader's SchemaMap, so both sides use the same column
            // mapping.
            return new NullWriterDataSourceProvider()
            {
                SchemaMap = SchemaMap
            };
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            // RowCount and Seed are formatted with the invariant culture and keyed through
            // GetConfigKey.
            var parms = new List<ProviderParameter>
            {
                new ProviderParameter("RowCount", RowCount.ToString(CultureInfo.InvariantCulture), base.GetConfigKey("RowCount")),
                new ProviderParameter("Seed", Seed.ToString(CultureInfo.InvariantCulture), base.GetConfigKey("Seed")),
            };

            foreach (var configProperty in Properties)
            {
                // User properties use their own name as the config key.
                parms.Add(new ProviderParameter(configProperty.Name, configProperty.Value, configProperty.Name));
            }

            return parms;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            // Collects user properties afresh, so properties not present in the parameters are
            // dropped.
            var properties = new List<ConfigProperty>();

            foreach (var parm in parameters)
            {
                // Every parameter's config key is registered, including ones ignored below.
                base.AddConfigKey(parm.Name, parm.ConfigKey);

                switch (parm.Name)
                {
                    case "RowCount":
                        int rowCount;
                        // A value that does not parse leaves the current RowCount unchanged; Seed
                        // is handled the same way.
                        if (int.TryParse(parm.Value, out rowCount))
                        {
                            RowCount = rowCount;
                        }
                        break;
                    case "Seed":
                        int seed;
                        if (int.TryParse(parm.Value, out seed))
                        {
                            Seed = seed;
                        }
                        break;
                    case "ProjectFileName":
                        break;
                    default:
                        // Unrecognised names with an empty or null value are not kept as
                        // properties.
                        if (!String.IsNullOrEmpty(parm.Value))
                        {
                            properties.Add(new ConfigProperty(parm.Name, parm.Value));
                        }
                        break;

                }

                // Assigned on every pass, so Properties ends as the collected list; an empty
                // parameters list leaves it unchanged.
                Properties = properties;
            }
        }

        #region IDataSourceSetup

        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = Control.FromHandle(parent);

            // The control and its grid are built once, on the first call; later calls resize it
            // and add it to the given parent again.
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new System.Drawing.Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parentControl.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            // Always reports success.
            return true;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        #endregion
    }
}
