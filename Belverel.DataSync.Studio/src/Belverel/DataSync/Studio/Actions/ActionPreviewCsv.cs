/*
 * Exports a DataTableStore to a CSV file the user picks in a save dialog. It writes one header
 * line of view column names, then one line per row. Each value is formatted by its column's data
 * type: strings and dates are quoted, with any embedded quotes doubled by GetCSVStringValue. Byte
 * arrays are left as empty fields, and all other types are written as they are. Any exception
 * raised after the dialog opens is shown in a message box instead of being passed to the caller.
 */
using Belverel.DataSync.Studio.Properties;
using System;
using System.IO;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionPreviewCsv
    {
        /// <summary>
        /// Output column order follows dt.ViewColumns, and each column's data type is looked up in
        /// dt.Columns by the same name.
        /// </summary>
        public void WriteFile(DataTableStore dt)
        {
            try
            {
                using var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    FileName = string.Format("{0}.csv", "Export"),
                    Filter = "Csv Documents (*.csv)|*.csv"
                };

                // Cancelling the dialog returns before any file is created.
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    return;

                // File.CreateText creates the file, or overwrites an existing one, as UTF-8 text.
                using var sw = File.CreateText(saveFileDialog.FileName);
                var rowCount = 1;
                
                //
                // Header
                //
                var columnCount = 1;
                foreach (var c in dt.ViewColumns)
                {
                    sw.Write(c.ColumnName);
                    // A comma is written only between columns. With 3 view columns, positions 1
                    // and 2 get a comma and position 3 does not.
                    if (columnCount < dt.ViewColumns.Count)
                    {
                        sw.Write(",");
                    }
                    columnCount++;
                }

                sw.Write(Environment.NewLine);

                //
                // Actual Row Data
                //
                foreach (var row in dt.Rows)
                {
                    rowCount++;

                    columnCount = 1;
                    foreach (var c in dt.ViewColumns)
                    {
                        // The switch uses the lower-cased short type name, so String, DateTime and
                        // Byte[] match "string", "datetime" and "byte[]".
                        switch (dt.Columns[c.ColumnName].DataType.Name.ToLower())
                        {
                            case "string":
                                var value = row[c.ColumnName];
                                // A null string writes nothing, but the separator below still
                                // runs, which leaves an empty field.
                                if (value == null)
                                    break;

                                // Replace Quotes with Double Quotes, Excel CSV Format
                                sw.Write($"\"{GetCSVStringValue(value)}\"");
                                break;
                            case "datetime":
                                // The escaped braces build a format such as "{0:<DateTimeFormat>}"
                                // wrapped in literal quotes. string.Format then applies it to the
                                // cell value.
                                sw.Write(string.Format($"\"{{0:{Resources.DateTimeFormat}}}\"", row[c.ColumnName]));
                                break;
                            case "byte[]":
                                // Binary columns are always exported as empty fields.
                                break;
                            default:
                                // Every other type is written unquoted in its default text form.
                                sw.Write(row[c.ColumnName]);
                                break;
                        }

                        if (columnCount < dt.ViewColumns.Count)
                        {
                            sw.Write(",");
                        }
                        columnCount++;
                    }
                    sw.Write(Environment.NewLine);
                }

                sw.Close();
            }
            catch (Exception ex)
            {
                // The message box is titled with the application name. The using declarations
                // still dispose the writer and the dialog.
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise it doubles each quote, so say "hi" becomes
        /// say ""hi"" before WriteFile adds the surrounding quotes.
        /// </summary>
        private string GetCSVStringValue(object value)
        {
            if (value == null)
                return string.Empty;

            return value.ToString().Replace("\"", "\"\"");
        }
    }
}
