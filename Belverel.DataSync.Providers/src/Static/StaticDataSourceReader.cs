using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Static
{
    /// <summary>
    /// A table held inside the project itself: the columns are parameters ("name;type") and the
    /// rows are the provider's initialization XML, which the static writer rebuilds.
    /// </summary>
    [ProviderInfo(Name = "Static Data", Description = "Rows held in the project file", Group = "Other")]
    public class StaticDataSourceReader : DataReaderProviderBase, IDataSourceReader, IDataSourceSetup
    {
        private ConnectionInterface _connectionIf;

        [Description("Data source Schema Columns")]
        [Category("Settings")]
        [Editor(typeof(StaticColumnPropertyEditor), typeof(UITypeEditor))]
        public List<StaticColumnProperty> Columns { get; set; }

        /// <summary>
        /// The rows of the table as XML: a DataTable element with one Row element per row and one
        /// child element per column.
        /// </summary>
        [Browsable(false)]
        public string DataInitializeXml { get; set; }

        public StaticDataSourceReader()
        {
            Columns = new List<StaticColumnProperty>();
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            foreach (var column in Columns)
            {
                var type = string.IsNullOrEmpty(column.DataType) ? typeof(string) : Type.GetType(column.DataType, true);
                schema.Map.Add(new DataSchemaItem(column.Name, type, false, false, true, -1));
            }

            return schema;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var mapping = new DataSchemaMapping(SchemaMap, Side);

            using (var data = GetDataTableFromXml(DataInitializeXml))
            {
                foreach (var row in data.Rows)
                {
                    var newRow = dt.NewRow();

                    foreach (var column in SchemaMap.GetIncludedColumns())
                    {
                        var sourceColumn = mapping.MapColumnToDestination(column);

                        if (data.Columns.IndexOf(sourceColumn) >= 0)
                        {
                            newRow[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(row[sourceColumn], column.DataType);
                        }
                    }

                    if (dt.Rows.Add(newRow) == DataTableStore.ABORT)
                    {
                        break;
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Reads the rows held in the XML into a table with the default schema; empty XML gives an
        /// empty table.
        /// </summary>
        public DataTableStore GetDataTableFromXml(string xml)
        {
            var table = GetDefaultDataSchema().GetDataTable();

            if (string.IsNullOrEmpty(xml))
            {
                return table;
            }

            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);

            foreach (XmlNode rowNode in doc.SelectNodes("//Row"))
            {
                var newRow = table.NewRow();

                foreach (var column in table.Columns)
                {
                    var valueNode = rowNode[XmlConvert.EncodeName(column.ColumnName)];

                    if (valueNode != null)
                    {
                        newRow[column.ColumnName] = column.DataType == typeof(byte[])
                            ? Convert.FromBase64String(valueNode.InnerText)
                            : DataSchemaTypeConverter.ConvertTo(valueNode.InnerText, column.DataType, CultureInfo.InvariantCulture);
                    }
                }

                table.Rows.Add(newRow);
            }

            return table;
        }

        /// <summary>
        /// Writes the rows of the table as the XML that GetDataTableFromXml reads back.
        /// </summary>
        public string GetInitializationXmlFromTable(DataTableStore table)
        {
            var sb = new StringBuilder();

            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("DataTable");

                foreach (var row in table.Rows)
                {
                    writer.WriteStartElement("Row");

                    foreach (var column in table.Columns)
                    {
                        var value = row[column.ColumnName];

                        if (value == null)
                        {
                            continue;
                        }

                        string text;
                        switch (value)
                        {
                            case byte[] bytes:
                                text = Convert.ToBase64String(bytes);
                                break;
                            case DateTime date:
                                text = date.ToString("o", CultureInfo.InvariantCulture);
                                break;
                            case IFormattable formattable:
                                text = formattable.ToString(null, CultureInfo.InvariantCulture);
                                break;
                            default:
                                text = value.ToString();
                                break;
                        }

                        writer.WriteElementString(XmlConvert.EncodeName(column.ColumnName), text);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        public override IDataSourceWriter GetWriter()
        {
            return new StaticDataSourceWriter { SchemaMap = SchemaMap };
        }

        public override string GetInitializationXml()
        {
            return DataInitializeXml;
        }

        public override void InitializeXml(string xmlString)
        {
            DataInitializeXml = xmlString;
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            foreach (var column in Columns)
            {
                parameters.Add(new ProviderParameter("Column", string.Format("{0};{1}", column.Name, column.DataType)));
            }

            return parameters;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                if (p.Name == "Column")
                {
                    Columns.Add(StaticColumnProperty.FromConfigValue(p.Value));
                }
            }
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parentControl.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            return Columns.Count > 0;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }
}
