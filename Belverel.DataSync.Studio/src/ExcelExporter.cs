/*
 * Writes a DataTableStore to a new single-sheet .xlsx workbook using the Open XML SDK. The sheet
 * gets a header row of bold column names, then one row per store row, and each cell's type is
 * chosen from its column's data type. WriteWorkbook drives the work: GetColumnLetters builds cell
 * references, AddSharedString interns text in the shared string table, and CleanText strips regex
 * matches from text. The nested StyleSheetBuilder builds the stylesheet once and exposes the
 * indexes of its cell formats, which cells carry as StyleIndex values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Belverel.DataSync;
using File = System.IO.File;

internal sealed class ExcelExporter
{
	/// <summary>
	/// Multiline makes any ^ and $ in the looked-up pattern match at each line break. The regex is
	/// compiled once and shared by every CleanText call.
	/// </summary>
	private static readonly Regex CleanupPattern = new Regex(StringLookup.o(-85468724), RegexOptions.Multiline | RegexOptions.Compiled);
	public void WriteWorkbook(string fileName, DataTableStore store)
	{
		// Any existing file at the path is removed first, so the package is always created from
		// scratch.
		if (File.Exists(fileName))
		{
			File.Delete(fileName);
		}
		using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
		{
			ExcelExporter.StyleSheetBuilder styles = new ExcelExporter.StyleSheetBuilder();
			WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
			workbookPart.Workbook = new Workbook();
			WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
			worksheetPart.Worksheet = new Worksheet(new OpenXmlElement[]
			{
				new SheetData()
			});
			// The sheet entry links the workbook to the worksheet part through its relationship
			// id; there is exactly one sheet, with SheetId 1.
			Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());
			sheets.Append(new OpenXmlElement[]
			{
				new Sheet
				{
					Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
					SheetId = 1u,
					Name = StringLookup.o(-85460820)
				}
			});
			// The shared string table starts empty, which AddSharedString relies on because it
			// numbers items from zero in append order.
			workbookPart.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable();
			workbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = styles.GetStylesheet();
			SharedStringTable sharedStringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().First<SharedStringTablePart>().SharedStringTable;
			// Maps each text already in the table to its index, so repeated values share one
			// shared string entry.
			Dictionary<string, int> sharedStringIndexes = new Dictionary<string, int>();
			SheetData sheetData = worksheetPart.Worksheet.Elements<SheetData>().First<SheetData>();
			// Maps column name to letters by position in ViewColumns, so the 28th column gets
			// "AB". If two view columns shared a name, the later position would win for both.
			Dictionary<string, string> columnLetters = new Dictionary<string, string>();
			for (int i = 0; i < store.ViewColumns.Count; i++)
			{
				columnLetters[store.ViewColumns[i].ColumnName] = ExcelExporter.GetColumnLetters(i + 1);
			}
			// The header is row 1, and data rows follow from row 2.
			uint rowIndex = 1u;
			Row headerRow = new Row
			{
				RowIndex = rowIndex
			};
			foreach (DataTableStoreViewColumn viewColumn in store.ViewColumns)
			{
				Cell cell = new Cell
				{
					CellReference = columnLetters[viewColumn.ColumnName] + rowIndex.ToString()
				};
				cell.StyleIndex = styles.BoldStyleIndex();
				cell.CellValue = new CellValue(ExcelExporter.AddSharedString(ExcelExporter.CleanText(DataSchemaTypeConverter.ConvertTo<string>(viewColumn.ColumnName)), sharedStringIndexes, sharedStringTable));
				cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
				headerRow.AppendChild<Cell>(cell);
			}
			sheetData.AppendChild<Row>(headerRow);
			foreach (DataTableStoreRow dataTableStoreRow in store.Rows)
			{
				// The pre-increment gives the first data row index 2, the next 3, and so on,
				// matching the cell references built below.
				Row row = new Row
				{
					RowIndex = rowIndex += 1u
				};
				foreach (DataTableStoreViewColumn viewColumn in store.ViewColumns)
				{
					Cell cell = new Cell
					{
						CellReference = columnLetters[viewColumn.ColumnName] + rowIndex.ToString()
					};
					object value = dataTableStoreRow[viewColumn.ColumnName];
					// Null values get no cell at all, leaving a gap in the row. The row itself is
					// still appended, even when every value in it is null.
					if (value != null)
					{
						// The cell type is chosen by comparing the store column's data type name
						// against looked-up names. Values in the first group are written as plain
						// numbers from their string form.
						string typeName = store.Columns[viewColumn.ColumnName].DataType.ToString();
						if (typeName == StringLookup.o(-85460104) || typeName == StringLookup.o(-85460150) || typeName == StringLookup.o(-85460137) || typeName == StringLookup.o(-85460192) || typeName == StringLookup.o(-85460234) || typeName == StringLookup.o(-85460286) || typeName == StringLookup.o(-85460299))
						{
							cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<string>(value));
							cell.DataType = new EnumValue<CellValues>(CellValues.Number);
						}
						else if (typeName == StringLookup.o(-85460352))
						{
							// Dates become OLE Automation serial numbers, written with the
							// invariant culture so the decimal separator is always a period. The
							// style index decides how Excel displays the serial.
							cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
							cell.DataType = new EnumValue<CellValues>(CellValues.Number);
							cell.StyleIndex = styles.DateTimeStyleIndex();
						}
						else if (typeName == StringLookup.o(-85470337))
						{
							// Uses the same serial conversion as above; only the style differs.
							cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
							cell.DataType = new EnumValue<CellValues>(CellValues.Number);
							cell.StyleIndex = styles.TimeStyleIndex();
						}
						else if (typeName == StringLookup.o(-85470395))
						{
							cell.CellValue = new CellValue(DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToOADate().ToString(CultureInfo.InvariantCulture));
							cell.DataType = new EnumValue<CellValues>(CellValues.Number);
							cell.StyleIndex = styles.DateStyleIndex();
						}
						else if (typeName == StringLookup.o(-85460114))
						{
							// Guids are formatted with a looked-up format string and, unlike other
							// text, are not passed through CleanText.
							cell.CellValue = new CellValue(ExcelExporter.AddSharedString(DataSchemaTypeConverter.ConvertTo<Guid>(value).ToString(StringLookup.o(-85469444)), sharedStringIndexes, sharedStringTable));
							cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
						}
						else
						{
							// Every other type falls back to its string form, cleaned by the regex
							// and stored as a shared string.
							cell.CellValue = new CellValue(ExcelExporter.AddSharedString(ExcelExporter.CleanText(DataSchemaTypeConverter.ConvertTo<string>(value)), sharedStringIndexes, sharedStringTable));
							cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
						}
						row.AppendChild<Cell>(cell);
					}
				}
				sheetData.AppendChild<Row>(row);
			}
			// Each part is saved before the package itself; the using block then closes the file.
			spreadsheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
			sharedStringTable.Save();
			spreadsheetDocument.WorkbookPart.Workbook.Save();
			spreadsheetDocument.Save();
		}
	}
	/// <summary>
	/// Returns, as an invariant-culture string, the zero-based index of text in the shared string
	/// table, appending a new item only for unseen text. The new index is the dictionary count
	/// before the add, which equals the item's position as long as this method is the only writer
	/// to a table that started empty. Null text would make the dictionary lookup throw.
	/// </summary>
	private static string AddSharedString(string text, Dictionary<string, int> indexes, SharedStringTable table)
	{
		if (!indexes.ContainsKey(text))
		{
			table.AppendChild<SharedStringItem>(new SharedStringItem(new OpenXmlElement[]
			{
				new Text(text)
			}));
			indexes.Add(text, indexes.Count);
		}
		return indexes[text].ToString(CultureInfo.InvariantCulture);
	}
	/// <summary>
	/// Converts a 1-based column number to Excel letters in bijective base 26. For 28: offset 1
	/// gives "B" and remaining 1, then offset 0 gives "A", so the result is "AB". For 26: offset 25
	/// gives "Z" and remaining 0, so the result is "Z". Zero or a negative number returns an empty
	/// string.
	/// </summary>
	private static string GetColumnLetters(int columnNumber)
	{
		int remaining = columnNumber;
		string letters = string.Empty;
		while (remaining > 0)
		{
			int offset = (remaining - 1) % 26;
			letters = Convert.ToChar(65 + offset).ToString() + letters;
			remaining = (remaining - offset) / 26;
		}
		return letters;
	}
	/// <summary>
	/// Null and empty text are returned unchanged; otherwise every match of CleanupPattern is
	/// removed.
	/// </summary>
	private static string CleanText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		return ExcelExporter.CleanupPattern.Replace(text, string.Empty);
	}
	/// <summary>
	/// Builds the stylesheet once in its constructor and records each cell format's zero-based
	/// position in CellFormats, the value that cells use as StyleIndex. The getters return
	/// meaningful values only because the constructor sets them all.
	/// </summary>
	private sealed class StyleSheetBuilder
	{
		public StyleSheetBuilder()
		{
			this.stylesheet = this.CreateStylesheet();
		}
		public uint DefaultStyleIndex()
		{
			return this.defaultStyleIndex;
		}
		private void SetDefaultStyleIndex(uint value)
		{
			this.defaultStyleIndex = value;
		}
		public uint BoldStyleIndex()
		{
			return this.boldStyleIndex;
		}
		private void SetBoldStyleIndex(uint value)
		{
			this.boldStyleIndex = value;
		}
		public uint DateTimeStyleIndex()
		{
			return this.dateTimeStyleIndex;
		}
		private void SetDateTimeStyleIndex(uint value)
		{
			this.dateTimeStyleIndex = value;
		}
		public uint DateStyleIndex()
		{
			return this.dateStyleIndex;
		}
		private void SetDateStyleIndex(uint value)
		{
			this.dateStyleIndex = value;
		}
		public uint TimeStyleIndex()
		{
			return this.timeStyleIndex;
		}
		private void SetTimeStyleIndex(uint value)
		{
			this.timeStyleIndex = value;
		}
		public Stylesheet GetStylesheet()
		{
			return this.stylesheet;
		}
		/// <summary>
		/// Font 0 is the default font and font 1 is bold; there is one fill and one border. Cell
		/// formats are appended in the order default, bold, date-time, date, time, so their indexes
		/// are 0 through 4. Each index is read as the child count minus one right after its append.
		/// </summary>
		private Stylesheet CreateStylesheet()
		{
			Stylesheet stylesheet = new Stylesheet();
			Fonts fonts = new Fonts();
			Font font = new Font(new OpenXmlElement[]
			{
				new Bold()
			});
			fonts.Append(new OpenXmlElement[]
			{
				new Font()
			});
			fonts.Append(new OpenXmlElement[]
			{
				font
			});
			Fills fills = new Fills();
			Fill fill = new Fill();
			fills.Append(new OpenXmlElement[]
			{
				fill
			});
			Borders borders = new Borders();
			Border border = new Border();
			borders.Append(new OpenXmlElement[]
			{
				border
			});
			CellFormats cellFormats = new CellFormats();
			CellFormat cellFormat = new CellFormat
			{
				FontId = 0u,
				FillId = 0u,
				BorderId = 0u
			};
			cellFormats.Append(new OpenXmlElement[]
			{
				cellFormat
			});
			OpenXmlElementList childElements = cellFormats.ChildElements;
			this.SetDefaultStyleIndex((uint)(childElements.Count - 1));
			CellFormat boldCellFormat = new CellFormat
			{
				FontId = 1u,
				FillId = 0u,
				BorderId = 0u,
				ApplyFont = true
			};
			cellFormats.Append(new OpenXmlElement[]
			{
				boldCellFormat
			});
			childElements = cellFormats.ChildElements;
			this.SetBoldStyleIndex((uint)(childElements.Count - 1));
			cellFormats.Append(new OpenXmlElement[]
			{
				new CellFormat
				{
					// Uses built-in number format ids from the spreadsheet standard: 22 is date
					// and time, 14 is short date, and 21 is time.
					NumberFormatId = 22u,
					ApplyNumberFormat = true
				}
			});
			childElements = cellFormats.ChildElements;
			this.SetDateTimeStyleIndex((uint)(childElements.Count - 1));
			cellFormats.Append(new OpenXmlElement[]
			{
				new CellFormat
				{
					NumberFormatId = 14u,
					ApplyNumberFormat = true
				}
			});
			childElements = cellFormats.ChildElements;
			this.SetDateStyleIndex((uint)(childElements.Count - 1));
			cellFormats.Append(new OpenXmlElement[]
			{
				new CellFormat
				{
					NumberFormatId = 21u,
					ApplyNumberFormat = true
				}
			});
			childElements = cellFormats.ChildElements;
			this.SetTimeStyleIndex((uint)(childElements.Count - 1));
			// The child order of fonts, fills, borders and then cell formats follows the sequence
			// the stylesheet schema requires.
			stylesheet.Append(new OpenXmlElement[]
			{
				fonts
			});
			stylesheet.Append(new OpenXmlElement[]
			{
				fills
			});
			stylesheet.Append(new OpenXmlElement[]
			{
				borders
			});
			stylesheet.Append(new OpenXmlElement[]
			{
				cellFormats
			});
			return stylesheet;
		}
		/// <summary>
		/// These indexes into CellFormats are set by CreateStylesheet and stay zero until it runs.
		/// </summary>
		private uint defaultStyleIndex;
		private uint boldStyleIndex;
		private uint dateTimeStyleIndex;
		private uint dateStyleIndex;
		private uint timeStyleIndex;
		private readonly Stylesheet stylesheet;
	}
}
