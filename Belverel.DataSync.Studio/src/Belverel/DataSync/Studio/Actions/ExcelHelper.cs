/*
 * Writes a DataTableStore to a new .xlsx workbook using the Open XML SDK. The workbook has one
 * sheet named Export, with a header row of view column names followed by one row per data row.
 * Headers, text and GUIDs go into a shared string table, and a dictionary keeps each distinct text
 * once and maps it to its index. Numeric types become number cells, and dates become OLE
 * Automation serial numbers shown with cell format 1. Column letters are computed once per view
 * column before any row is written. Characters not allowed in XML are removed from text values
 * before they are stored.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belverel.DataSync.Studio.Actions
{
    class ExcelHelper
    {
        /// <summary>
        /// Matches every character outside tab, line feed, carriage return and the ranges 0x20 to
        /// 0xD7FF, 0xD800 to 0xDFFF and 0xE000 to 0xFFFD. Control characters and 0xFFFE or 0xFFFF
        /// are therefore removed.
        /// </summary>
        private static readonly Regex _InvalidXmlCharsExpression = new Regex(
            "[^\\x09\\x0A\\x0D\\x20-\\uD7FF\\uD800-\\uDFFF\\uE000-\\uFFFD]",
            RegexOptions.Multiline | RegexOptions.Compiled);

        //
        // http://office.microsoft.com/en-us/excel-help/excel-specifications-and-limits-HP010342495.aspx
        // http://en.wikipedia.org/wiki/List_of_Unicode_characters
        //

        public void CreateExcelFile(string fileName, DataTableStore dt)
        {
            // Any existing file is deleted first, so the workbook is always written to a fresh
            // file.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using var spreadsheetDocument = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook);

            //
            // Create The Document Parts
            //
            var workbookpart = spreadsheetDocument.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();

            var worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            var sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
            sheets.Append(new[]
            {
                new Sheet
                {
                    // The sheet entry links its name to the worksheet part through the part's
                    // relationship id. As the only sheet, it has SheetId 1.
                    Id =
                        spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "Export"
                }
            });

            var sharedStringTablePart = workbookpart.AddNewPart<SharedStringTablePart>();
            sharedStringTablePart.SharedStringTable = new SharedStringTable();

            //
            // Create the Stylesheet
            //
            var stylesheet = new Stylesheet(
                new Fonts(
                    new Font(
                        new FontSize { Val = 11 },
                        new Color { Theme = 1 },
                        new FontName { Val = "Calibri" },
                        new FontFamily { Val = 2 },
                        new FontScheme { Val = FontSchemeValues.Minor }
                    )
                )
                { Count = 1 },
                new Fills(
                    new Fill(
                        new PatternFill { PatternType = PatternValues.None }
                    )
                )
                { Count = 2 },
                new Borders(
                    new Border(
                        new LeftBorder(),
                        new RightBorder(),
                        new TopBorder(),
                        new BottomBorder(),
                        new DiagonalBorder()
                    )
                )
                { Count = 1 })
            {
            };

            //
            // Create the Formats
            //
            stylesheet.AppendChild(new CellFormats());
            // Cell formats are indexed by the order they are appended. Index 0 is the default for
            // cells without a StyleIndex.
            stylesheet.CellFormats.AppendChild(new CellFormat
            {
                NumberFormatId = 0,
                FormatId = 0,
                FontId = 0,
                FillId = 0,
                BorderId = 0
            });

            // Index 1 uses built-in number format 14, a date format. Date cells select it with
            // StyleIndex = 1.
            stylesheet.CellFormats.AppendChild(new CellFormat
            {
                NumberFormatId = 14, // date format
                ApplyNumberFormat = true,
                FontId = 0,
                FillId = 0,
                BorderId = 0
            });

            //
            // Create the Style Sheet
            //
            workbookpart.AddNewPart<WorkbookStylesPart>().Stylesheet = stylesheet;

            //
            // Load the Created Items
            //
            var shareStringTable = workbookpart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;
            // Maps each text to its zero-based position in the shared string table, which cells
            // use as their value.
            var stringTableDictionary = new Dictionary<string, int>();
            var sheetData = worksheetPart.Worksheet.Elements<SheetData>().First();
            var columnCatalog = new Dictionary<string, string>();
            for (var c = 0; c < dt.ViewColumns.Count; c++)
            {
                // Maps column names to letters by view position, so the third view column gets
                // "C".
                columnCatalog[dt.ViewColumns[c].ColumnName] = GetExcelColumnName(c + 1);
            }

            //
            // Column Headers
            //
            uint rowNumber = 1;
            var headerRow = new Row { RowIndex = rowNumber };
            foreach (var c in dt.ViewColumns)
            {
                // Header cells always go through the shared string table, after stripping
                // characters that are invalid in XML.
                var cell = new Cell
                {
                    CellReference = columnCatalog[c.ColumnName] + rowNumber,
                    CellValue = new CellValue(InsertSharedStringItem(StripInvalidXmlChars(DataSchemaTypeConverter.ConvertTo<string>(c.ColumnName)), stringTableDictionary, shareStringTable)),
                    DataType = new EnumValue<CellValues>(CellValues.SharedString)
                };
                headerRow.AppendChild(cell);
            }
            sheetData.AppendChild(headerRow);

            //
            // Rows
            //
            foreach (var r in dt.Rows)
            {
                // The pre-increment makes the first data row 2, right after the header.
                var row = new Row { RowIndex = ++rowNumber };

                foreach (var c in dt.ViewColumns)
                {
                    var cell = new Cell
                    {
                        CellReference = columnCatalog[c.ColumnName] + rowNumber
                    };

                    var val = r[c.ColumnName];
                    // A null value appends no cell element, so the spreadsheet shows that position
                    // as blank.
                    if (val == null) // Ignore Null Values
                    {
                        continue;
                    }

                    // Unlike the CSV export, this switches on the full type name, such as
                    // System.Int32.
                    switch (dt.Columns[c.ColumnName].DataType.ToString())
                    {
                        case "System.Int16":
                        case "System.Int32":
                        case "System.Int64":
                        case "System.Single":
                        case "System.Double":
                        case "System.Decimal":
                        case "System.Byte":
                            cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<string>(val));
                            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                            break;
                        case "System.DateTime":
                            // ToOADate gives a day count as a double. Invariant culture keeps the
                            // decimal point as '.' whatever the user's locale.
                            cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<System.DateTime>(val).ToOADate().ToString(CultureInfo.InvariantCulture));
                            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
                            cell.StyleIndex = 1;  // Use the date format on cells
                            break;
                        case "System.Guid":
                            // The "B" format writes 32 hex digits with hyphens inside braces,
                            // stored as shared text.
                            cell.CellValue = new CellValue(InsertSharedStringItem(DataSchemaTypeConverter.ConvertTo<System.Guid>(val).ToString("B"), stringTableDictionary, shareStringTable));
                            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                            break;
                        default:
                            // All remaining types are converted to text and stored as shared
                            // strings.
                            cell.CellValue = new CellValue(InsertSharedStringItem(StripInvalidXmlChars(DataSchemaTypeConverter.ConvertTo<string>(val)), stringTableDictionary, shareStringTable));
                            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                            break;

                    }
                    row.AppendChild(cell);
                }
                sheetData.AppendChild(row);
            }

            //
            // Save The Document
            //
            workbookpart.WorkbookStylesPart.Stylesheet.Save();
            shareStringTable.Save();
            workbookpart.Workbook.Save();
            spreadsheetDocument.Close();
        }

        /// <summary>
        /// Returns the index of value in the shared string table as text. A new value is appended
        /// to the table and given dictionary.Count as its index, which matches its position because
        /// each distinct text is appended only once. A repeated value reuses its existing index. A
        /// null value makes Dictionary.ContainsKey throw ArgumentNullException.
        /// </summary>
        private static string InsertSharedStringItem(string value, Dictionary<string, int> dictionary, SharedStringTable stringTable)
        {
            if (!dictionary.ContainsKey(value))
            {
                stringTable.AppendChild(new SharedStringItem(new Text(value)));
                dictionary.Add(value, dictionary.Count);
            }

            return dictionary[value].ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a 1-based column number to bijective base-26 letters. For 28, iChar is 27 % 26
        /// = 1, giving 'B', and iCol becomes 27 / 26 = 1. Then iChar is 0, giving 'A', and iCol
        /// becomes 0, so the result is "AB". For 26, one pass gives "Z".
        /// </summary>
        private static string GetExcelColumnName(int columnNumber)
        {
            int iCol = columnNumber;
            string retVal = string.Empty;
            while (iCol > 0)
            {
                int iChar = (iCol - 1) % 26;
                retVal = System.Convert.ToChar(65 + iChar) + retVal;
                iCol = (iCol - iChar) / 26;
            }
            return retVal;
        }

        private static string StripInvalidXmlChars(string objectValue)
        {
            // Null and empty strings are returned unchanged. Otherwise every character matched by
            // the expression is removed.
            return string.IsNullOrEmpty(objectValue) ? objectValue : _InvalidXmlCharsExpression.Replace(objectValue, string.Empty);
        }
    }
}
