/*
 * Builds a new spreadsheet with the Open XML SDK and infers column types from sampled cell values.
 * CreateExcelFile replaces any file at the path with a workbook holding one worksheet, a shared
 * string table and a stylesheet, then writes one bold header row whose cells point into the shared
 * strings by index. CustomStyleSheet builds that stylesheet and records where each cell format
 * lands, so cells can refer to it by StyleIndex. ExcelSchemaColumnInfo tallies, value by value,
 * which types each sample parses as, and picks the first type in a fixed order that fits all of
 * them.
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel
{
    class ExcelHelper
    {
        //This regex id to clean invalid character XML 1.0
        readonly static Regex _InvalidXmlCharsExpression = new Regex("[^" +
                                                                    @"\x09" + @"\x0A" + @"\x0D" +
                                                                    @"\u0020-\uD7FF" +
                                                                    @"\uE000-\uFFFD" +
                                                                    @"\uD800-\uDFFF]", RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Writes only the header: one cell per column in list order, labelled with
        /// TableColumnName.
        /// </summary>
        public static void CreateExcelFile(string fileName, string workbookName, IList<DataSchemaMapColumnInfo> columns)
        {
            // Any existing file is removed first, so the workbook always starts empty.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using (var excelFile = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                CustomStyleSheet styleSheet = new CustomStyleSheet();

                //Create the WorkbookPart
                WorkbookPart wbp = excelFile.AddWorkbookPart();
                wbp.Workbook = new Workbook();
                var wsp = wbp.AddNewPart<WorksheetPart>();
                wsp.Worksheet = new Worksheet(new SheetData());
                // The Sheet entry links the workbook to the worksheet part through its
                // relationship id, giving the sheet id 1 and the supplied name.
                excelFile.WorkbookPart.Workbook.AppendChild(new Sheets()).Append(new Sheet() { Id = excelFile.WorkbookPart.GetIdOfPart(wsp), SheetId = 1, Name = workbookName });

                //Create the SharedStringTablePart
                wbp.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable();

                //Create the WorkbookStylesPart
                wbp.AddNewPart<WorkbookStylesPart>().Stylesheet = styleSheet.Stylesheet;

                //Get the shared string table part
                SharedStringTable shst = wbp.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;

                //Create a dictionary of values to remove duplicates
                Dictionary<string, int> sharedStringDictionary = new Dictionary<string, int>();

                //Get the worksheet
                var ws = wsp.Worksheet.Elements<SheetData>().First();

                //Create a dictionary to map name to excel column names.
                Dictionary<string, string> columnMap = new Dictionary<string, string>();

                for (int i = 0; i < columns.Count; i++)
                {
                    // Column letters are 1-based, so the first column maps to A.
                    columnMap[columns[i].TableColumnName] = GetExcelColumnName(i + 1 );
                }

                //Create the header row
                uint rowIndex = 1;
                var row = new Row { RowIndex = rowIndex };
                foreach (var column in columns)
                {
                    // Each header cell's reference joins the column letters with the row, such as
                    // "B1"; its value is the shared string index rather than the text, and
                    // characters invalid in XML are stripped from the name first.
                    var nameCell = new Cell() { CellReference = columnMap[column.TableColumnName] + rowIndex, StyleIndex = styleSheet.BoldStyle, CellValue = new CellValue(InsertSharedStringItem(StripInvalidXmlChars(DataSchemaTypeConverter.ConvertTo<string>(column.TableColumnName)), sharedStringDictionary, shst)), DataType = new EnumValue<CellValues>(CellValues.SharedString) };
                    row.AppendChild(nameCell);
                }
                ws.AppendChild(row);

                // Each part is saved before the package so its in-memory tree is written into the
                // file.
                wbp.WorkbookStylesPart.Stylesheet.Save();
                shst.Save();
                wbp.Workbook.Save();
                excelFile.Save();
            }
        }

        /// <summary>
        /// Returns the position of value in the shared string table as text, appending the item
        /// only when first seen; the table starts empty and gains one item per new key, so
        /// dictionary.Count before the add equals the new item's index. "Id", "Name", "Id" yield
        /// "0", "1", "0".
        /// </summary>
        static string InsertSharedStringItem(string value, Dictionary<string, int> dictionary, SharedStringTable stringTable)
        {
            if (!dictionary.ContainsKey(value))
            {
                stringTable.AppendChild(new SharedStringItem(new Text(value)));
                dictionary.Add(value, dictionary.Count);
            }

            return dictionary[value].ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a 1-based column number to letters, base 26 with no zero digit. For 28: modulo
        /// 1 gives B and dividend becomes 1; then modulo 0 gives A and dividend 0, so the result is
        /// AB. Zero or a negative number yields an empty string.
        /// </summary>
        static string GetExcelColumnName(int columnNumber)
        {
            var dividend = columnNumber;
            var name = string.Empty;

            while (dividend > 0)
            {
                var modulo = (dividend - 1) % 26;
                name = Convert.ToChar(65 + modulo) + name;
                dividend = (dividend - modulo) / 26;
            }

            return name;
        }

        static string StripInvalidXmlChars(string objectValue)
        {
            // Null and empty input pass through unchanged.
            if (String.IsNullOrEmpty(objectValue))
            {
                return objectValue;
            }
            return _InvalidXmlCharsExpression.Replace(objectValue, string.Empty);
        }

        /// <summary>
        /// Builds the stylesheet once and exposes the index of each cell format; each index is read
        /// right after its Append, so it matches only while formats are appended in this order.
        /// </summary>
        class CustomStyleSheet
        {
            public uint DefaultStyle { get; private set; }

            public uint BoldStyle { get; private set; }

            public uint DateTimeStyle { get; private set; }

            public uint DateStyle { get; private set; }

            public uint TimeSpanStyle { get; private set; }

            public Stylesheet Stylesheet { get; }

            public CustomStyleSheet()
            {
                Stylesheet = GenerateStyleSheet();
            }

            Stylesheet GenerateStyleSheet()
            {
                Stylesheet styleSheet = new Stylesheet();

                Fonts fonts1 = new Fonts();

                Font font2 = new Font();
                Bold bold1 = new Bold();
                font2.Append(bold1);

                // The plain font is appended before the bold one, so FontId 0 is plain and FontId
                // 1 is bold, as the cell formats below expect.
                Font font1 = new Font();
                fonts1.Append(font1);
                fonts1.Append(font2);

                Fills fills1 = new Fills();
                Fill fill1 = new Fill();
                // One empty fill and one empty border give FillId 0 and BorderId 0 an entry to
                // refer to.
                fills1.Append(fill1);

                Borders borders1 = new Borders();
                Border border1 = new Border();
                borders1.Append(border1);

                CellFormats cellFormats1 = new CellFormats();

                // Default style
                CellFormat cellFormat1 = new CellFormat() { FontId = 0U, FillId = 0U, BorderId = 0U };

                cellFormats1.Append(cellFormat1);

                // Appending in this order gives the indices Default 0, Bold 1, DateTime 2, Date 3
                // and TimeSpan 4.
                DefaultStyle = (uint)(cellFormats1.ChildElements.Count - 1);

                // Styles

                // BoldStyle
                CellFormat cellFormat2 = new CellFormat() { FontId = 1U, FillId = 0U, BorderId = 0U, ApplyFont = true };
                cellFormats1.Append(cellFormat2);

                BoldStyle = (uint)(cellFormats1.ChildElements.Count - 1);

                // DateTime Formatter
                cellFormats1.Append(new CellFormat() { NumberFormatId = 22U, ApplyNumberFormat = true }); // DateTime
                DateTimeStyle = (uint)(cellFormats1.ChildElements.Count - 1);

                // Date Formatter
                cellFormats1.Append(new CellFormat() { NumberFormatId = 14U, ApplyNumberFormat = true }); // m/d/yy
                DateStyle = (uint)(cellFormats1.ChildElements.Count - 1);

                // Duration Formatter
                cellFormats1.Append(new CellFormat() { NumberFormatId = 21U, ApplyNumberFormat = true });
                TimeSpanStyle = (uint)(cellFormats1.ChildElements.Count - 1);

                // The stylesheet receives fonts, fills, borders, then cell formats.
                styleSheet.Append(fonts1);
                styleSheet.Append(fills1);
                styleSheet.Append(borders1);
                styleSheet.Append(cellFormats1);

                return styleSheet;
            }
        }
    }

    /// <summary>
    /// Accumulates, over the non-blank values seen for one column, how many could be read as each
    /// type; the counts are independent, so one value can raise several totals.
    /// </summary>
    class ExcelSchemaColumnInfo
    {
        public int TotalValues { get; set; }

        public int TotalInt { get; set; }

        public int TotalLong { get; set; }

        public int TotalDecimal { get; set; }

        public int TotalGuid { get; set; }

        public int TotalBool { get; set; }

        public int TotalDateTime { get; set; }

        public int TotalDate { get; set; }

        public int TotalTimeSpan { get; set; }

        /// <summary>
        /// Null and blank strings are ignored and don't raise TotalValues, so they never rule a
        /// type out. Strings are tried against each type with invariant culture: "42" raises Int,
        /// Long and Decimal, "true" raises only Bool, and "abc" raises only TotalValues. Values
        /// other than string, DateTime and TimeSpan are ignored.
        /// </summary>
        public void AddValue(object value, bool isDateTimeStyle)
        {
            if (value == null)
            {
                return;
            }

            switch (value)
            {
                case string stringValue when string.IsNullOrWhiteSpace(stringValue):
                    return; //Skip
                case string stringValue:
                {
                    TotalValues++;

                    if (int.TryParse(stringValue, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture, out int i32))
                    {
                        TotalInt++;
                    }

                    if (long.TryParse(stringValue, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture, out long iLong))
                    {
                        TotalLong++;
                    }

                    if (decimal.TryParse(stringValue, ConversionNumberStyles.Float, CultureInfo.InvariantCulture, out decimal d128))
                    {
                        TotalDecimal++;
                    }

                    if (Guid.TryParse(stringValue, out Guid x))
                    {
                        TotalGuid++;
                    }

                    if (bool.TryParse(stringValue, out bool bo))
                    {
                        TotalBool++;
                    }

                    break;
                }
                case DateTime dateTimeValue:
                {
                    TotalValues++;

                    // An OLE Automation date below 1 falls on or before the base day, so the value
                    // is counted as a duration; a midnight time counts as a date and every
                    // DateTime counts as a DateTime, so one value can add to all three.
                    if (dateTimeValue.ToOADate() < 1d)
                    {
                        TotalTimeSpan++;
                    }

                    if (dateTimeValue.TimeOfDay.Equals(TimeSpan.Zero))
                    {
                        TotalDate++;
                    }

                    TotalDateTime++;

                    break;
                }
                case TimeSpan _:
                    TotalValues++;
                    TotalTimeSpan++;
                    break;
            }
        }

        /// <summary>
        /// The first type whose count equals TotalValues wins, so the order decides overlaps:
        /// TimeSpan before Date before DateTime, bool before the numbers, and int before long
        /// before decimal. "1", "2", "3000000000" give Int 2 and Long 3 of 3, hence long; a value
        /// that fits none of the types, or no values at all, gives string.
        /// </summary>
        public Type GetSchemaType()
        {
            if (TotalValues > 0)
            {
                if (TotalTimeSpan == TotalValues)
                {
                    return typeof(TimeSpan);
                }

                if (TotalDate == TotalValues)
                {
                    return typeof(Date);
                }

                if (TotalDateTime == TotalValues)
                {
                    return typeof(DateTime);
                }

                if (TotalBool == TotalValues)
                {
                    return typeof(bool);
                }

                if (TotalInt == TotalValues)
                {
                    return typeof(int);
                }

                if (TotalLong == TotalValues)
                {
                    return typeof(long);
                }

                if (TotalDecimal == TotalValues)
                {
                    return typeof(decimal);
                }

                if (TotalGuid == TotalValues)
                {
                    return typeof(Guid);
                }
            }

            return typeof(string);
        }
    }
}
