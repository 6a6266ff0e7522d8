using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Csv
{
    /// <summary>
    /// Reads a delimited text file. Column names come from the header row, or from the Columns
    /// list when AutoGenerateColumnNamesFromHeaderRow is off; the writer rewrites the whole file.
    /// </summary>
    [ProviderInfo(Name = "CSV File", Description = "Reads and writes a delimited text file", Group = "FileSystem")]
    public class CSVFileReader : DataReaderProviderBase, IDataSourceReader, IDataSourceSetup
    {
        private ConnectionInterface _connectionIf;

        [Category("Connection")]
        [Description("The CSV File.")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get; set; }

        [Category("Settings")]
        [Description("The character to use to seperate fields in the input file.")]
        [TypeConverter(typeof(SeperatorTypeConverter))]
        public string CsvSeperator { get; set; }

        [Category("Settings")]
        [Description("The Text Encoding Scheme")]
        [TypeConverter(typeof(EncodingTypeConverter))]
        public string TextEncoding { get; set; }

        [Category("Settings")]
        [Description("Enables Quoted String Formatting.")]
        public bool EnableQuotedStrings { get; set; }

        [Category("Settings")]
        [Description("The first row contains the column names")]
        public bool HeaderRowContainsColumnNames { get; set; }

        [Category("Settings")]
        [Description("Create the columns from the names in the header row.")]
        public bool AutoGenerateColumnNamesFromHeaderRow { get; set; }

        [Category("Settings")]
        [Description("The columns of the file when they are not generated from the header row.")]
        [Editor(typeof(CsvColumnPropertyEditor), typeof(UITypeEditor))]
        public List<CsvColumnProperty> Columns { get; set; }

        public CSVFileReader()
        {
            CsvSeperator = "{Comma}";
            TextEncoding = EncodingTypeConverter.GetEncodingString(Encoding.UTF8);
            EnableQuotedStrings = true;
            HeaderRowContainsColumnNames = true;
            AutoGenerateColumnNamesFromHeaderRow = true;
            Columns = new List<CsvColumnProperty>();
        }

        /// <summary>
        /// Uses the first run of digits in the text as a code page number; text with no digits
        /// falls back to Encoding.Default.
        /// </summary>
        public static Encoding GetTextEncoding(string type)
        {
            var m = Regex.Match(type ?? string.Empty, @"\d+");
            if (m.Success)
            {
                return Encoding.GetEncoding(Convert.ToInt32(m.Value));
            }

            return Encoding.Default;
        }

        internal CSVReader OpenReader()
        {
            return new CSVReader(FileName, GetTextEncoding(TextEncoding))
            {
                Seperator = GenericSingleton<CSVFileSeperator>.Current.Get(CsvSeperator),
                EnableQuotedStrings = EnableQuotedStrings
            };
        }

        /// <summary>
        /// The names of the columns in file order.
        /// </summary>
        internal string[] GetFileColumnNames()
        {
            if (AutoGenerateColumnNamesFromHeaderRow && HeaderRowContainsColumnNames)
            {
                if (!File.Exists(FileName))
                {
                    throw new FileNotFoundException("CSV File not found.", FileName);
                }

                using (var r = OpenReader())
                {
                    return r.GetCSVLine() ?? new string[0];
                }
            }

            return Columns.Select(c => c.Name).ToArray();
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            foreach (var name in GetFileColumnNames())
            {
                // A declared column of the same name gives its type and key flag.
                var declared = Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                var type = declared == null || string.IsNullOrEmpty(declared.DataType) ? typeof(string) : Type.GetType(declared.DataType, true);

                schema.Map.Add(new DataSchemaItem(name, type, declared != null && declared.IsKeyColumn, false, true, -1));
            }

            return schema;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            dt.EmptyStringAndNullAreEqual = true;

            // A missing target (side B) is read as empty, since the writer creates it; a missing source is an error.
            if (!File.Exists(FileName))
            {
                if (Side == DataSchemaSide.DataSourceA) throw new FileNotFoundException($"CSV File not found '{FileName}'.", FileName);
                return dt;
            }

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var columnInfo = SchemaMap.ToColumnMappingInfo(mapping);
            var fileColumns = GetFileColumnNames();

            // Position of each mapped column in a record; -1 leaves the column unset.
            var ordinals = columnInfo.Select(c => Array.FindIndex(fileColumns, n => string.Equals(n, c.SourceColumnName, StringComparison.OrdinalIgnoreCase))).ToArray();

            for (var i = 0; i < ordinals.Length; i++)
            {
                if (ordinals[i] < 0)
                {
                    throw new CSVReaderException(string.Format("Column Not Found '{0}'", columnInfo[i].SourceColumnName));
                }
            }

            using (var r = OpenReader())
            {
                if (HeaderRowContainsColumnNames)
                {
                    r.GetCSVLine();
                }

                string[] values;
                var rowNumber = 0;

                while ((values = r.GetCSVLine()) != null)
                {
                    rowNumber++;

                    // A blank line holds no record.
                    if (values.Length == 1 && string.IsNullOrEmpty(values[0]) && fileColumns.Length > 1)
                    {
                        continue;
                    }

                    var newRow = dt.NewRow();

                    for (var i = 0; i < ordinals.Length; i++)
                    {
                        if (values.Length > ordinals[i])
                        {
                            try
                            {
                                newRow[columnInfo[i].TableColumnName] = DataSchemaTypeConverter.ConvertTo(values[ordinals[i]], columnInfo[i].DataType);
                            }
                            catch (FormatException ex)
                            {
                                throw new ArgumentException($"Input string was not in a correct format. Couldn't convert <{values[ordinals[i]]}> line: {rowNumber} in <{columnInfo[i].SourceColumnName}> Column.  Expected type is {columnInfo[i].DataType}.", ex);
                            }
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
            return new CSVFileWriter { SchemaMap = SchemaMap };
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("FileName", FileName, GetConfigKey("FileName")),
                new ProviderParameter("CsvSeperator", CsvSeperator, GetConfigKey("CsvSeperator")),
                new ProviderParameter("TextEncoding", TextEncoding, GetConfigKey("TextEncoding")),
                new ProviderParameter("EnableQuotedStrings", EnableQuotedStrings.ToString(), GetConfigKey("EnableQuotedStrings")),
                new ProviderParameter("HeaderRowContainsColumnNames", HeaderRowContainsColumnNames.ToString(), GetConfigKey("HeaderRowContainsColumnNames")),
                new ProviderParameter("AutoGenerateColumnNamesFromHeaderRow", AutoGenerateColumnNamesFromHeaderRow.ToString(), GetConfigKey("AutoGenerateColumnNamesFromHeaderRow")),
            };

            foreach (var column in Columns)
            {
                parameters.Add(new ProviderParameter("Column", column.ToConfigValue()));
            }

            return parameters;
        }

        /// <summary>
        /// Unknown names are ignored, and a value that is not a valid boolean keeps the current
        /// setting.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "FileName":
                        FileName = p.Value;
                        break;
                    case "CsvSeperator":
                        CsvSeperator = p.Value;
                        break;
                    case "TextEncoding":
                        TextEncoding = p.Value;
                        break;
                    case "EnableQuotedStrings":
                        if (bool.TryParse(p.Value, out var quoted))
                        {
                            EnableQuotedStrings = quoted;
                        }
                        break;
                    case "HeaderRowContainsColumnNames":
                        if (bool.TryParse(p.Value, out var header))
                        {
                            HeaderRowContainsColumnNames = header;
                        }
                        break;
                    case "AutoGenerateColumnNamesFromHeaderRow":
                        if (bool.TryParse(p.Value, out var auto))
                        {
                            AutoGenerateColumnNamesFromHeaderRow = auto;
                        }
                        break;
                    case "Column":
                        Columns.Add(CsvColumnProperty.FromConfigValue(p.Value));
                        break;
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
    /// Property-grid view of the CSV reader; every property writes straight through to it.
    /// </summary>
    class ConnectionProperties
    {
        private readonly CSVFileReader _reader;

        public ConnectionProperties(CSVFileReader reader)
        {
            _reader = reader;
        }

        [Category("Connection")]
        [Description("The CSV File.")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get => _reader.FileName; set => _reader.FileName = value; }

        [Category("Settings")]
        [Description("The character to use to seperate fields in the input file.")]
        [TypeConverter(typeof(SeperatorTypeConverter))]
        public string CsvSeperator { get => _reader.CsvSeperator; set => _reader.CsvSeperator = value; }

        [Category("Settings")]
        [Description("The Text Encoding Scheme")]
        [TypeConverter(typeof(EncodingTypeConverter))]
        public string TextEncoding { get => _reader.TextEncoding; set => _reader.TextEncoding = value; }

        [Category("Settings")]
        [Description("Enables Quoted String Formatting.")]
        public bool EnableQuotedStrings { get => _reader.EnableQuotedStrings; set => _reader.EnableQuotedStrings = value; }

        [Category("Settings")]
        [Description("The first row contains the column names")]
        public bool HeaderRowContainsColumnNames { get => _reader.HeaderRowContainsColumnNames; set => _reader.HeaderRowContainsColumnNames = value; }

        [Category("Settings")]
        [Description("Create the columns from the names in the header row.")]
        public bool AutoGenerateColumnNamesFromHeaderRow { get => _reader.AutoGenerateColumnNamesFromHeaderRow; set => _reader.AutoGenerateColumnNamesFromHeaderRow = value; }

        [Category("Settings")]
        [Description("The columns of the file when they are not generated from the header row.")]
        [Editor(typeof(CsvColumnPropertyEditor), typeof(UITypeEditor))]
        public List<CsvColumnProperty> Columns { get => _reader.Columns; set => _reader.Columns = value; }
    }
}
