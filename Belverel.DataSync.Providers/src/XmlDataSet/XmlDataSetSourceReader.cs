using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.XmlDataSet
{
    /// <summary>
    /// Reads an XML DataSet file with its schema inline (as DataTable.WriteXml with
    /// XmlWriteMode.WriteSchema makes it); the schema gives the columns, their types and the key.
    /// </summary>
    [ProviderInfo(Name = "Xml DataSet", Description = "Reads and writes an ADO.NET DataSet Xml file", Group = "Xml")]
    public class XmlDataSetSourceReader : DataReaderProviderBase, IDataSourceReader, IDataSourceSetup
    {
        private ConnectionInterface _connectionIf;

        [Category("Connection")]
        [Description("The XML DataSet File.")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get; set; }

        /// <summary>
        /// Loads the first table of the file, with the schema written in it.
        /// </summary>
        internal DataTable LoadTable()
        {
            var ds = new DataSet();
            ds.ReadXml(FileName, XmlReadMode.ReadSchema);

            if (ds.Tables.Count == 0)
            {
                throw new InvalidDataException(string.Format("The file {0} holds no DataSet table.", FileName));
            }

            return ds.Tables[0];
        }

        public override DataSchema GetDefaultDataSchema()
        {
            using (var table = LoadTable())
            {
                return new DataSchema(table);
            }
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var mapping = new DataSchemaMapping(SchemaMap, Side);

            using (var table = LoadTable())
            {
                foreach (DataRow row in table.Rows)
                {
                    var newRow = dt.NewRow();

                    foreach (var column in SchemaMap.GetIncludedColumns())
                    {
                        var sourceColumn = mapping.MapColumnToDestination(column);

                        if (!string.IsNullOrEmpty(sourceColumn) && table.Columns.Contains(sourceColumn))
                        {
                            var value = row[sourceColumn];
                            newRow[column.ColumnName] = value == DBNull.Value ? null : DataSchemaTypeConverter.ConvertTo(value, column.DataType);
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

        public override IDataSourceWriter GetWriter()
        {
            return new XmlDataSetSourceWriter { SchemaMap = SchemaMap };
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("FileName", FileName, GetConfigKey("FileName")),
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                if (p.Name == "FileName")
                {
                    FileName = p.Value;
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
            return !string.IsNullOrEmpty(FileName) && File.Exists(FileName);
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }

    /// <summary>
    /// Property-grid view of the XML DataSet reader.
    /// </summary>
    class ConnectionProperties
    {
        private readonly XmlDataSetSourceReader _reader;

        public ConnectionProperties(XmlDataSetSourceReader reader)
        {
            _reader = reader;
        }

        [Category("Connection")]
        [Description("The XML DataSet File.")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get => _reader.FileName; set => _reader.FileName = value; }
    }
}
