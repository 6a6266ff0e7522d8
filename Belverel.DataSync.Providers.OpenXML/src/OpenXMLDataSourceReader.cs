/*
 * Reads one worksheet of an .xlsx workbook through the OpenXML SDK into a DataTableStore, and
 * infers a column schema from the header row and the rows below it. GetDataTable and
 * GetDefaultDataSchema follow the same steps: open the file read-only, map sheet names to part
 * ids, load the shared string table, and find which cell style indexes carry date or time number
 * formats. GetCellValue then turns each cell into text, a DateTime or a TimeSpan. Header and data
 * cells are matched by the letter part of their cell reference, not by position. Settings arrive
 * through Initialize and go back out through GetInitializationParameters. Blob rows name files
 * that GetBlobData reads, relative to BlobBasePath when it is set.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.OpenXML.TypeConverters;
using Belverel.DataSync.Providers.OpenXML.TypeEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.OpenXML
{
    /// <summary>
    /// Serves as both the reader and its own setup object: GetReader returns this instance, and
    /// DisplayConfigurationUI shows a property grid over it.
    /// </summary>
    [ProviderInfo(Name = "OpenXML Excel Spreadsheet", Description = "Connects to an OpenXML Excel Spreadsheet", Group = "Excel")]
    public class OpenXMLDataSourceReader : DataReaderProviderBase, IDataSourceSetup
    {
        /// <summary>
        /// Created on the first DisplayConfigurationUI call and reused afterwards, so the same grid
        /// control is added to each new host window.
        /// </summary>
        private ConnectionInterface _connectionIf;

        [Category("Settings")]
        [Description("Filename of Excel document")]
        [Editor(typeof(FileTypeEditor), typeof(UITypeEditor))]
        [ProviderCacheSetting(Name = "OpenXMLDatasourceReader.FileName")]
        public string FileName { get; set; }

        [Category("Settings")]
        [Description("Excel Worksheet to Open")]
        [TypeConverter(typeof(WorksheetTypeConverter))]
        public string Worksheet { get; set; }

        /// <summary>
        /// One-based, like the spreadsheet's RowIndex attribute; rows numbered at or below it are
        /// never read as data.
        /// </summary>
        [Category("Settings")]
        [Description("Row number of Header Row")]
        public int HeaderRowIndex { get; set; } = 1;

        /// <summary>
        /// Applied only to decimal columns in GetDataTable, through Math.Round, which throws for
        /// values outside 0 to 28; double and float values are stored unrounded.
        /// </summary>
        [Category("Settings")]
        [Description("The number of Decimal Places to apply Rounding for Decimal, Double and Single Datatypes.")]
        public int RoundingDecimalPlaces { get; set; } = 8;

        [Category("Styles")]
        [Description(".NET Formatter Style for Guid's")]
        [TypeConverter(typeof(GuidFormatterTypeConverter))]
        public string GuidFormatStyle { get; set; } = "B";

        /// <summary>
        /// Carried through Initialize and GetInitializationParameters; GetDataTable builds dates
        /// from the cell's serial number, not from this pattern.
        /// </summary>
        [Category("Styles")]
        [Description("Excel DateTime Format style")]
        [TypeConverter(typeof(DateTimeFormatterTypeConverter))]
        public string DateTimeFormatStyle { get; set; } = "M/d/yyyy H:mm";

        [Category("Styles")]
        [Description("Excel Date Format style")]
        [TypeConverter(typeof(DateTimeFormatterTypeConverter))]
        public string DateFormatStyle { get; set; } = "M/d/yyyy";

        [Category("Styles")]
        [Description("Excel TimeSpan Format style")]
        [TypeConverter(typeof(DateTimeFormatterTypeConverter))]
        public string TimeSpanFormatStyle { get; set; } = "H:mm:ss";

        /// <summary>
        /// Header text of the column whose cell holds each row's blob filename, matched
        /// case-insensitively; when empty, every row gets a null blob filename.
        /// </summary>
        [Category("Settings.Writer")]
        [Description("The column in the Sheet that returns the path to the Blob filename.")]
        [TypeConverter(typeof(BlobTypeConverter))]
        public string BlobFileName { get; set; }

        /// <summary>
        /// When set, GetBlobData resolves blob paths against it and rejects any path that resolves
        /// outside it.
        /// </summary>
        [Category("Settings.Writer")]
        [Description("The base path to the file.")]
        public string BlobBasePath { get; set; }

        /// <summary>
        /// Adds one row per data row below the header and returns dt. Each row's identifiers are
        /// its spreadsheet row number and its blob filename (or null), matching the int and string
        /// identifier columns declared first. A cell reaches a schema column only through the
        /// header map built from its column letter. Blank cells, and cells under headers with no
        /// schema item, leave that column unset.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            dt.AddIdentifierColumn(typeof(int), typeof(string));

            var dataSchemaMapping = new DataSchemaMapping(this.SchemaMap, this.Side);

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(this.FileName, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                var sheetNameIds = GetWorksheetIdNames(workbookPart);

                // Sheet names are looked up with the dictionary's default comparer, which is
                // ordinal and case-sensitive.
                if (!sheetNameIds.ContainsKey(this.Worksheet))
                    throw new ArgumentException(string.Format("The Worksheet named '{0}' does not exist in document '{1}'", this.Worksheet, this.FileName));

                // Only the first SheetData element of the worksheet is read.
                var sheetData = ((WorksheetPart)workbookPart.GetPartById(sheetNameIds[this.Worksheet])).Worksheet.Elements<SheetData>().First();

                var shappedPart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                var stringTable = new List<string>();

                // InnerText joins all runs of a rich-text entry, so only the plain text is kept;
                // list position matches the shared-string index stored in cells.
                if (shappedPart != null)
                    stringTable = shappedPart.SharedStringTable.Select(p => p.InnerText).ToList();

                // styles[i] is the number format id of cell format i. dateTimeFormats holds the
                // indexes i whose format is a date or time, which is what a cell's StyleIndex is
                // compared against.
                var styles = GetStyles(workbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats);
                var dateTimeFormats = GetDateTimeFormats(workbookPart.WorkbookStylesPart?.Stylesheet, styles);

                // First throws InvalidOperationException when no row element has exactly this
                // RowIndex.
                var row = sheetData.Elements<Row>().First(r => r.RowIndex == this.HeaderRowIndex);

                // Maps each header column letter to the schema item named by its header text on
                // this Side; letters with no matching item map to null, and the loop below skips
                // them.
                var columnIndexs = GetColumnHeaderIndex(SchemaMap, this.Side, stringTable, dateTimeFormats, row.Elements<Cell>());
                string blobFileNameIndex = null;

                // A separate pass over the header cells finds the blob column's letter; the first
                // case-insensitive match wins.
                if (!string.IsNullOrEmpty(BlobFileName))
                {
                    foreach (var c in row.Elements<Cell>())
                    {
                        var value = GetCellValue(stringTable, dateTimeFormats, c);
                        if (value != null)
                        {
                            if (DataSchemaTypeConverter.ConvertTo<string>(value).Equals(BlobFileName, StringComparison.OrdinalIgnoreCase))
                            {
                                blobFileNameIndex = GetCellColumn(c.CellReference);
                                break;
                            }
                        }
                    }
                }

                foreach (var r in sheetData.Elements<Row>())
                {
                    // Skips the header row and every row above it.
                    if (r.RowIndex <= this.HeaderRowIndex)
                        continue;

                    var drow = dt.NewRow();

                    string blobFilename = null;

                    foreach (var c in r.Elements<Cell>())
                    {
                        var column = GetCellColumn(c.CellReference);

                        // With no blob column, blobFileNameIndex is null and never equals a real
                        // column letter, so blobFilename stays null.
                        if (string.Equals(blobFileNameIndex, column))
                            blobFilename = DataSchemaTypeConverter.ConvertTo<string>(GetCellValue(stringTable, dateTimeFormats, c));

                        // columnIndexs ignores case, so a lower-case cell reference still finds
                        // its header.
                        if (columnIndexs.ContainsKey(column))
                        {
                            var item = columnIndexs[column];

                            if (item != null)
                            {
                                var value = GetCellValue(stringTable, dateTimeFormats, c);

                                if (value != null)
                                {
                                    try
                                    {
                                        // Numeric text is converted with the invariant culture, so
                                        // a stored '1234.5' parses the same under any current
                                        // culture. Example: with RoundingDecimalPlaces 8, a stored
                                        // 0.1234567891 becomes 0.12345679.
                                        if (item.DataType == typeof(decimal))
                                            drow[item.ColumnName] = Math.Round(DataSchemaTypeConverter.ConvertTo<decimal>(value, CultureInfo.InvariantCulture), this.RoundingDecimalPlaces);
                                        else if (item.DataType == typeof(double))
                                            drow[item.ColumnName] = DataSchemaTypeConverter.ConvertTo<double>(value, CultureInfo.InvariantCulture);
                                        else if (item.DataType == typeof(float))
                                            drow[item.ColumnName] = DataSchemaTypeConverter.ConvertTo<float>(value, CultureInfo.InvariantCulture);
                                        else
                                            drow[item.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, item.DataType, CultureInfo.InvariantCulture);
                                    }
                                    catch (FormatException v)
                                    {
                                        // Rethrows with the cell text, the cell reference and the
                                        // target type, and keeps the original exception as the
                                        // inner one.
                                        throw new FormatException(string.Format("Input string was not in a correct format. Couldn't convert '{0}' in {1}. Expected type is {2}.", value, c.CellReference, item.DataType), v);
                                    }
                                }

                            }
                        }
                    }

                    // Rows whose column values are all null are dropped. The spreadsheet row
                    // number, not a running count, becomes the identifier, so gaps in RowIndex
                    // stay gaps. When AddWithIdentifier returns ABORT, reading stops and the rows
                    // gathered so far are returned.
                    if (!AreAllNull(drow.ItemArray))
                        if (dt.Rows.AddWithIdentifier(drow, (int)r.RowIndex.Value, blobFilename) == DataTableStore.ABORT)
                            return dt;
                }
            }

            return dt;
        }

        /// <summary>
        /// Dividing by a one written with 28 fractional zeros removes trailing zeros from the
        /// decimal's scale without changing its value, e.g. 1.500m becomes 1.5m.
        /// </summary>
        private static decimal Normalize(decimal value)
        {
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// Returns the first map entry whose column name on the given side equals name exactly,
        /// with case counted, or null when none does.
        /// </summary>
        internal static DataSchemaItem GetDataSchemaItem(DataSchema schema, DataSchemaSide side, string name)
        {
            return schema.Map.Find(dsi => (side == DataSchemaSide.A) ? (dsi.ColumnNameA == name) : (dsi.ColumnNameB == name));
        }

        /// <summary>
        /// Returns null for a missing cell or blank text, a TimeSpan or DateTime for numeric cells
        /// with a date style, and the stored text otherwise. Shared-string cells hold an index into
        /// stringTable, and inline strings keep their text in the InlineString element rather than
        /// in CellValue. Other cell types return their raw stored text, such as '1' for a TRUE
        /// boolean.
        /// </summary>
        internal static object GetCellValue(IList<string> stringTable, IList<uint> dateTimeStyles, Cell cell)
        {
            if (cell == null)
                return null;

            var value = cell.CellValue?.Text;

            if (cell.DataType != null)
            {
                if (cell.DataType.Value == CellValues.SharedString)
                {
                    if (stringTable != null)
                        value = stringTable[int.Parse(value)];
                }
                else if (cell.DataType.Value == CellValues.InlineString)
                {
                    value = cell.InlineString?.InnerText;
                }
            }

            if (string.IsNullOrWhiteSpace(value))
                return null;

            // Only cells whose StyleIndex is in dateTimeStyles become dates; text that does not
            // parse as a number falls through and is returned as a string.
            if (IsDateTimeStyle(dateTimeStyles, cell))
            {
                double d;

                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    // Serial numbers below 1.0 carry only a time: 0.75 becomes a TimeSpan of
                    // 18:00:00. A serial such as 45000.5 stays a DateTime whose time of day is
                    // noon.
                    if (d < 1.0)
                        return DateTime.FromOADate(d).TimeOfDay;

                    return DateTime.FromOADate(d);
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the letters before the first digit of an A1 reference, e.g. 'AB12' gives 'AB'; a
        /// reference with no digit is returned whole.
        /// </summary>
        internal static string GetCellColumn(string cellName)
        {
            for (int i = 0; i < cellName.Length; i++)
            {
                if (char.IsNumber(cellName[i]))
                    return cellName.Substring(0, i);
            }

            return cellName;
        }

        /// <summary>
        /// Returns the number from the first digit onward, e.g. 'AB12' gives 12; with no digit, the
        /// whole text goes to uint.Parse, which throws FormatException.
        /// </summary>
        internal static uint GetRowIndex(string cellName)
        {
            for (int i = 0; i < cellName.Length; i++)
            {
                if (char.IsNumber(cellName[i]))
                    return uint.Parse(cellName.Substring(i));
            }

            return uint.Parse(cellName);
        }

        /// <summary>
        /// Position i in the result matches the i-th cell format, which is what a cell's StyleIndex
        /// points at. Formats without a NumberFormatId record 0, so positions stay aligned.
        /// </summary>
        internal static IList<uint> GetStyles(CellFormats cellFormats)
        {
            var styles = new List<uint>();

            if (cellFormats == null)
                return styles;

            foreach (var c in cellFormats)
            {
                if (c is CellFormat cf && cf.NumberFormatId != null)
                    styles.Add(cf.NumberFormatId.Value);
                else
                    styles.Add(0);
            }

            return styles;
        }

        /// <summary>
        /// Starts from built-in ids 14 to 22, adds custom format ids whose code contains a date or
        /// time letter, and returns the style indexes (not format ids) that use any of them.
        /// Example: styleCodes [0, 14, 164], where custom id 164 has code 'yyyy-mm', yields [1, 2].
        /// </summary>
        internal static IList<uint> GetDateTimeFormats(Stylesheet stylesheet, IList<uint> styleCodes)
        {
            var formats = new List<uint>(new uint[] { 14, 15, 16, 17, 18, 19, 20, 21, 22 });

            if (stylesheet?.NumberingFormats != null)
            {
                foreach (var c in stylesheet.NumberingFormats)
                {
                    if (!(c is NumberingFormat nf && !string.IsNullOrEmpty(nf?.FormatCode?.Value)))
                        continue;

                    // Id 0 is the General format and never counts as a date.
                    if (nf.NumberFormatId == null || nf.NumberFormatId.Value == 0)
                        continue;

                    // Any custom format code containing a date or time letter outside quoted text and bracketed
                    // colour or locale tags counts as a date.
                    // Such codes come back from GetCellValue as DateTime or TimeSpan values.
                    var code = Regex.Replace(nf.FormatCode.Value, @"""[^""]*""|\[(?![hms]+\])[^\]]*\]", string.Empty, RegexOptions.IgnoreCase);
                    if (code.Contains('d') || code.Contains('m') || code.Contains('y') ||
                        code.Contains('h') || code.Contains('m') || code.Contains('s'))
                    {
                        formats.Add(nf.NumberFormatId.Value);
                    }
                }
            }

            var result = new List<uint>();

            for (int i = 0; i < styleCodes.Count; i++)
            {
                if (formats.Contains(styleCodes[i]))
                    result.Add((uint)i);
            }

            return result;
        }

        /// <summary>
        /// Reverse lookup of an exact, case-sensitive format pattern in _styleCodes, e.g. 'H:mm'
        /// gives 20; a pattern that is not listed gives 22, the combined date-and-time id.
        /// </summary>
        internal static uint GetDateTimeStyleCode(string style)
        {
            foreach (var key in _styleCodes.Keys)
            {
                if (_styleCodes[key].Equals(style))
                    return key;
            }

            return 22;
        }

        /// <summary>
        /// Keys are column letters, compared case-insensitively; a later cell with the same letter
        /// overwrites an earlier one. A blank header cell is looked up by its own reference, e.g.
        /// 'C1'.
        /// </summary>
        internal static Dictionary<string, DataSchemaItem> GetColumnHeaderIndex(DataSchema schema, DataSchemaSide side, IList<string> stringTable, IList<uint> dateTimeStyles, IEnumerable<Cell> cells)
        {
            var headers = new Dictionary<string, DataSchemaItem>(StringComparer.OrdinalIgnoreCase);

            foreach (var c in cells)
                headers[GetCellColumn(c.CellReference)] = GetDataSchemaItem(schema, side, DataSchemaTypeConverter.ConvertTo<string>(GetCellValue(stringTable, dateTimeStyles, c) ?? c.CellReference));

            return headers;
        }

        /// <summary>
        /// Built-in number format ids mapped to .NET-style patterns; ids 14 to 22 are the same ones
        /// GetDateTimeFormats treats as dates.
        /// </summary>
        private static readonly Dictionary<uint, string> _styleCodes = new Dictionary<uint, string>()
        {
            { 0, string.Empty },
            { 1, "0" },
            { 2, "0.00" },
            { 3, "#,##0" },
            { 4, "#,##0.00" },
            { 7, "$#,##0.00_);($#,##0.00)" },
            { 9, "0%" },
            { 10, "0.00%" },
            { 11, "0.00E+00" },
            { 12, "# ?/?" },
            { 13, "# ??/??" },
            { 14, "M/d/yyyy" },
            { 15, "d-MMM-yy" },
            { 16, "d-MMM" },
            { 17, "MMM-yy" },
            { 18, "h:mm tt" },
            { 19, "h:mm:ss tt" },
            { 20, "H:mm" },
            { 21, "H:mm:ss" },
            { 22, "M/d/yyyy H:mm" },
            { 37, "#,##0 ;(#,##0)" },
            { 38, "#,##0 ;[Red](#,##0)" },
            { 39, "#,##0.00;(#,##0.00)" },
            { 40, "#,##0.00;[Red](#,##0.00)" },
            { 45, "mm:ss" },
            { 46, "[h]:mm:ss" },
            { 47, "mmss.0" },
            { 48, "##0.0E+0" },
            { 49, "@" }
        };

        /// <summary>
        /// Lists sheet names in workbook order and skips sheets that have no name attribute.
        /// </summary>
        public static IEnumerable<string> GetWorksheets(string fileName)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
            {
                var sheets = (OpenXmlElement)document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                return (sheets.Elements<Sheet>().Where(sheet => sheet.Name.HasValue).Select(sheet => sheet.Name.Value));
            }
        }

        /// <summary>
        /// Keys are sheet names and values are relationship ids for GetPartById; if a name repeats,
        /// the last id is kept.
        /// </summary>
        public static Dictionary<string, string> GetWorksheetIdNames(WorkbookPart workbookPart)
        {
            var sheets = (OpenXmlElement)workbookPart.Workbook.GetFirstChild<Sheets>();

            var results = new Dictionary<string, string>();

            foreach (var s in sheets.Elements<Sheet>())
                results[s.Name] = s.Id;

            return results;
        }

        /// <summary>
        /// Rows are removed from the end backwards, so earlier list indexes stay valid. Rows whose
        /// RowIndex attribute is at or above HeaderRowIndex are kept.
        /// </summary>
        public void DeleteAllRows()
        {
            // Opened for editing, so the removed rows are written back when the worksheet is
            // saved.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(FileName, true))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                var sheetNameIds = GetWorksheetIdNames(workbookPart);

                if (!sheetNameIds.ContainsKey(Worksheet))
                    throw new ArgumentException(string.Format("The Worksheet named '{0}' does not exist in document '{1}'", Worksheet, FileName));

                var sheet = (WorksheetPart)workbookPart.GetPartById(sheetNameIds[Worksheet]);
                // ToList takes a snapshot, so removing elements does not disturb the loop over
                // them.
                var rows = sheet.Worksheet.Elements<SheetData>().First().Elements<Row>().ToList();

                // Removes only rows numbered after HeaderRowIndex; the header row and any rows
                // above it stay.
                for (int i = rows.Count - 1; i >= 0; i--)
                    if (rows[i].RowIndex > this.HeaderRowIndex)
                        rows[i].Remove();

                sheet.Worksheet.Save();
            }
        }

        /// <summary>
        /// Also returns true for an empty array, since All holds when there are no items.
        /// </summary>
        private static bool AreAllNull(object[] array)
        {
            return array.All(item => item == null);
        }

        /// <summary>
        /// A cell without a style index is never treated as a date.
        /// </summary>
        private static bool IsDateTimeStyle(IList<uint> dateTimeFormats, Cell c)
        {
            if (c.StyleIndex != null && c.StyleIndex.HasValue)
            {
                var index = c.StyleIndex.Value;
                return dateTimeFormats.Contains(index);
            }

            return false;
        }

        /// <summary>
        /// Builds one schema item per header cell, named by the cell's text and typed as string,
        /// then sets each type from the values found below the header. When Worksheet is empty, the
        /// first sheet is chosen and stored back into Worksheet, so later reads use the same sheet.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            DataSchema schema = new DataSchema();

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(this.FileName, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                var sheetNameIds = GetWorksheetIdNames(workbookPart);

                if (string.IsNullOrEmpty(Worksheet))
                    Worksheet = sheetNameIds.Keys.First();

                if (!sheetNameIds.ContainsKey(this.Worksheet))
                    throw new ArgumentException(string.Format("The Worksheet named '{0}' does not exist in document '{1}'", this.Worksheet, this.FileName));

                var sheet = (WorksheetPart)workbookPart.GetPartById(sheetNameIds[this.Worksheet]);
                var sheetData = sheet.Worksheet.Elements<SheetData>().First();
                var shappedPart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                List<string> stringTable = new List<string>();

                if (shappedPart != null)
                    stringTable = shappedPart.SharedStringTable.Select(p => p.InnerText).ToList();

                var stylesPart = workbookPart.WorkbookStylesPart?.Stylesheet;
                var styles = GetStyles(stylesPart?.CellFormats);
                var dateTimeFormats = GetDateTimeFormats(stylesPart, styles);

                // Keyed by column letter with the default case-sensitive comparer; Add throws if
                // two header cells share a letter.
                Dictionary<string, DataSchemaItem> columns = new Dictionary<string, DataSchemaItem>();

                var row = sheetData.Elements<Row>().First(r => r.RowIndex == this.HeaderRowIndex);

                if (row != null)
                {
                    foreach (var c in row.Elements<Cell>())
                        columns.Add(GetCellColumn(c.CellReference), new DataSchemaItem(DataSchemaTypeConverter.ConvertTo<string>(GetCellValue(stringTable, dateTimeFormats, c) ?? c.CellReference), typeof(string), false, false, true, -1));
                }

                var rows = sheetData.Elements<Row>().Where(r => r.RowIndex >= this.HeaderRowIndex + 1).Take(1000); // only read first 1000 rows

                // One SchemaColumnInfo per header column gathers the sampled values; cells in
                // columns with no header cell are ignored.
                var hasValues = new Dictionary<string, SchemaColumnInfo>(StringComparer.OrdinalIgnoreCase);

                foreach (var col in columns.Keys)
                    hasValues[col] = new SchemaColumnInfo();

                foreach (var r in rows)
                {
                    foreach (var c in r.Elements<Cell>())
                    {
                        object value = GetCellValue(stringTable, dateTimeFormats, c);
                        var column = GetCellColumn(c.CellReference);

                        // Blank cells pass null, together with whether the cell has a date style.
                        if (hasValues.TryGetValue(column, out SchemaColumnInfo ci))
                            ci.AddValue(value, IsDateTimeStyle(dateTimeFormats, c));
                    }
                }

                foreach (var col in columns.Keys)
                {
                    var item = columns[col];

                    // Each column's type comes from the values its SchemaColumnInfo gathered; the
                    // lookup always succeeds because hasValues was filled from these same keys.
                    if (hasValues.TryGetValue(col, out SchemaColumnInfo ci))
                        item.DataType = ci.GetSchemaType();

                    schema.Map.Add(item);
                }
            }

            return schema;
        }

        /// <summary>
        /// Integers are written with the invariant culture so Initialize can read them back; each
        /// parameter carries the config key registered for its name.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("FileName", this.FileName, GetConfigKey("FileName")),
                new ProviderParameter("Worksheet", this.Worksheet, GetConfigKey("Worksheet")),
                new ProviderParameter("HeaderRowIndex", this.HeaderRowIndex.ToString(CultureInfo.InvariantCulture), GetConfigKey("HeaderRowIndex")),
                new ProviderParameter("RoundingDecimalPlaces", this.RoundingDecimalPlaces.ToString(CultureInfo.InvariantCulture), GetConfigKey("RoundingDecimalPlaces")),
                new ProviderParameter("DateTimeFormatStyle", this.DateTimeFormatStyle, GetConfigKey("DateTimeFormatStyle")),
                new ProviderParameter("DateFormatStyle", this.DateFormatStyle, GetConfigKey("DateFormatStyle")),
                new ProviderParameter("TimeSpanFormatStyle", this.TimeSpanFormatStyle, GetConfigKey("TimeSpanFormatStyle")),
                new ProviderParameter("GuidFormatStyle", this.GuidFormatStyle, GetConfigKey("GuidFormatStyle")),
                new ProviderParameter("BlobFileName", this.BlobFileName, GetConfigKey("BlobFileName")),
                new ProviderParameter("BlobBasePath", this.BlobBasePath, GetConfigKey("BlobBasePath")),
            };
        }

        /// <summary>
        /// Applies parameters by name and ignores names it does not know, though every parameter's
        /// config key is still registered. An integer that fails to parse leaves the current value,
        /// e.g. HeaderRowIndex 'abc' keeps 1.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                base.AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "FileName":
                        this.FileName = p.Value;
                        break;
                    case "Worksheet":
                        this.Worksheet = p.Value;
                        break;
                    case "HeaderRowIndex":
                        if (int.TryParse(p.Value, out int index))
                            this.HeaderRowIndex = index;
                        break;
                    case "RoundingDecimalPlaces":
                        if (int.TryParse(p.Value, out int place))
                            this.RoundingDecimalPlaces = place;
                        break;
                    case "DateTimeFormatStyle":
                        this.DateTimeFormatStyle = p.Value;
                        break;
                    case "DateFormatStyle":
                        this.DateFormatStyle = p.Value;
                        break;
                    case "TimeSpanFormatStyle":
                        this.TimeSpanFormatStyle = p.Value;
                        break;
                    case "GuidFormatStyle":
                        this.GuidFormatStyle = p.Value;
                        break;
                    case "BlobFileName":
                        this.BlobFileName = p.Value;
                        break;
                    case "BlobBasePath":
                        this.BlobBasePath = p.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Only SchemaMap is set on the new writer here; the writer receives the same map object.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            return new OpenXMLDataSourceWriter()
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// Source identifier 1 is the blob filename stored by AddWithIdentifier in GetDataTable.
        /// Forward slashes become backslashes before the name is taken, e.g. 'docs/a/b.pdf' gives
        /// 'b.pdf'.
        /// </summary>
        public override string GetFileName(DataCompareItem item, int index)
        {
            var blogFileName = item.GetSourceIdentifier<string>(1);

            if (string.IsNullOrEmpty(blogFileName))
                throw new ArgumentException("Blob fileName is required for File Sync.");

            return Path.GetFileName(blogFileName.Replace("/", "\\"));
        }

        /// <summary>
        /// Same source as GetFileName, but returns the folder part, e.g. 'docs/a/b.pdf' gives
        /// 'docs\a', and a bare name gives an empty string.
        /// </summary>
        public override string GetFilePath(DataCompareItem item, int index)
        {
            var blogFileName = item.GetSourceIdentifier<string>(1);

            if (string.IsNullOrEmpty(blogFileName))
                throw new ArgumentException("Blob fileName is required for File Sync.");

            return Path.GetDirectoryName(blogFileName.Replace("/", "\\"));
        }

        /// <summary>
        /// Without BlobBasePath, the path is read as given; a relative path is resolved against the
        /// process's current directory.
        /// </summary>
        public override byte[] GetBlobData(DataCompareItem item, int index)
        {
            var blogFileName = item.GetSourceIdentifier<string>(1);

            if (string.IsNullOrEmpty(blogFileName))
                throw new ArgumentException("Blob fileName is required for File Sync.");

            blogFileName = blogFileName.Replace("/", "\\");

            if (!string.IsNullOrEmpty(BlobBasePath))
            {
                // GetFullPath resolves '..' segments before the check, so the check sees the final
                // location. A rooted blob path makes Path.Combine drop the base, and the check
                // then compares that rooted path.
                blogFileName = Path.GetFullPath(Path.Combine(BlobBasePath, blogFileName));

                if (!IsInsideFolder(BlobBasePath, blogFileName))
                    throw new ArgumentException(string.Format("The Blob file '{0}' is outside of the base path.", blogFileName));
            }

            return File.ReadAllBytes(blogFileName);
        }

        /// <summary>
        /// Adds exactly one separator to the normalized base, so 'C:\data' does not match
        /// 'C:\database\x'; case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            var root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Places the property grid inside the window whose handle is passed in, filling it;
        /// ConnectionProperties wraps this reader for the grid.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            System.Windows.Forms.Control wrapControl = System.Windows.Forms.Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = wrapControl.Font;
            _connectionIf.Size = new System.Drawing.Size(wrapControl.Width, wrapControl.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            wrapControl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Only checks that FileName is not empty; on failure it shows the message in a dialog and
        /// returns false rather than throwing.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(this.FileName))
                    throw new ArgumentException("You must specify a valid ExcelFileName.");

                return true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "OpenXMLDatasourceReader", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }

        /// <summary>
        /// The reader and its setup object are the same instance.
        /// </summary>
        public IDataSourceReader GetReader()
        {
            return this;
        }
    }
}
