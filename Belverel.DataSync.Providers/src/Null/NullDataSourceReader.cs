using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Null
{
    /// <summary>
    /// An empty destination with the columns given to it: it returns no rows and its writer
    /// discards every change, so a project can be previewed without a real target.
    /// </summary>
    [ProviderInfo(Name = "Null Data Source", Description = "Returns no rows and writes nothing", Group = "Other")]
    public class NullDataSourceReader : DataReaderProviderBase, IDataSourceReader, IDataSourceSetup
    {
        private ConnectionInterface _connectionIf;

        [Description("Data source Schema Columns")]
        [Category("Settings")]
        [Editor(typeof(NullColumnPropertyEditor), typeof(UITypeEditor))]
        public List<NullColumnProperty> Columns { get; set; }

        public NullDataSourceReader()
        {
            Columns = new List<NullColumnProperty>();
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            foreach (var column in Columns)
            {
                var type = string.IsNullOrEmpty(column.DataType) ? typeof(string) : Type.GetType(column.DataType, true);
                schema.Map.Add(new DataSchemaItem(column.Name, type, false, false, column.AllowNull, -1));
            }

            return schema;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            return new NullWriterDataSourceProvider { SchemaMap = SchemaMap };
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            foreach (var column in Columns)
            {
                parameters.Add(new ProviderParameter("Column", string.Format("{0};{1};{2}", column.Name, column.DataType, column.AllowNull)));
            }

            return parameters;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                if (p.Name == "Column")
                {
                    Columns.Add(NullColumnProperty.FromConfigValue(p.Value));
                }
            }
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = this;
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parentControl.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            return true;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }

    public class NullColumnProperty
    {
        [Description("Name of the Column")]
        [Category("Property")]
        public string Name { get; set; }

        [Description("Data Type of the Column")]
        [TypeConverter(typeof(DataTypeListConverter))]
        [Category("Property")]
        public string DataType { get; set; }

        [Description("Column allows null values")]
        [Category("Property")]
        public bool AllowNull { get; set; } = true;

        /// <summary>
        /// Parses "name;type;allowNull"; missing parts keep their defaults.
        /// </summary>
        public static NullColumnProperty FromConfigValue(string value)
        {
            var prop = new NullColumnProperty();
            var tokens = value.Split(';');

            prop.Name = tokens[0];

            if (tokens.Length > 1)
            {
                prop.DataType = tokens[1];
            }

            if (tokens.Length > 2 && bool.TryParse(tokens[2], out var allowNull))
            {
                prop.AllowNull = allowNull;
            }

            return prop;
        }
    }

    public class NullColumnPropertyEditor : CollectionEditor2
    {
        public NullColumnPropertyEditor(Type type) : base(type) { }

        protected override object CreateInstance(Type itemType)
        {
            return new NullColumnProperty { Name = string.Empty, DataType = typeof(string).FullName };
        }

        protected override string GetDisplayText(object value)
        {
            var property = value as NullColumnProperty;
            return property != null ? property.Name : base.GetDisplayText(value);
        }
    }
}
