/*
 * Builds a one-sheet .xlsx workbook in memory from column definitions and a list of dictionary
 * rows, then copies the finished package to the caller's stream. WriteExcelFile creates the
 * workbook, the sheet, a shared string table and a small stylesheet, and maps each included column
 * to a letter with GetExcelColumnName. It then writes a header row of column names and one row per
 * item. Text cells go through InsertSharedStringItem, which keeps a dictionary in step with the
 * string table so that a repeated string reuses one index. Numbers and dates are written inline,
 * and the package is closed before the memory stream is copied out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Belverel.Console.Library;
using Belverel.DataSync;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library
{
    public class ExcelFileWriterHelper
    {
        /// <summary>
        /// The name argument becomes the sheet name. The includeColumns list sets both the column
        /// order and the keys read from every data row.
        /// </summary>
        public static void WriteExcelFile(string name, List<WebStoreTableColumn> includeColumns, WebStoreResult data_result, Stream outputStream)
        {
            // The package is built in a memory stream and copied only after the document is
            // closed, so outputStream receives the complete file.
            using (MemoryStream ms = new MemoryStream())
            {
                using (SpreadsheetDocument myDoc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
                {
                    var workbookpart = myDoc.AddWorkbookPart();

                    workbookpart.Workbook = new Workbook();

                    var worksheetPart = workbookpart.AddNewPart<WorksheetPart>();

                    worksheetPart.Worksheet = new Worksheet(new SheetData());

                    var sheets = myDoc.WorkbookPart.Workbook.AppendChild(new Sheets());

                    sheets.Append(new Sheet()
                    {
                        Id = myDoc.WorkbookPart.GetIdOfPart(worksheetPart),
                        SheetId = 1,
                        Name = name
                    });

                    // The table starts empty and gains items while the header and data cells are
                    // written. It is saved near the end.
                    workbookpart.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable();

                    Stylesheet ss = new Stylesheet();
                    ss.Fonts = new Fonts(
                        new Font( // Index 0 - default
                            new FontSize() { Val = 11 },
                            new Color { Theme = (UInt32Value)1U },
                            new FontName { Val = "Calibri" },
                            new FontFamily { Val = 2 },
                            new FontScheme { Val = FontSchemeValues.Minor })
                    ) { Count = (uint)1 };

                    // Both fills are listed so that fill index 0 is the empty fill. That is the
                    // index used by every cell format here.
                    ss.Fills = new Fills(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } }, new Fill { PatternFill = new PatternFill { PatternType = PatternValues.Gray125 } }) { Count = 2 };

                    ss.Borders = new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())) { Count = 1 };

                    ss.AppendChild(new CellFormats());
                    ss.CellFormats.AppendChild(new CellFormat() { NumberFormatId = 0, FormatId = 0, FontId = 0, FillId = 0, BorderId = 0 });
                    // Cell format index 1 uses built-in number format 14, a short date. Date cells
                    // select it with StyleIndex = 1.
                    ss.CellFormats.AppendChild(new CellFormat() { NumberFormatId = 14, ApplyNumberFormat = true, FontId = 0, FillId = 0, BorderId = 0 });

                    workbookpart.AddNewPart<WorkbookStylesPart>().Stylesheet = ss;

                    SharedStringTable sharedStringTable = workbookpart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;

                    // Maps each string to its position in the shared string table. It is passed to
                    // every InsertSharedStringItem call so header and data cells share indexes.
                    Dictionary<string, int> dict = new Dictionary<string, int>();

                    SheetData sheetData = worksheetPart.Worksheet.Elements<SheetData>().First();

                    Dictionary<string, string> ColumnRefLookup = new Dictionary<string, string>();

                    // Column k gets the letters for k+1, so the third column maps to "C". If two
                    // columns share a Name, the later one's letter wins.
                    for (int k = 0; k < includeColumns.Count; k++)
                    {
                        ColumnRefLookup[includeColumns[k].Name] = GetExcelColumnName(k+1);
                    }

                    UInt32 RowNumber = 1;

                    Row headerRow = new Row() { RowIndex = RowNumber };

                    foreach (WebStoreTableColumn col in includeColumns)
                    {
                        // The reference joins the column letters and the row number, for example
                        // "A1".
                        Cell headerCell = new Cell() { CellReference = ColumnRefLookup[col.Name] + RowNumber }; 

                        headerCell.CellValue = new CellValue(InsertSharedStringItem(col.Name.ConvertTo<string>(), dict, sharedStringTable));
                        headerCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                        headerRow.AppendChild(headerCell);
                    }

                    sheetData.AppendChild(headerRow);

                    foreach (IDictionary<string, object> dataRow in data_result.Items)
                    {
                        // RowNumber is incremented before it is used, so data starts at row 2
                        // beneath the header.
                        Row row = new Row() { RowIndex = ++RowNumber };

                        foreach (WebStoreTableColumn col in includeColumns)
                        {
                            Cell rowCell = new Cell() { CellReference = ColumnRefLookup[col.Name] + RowNumber };
                            // The IDictionary indexer throws KeyNotFoundException when a row lacks
                            // a key for an included column.
                            object colvalue = dataRow[col.Name];

                            // A null value creates no cell, so that position stays blank. The row
                            // itself is still appended.
                            if (colvalue != null)
                            {
                                // The column's DataType is matched as a .NET type name string. Any
                                // unlisted name falls to the default case and is written as text.
                                switch (col.DataType)
                                {
                                    case "System.Int16":
                                    case "System.Int32":
                                    case "System.Int64":
                                    case "System.Single":
                                    case "System.Double":
                                    case "System.Decimal":
                                    case "System.Byte":

                                        // Invariant culture keeps the decimal separator a dot, so
                                        // 1234.5 is written as "1234.5" rather than "1234,5".
                                        rowCell.CellValue = new CellValue(colvalue.ConvertTo<string>(System.Globalization.CultureInfo.InvariantCulture));
                                        rowCell.DataType = CellValues.Number;

                                        break;
                                    case "System.DateTime":

                                        // Dates are stored as OLE Automation serial numbers, so
                                        // noon on 31 December 1899 becomes 1.5. Style index 1
                                        // makes Excel display the number as a date.
                                        rowCell.CellValue = new CellValue(colvalue.ConvertTo<DateTime>().ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture));
                                        rowCell.DataType = CellValues.Number;
                                        rowCell.StyleIndex = 1;

                                        break;
                                    case "System.Guid":
                                        // The "B" format writes the Guid in braces with hyphens,
                                        // and the value is stored as a shared string.
                                        rowCell.CellValue = new CellValue(InsertSharedStringItem(colvalue.ConvertTo<Guid>().ToString("B"), dict, sharedStringTable));
                                        rowCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                                        break;
                                    default:
                                        rowCell.CellValue = new CellValue(InsertSharedStringItem(colvalue.ConvertTo<string>(), dict, sharedStringTable));
                                        rowCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                                        break;
                                }

                                row.AppendChild(rowCell);
                            }
                        }

                        sheetData.AppendChild(row);
                    }

                    // Each modified part is saved before Close so the in-memory elements are
                    // written into the package.
                    workbookpart.WorkbookStylesPart.Stylesheet.Save();
                    sharedStringTable.Save();
                    workbookpart.Workbook.Save();
                    myDoc.Close();
                }

                ms.Seek(0, SeekOrigin.Begin);
                // WriteTo copies the whole buffer of the memory stream to outputStream.
                ms.WriteTo(outputStream);
            }
        }

        /// <summary>
        /// Returns the item's index as a string. A new value is appended and given the dictionary's
        /// count before the add, so the first distinct string gets "0", the second "1", and a
        /// repeat of the first returns "0" again. This works only while every item in the table was
        /// added through this method.
        /// </summary>
        static string InsertSharedStringItem(string value, Dictionary<string, int> dictionary, SharedStringTable stringTable)
        {
            // If the part does not contain a SharedStringItem with
            // the supplied value, add it now.

            if (!dictionary.ContainsKey(value))
            {
                stringTable.AppendChild(new SharedStringItem(new Text(value)));
                dictionary.Add(value, dictionary.Count);
            }

            // Return the index of the item

            return dictionary[value].ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a 1-based column number into letters with no zero digit: 1 is A, 26 is Z and 27
        /// is AA. For 28, the first pass gives modulo 1, which is 'B', and leaves dividend 1. The
        /// second pass gives 'A', so the result is "AB". Zero or a negative number returns an empty
        /// string.
        /// </summary>
        static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;

            string columnName = String.Empty;

            while (dividend > 0)
            {
                // Subtracting 1 maps the digits 1 to 26 onto 0 to 25, so Z comes out as 25 instead
                // of wrapping to 0.
                int modulo = (dividend - 1) % 26;

                columnName = Convert.ToChar(65 + modulo) + columnName;

                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }
    }
}
