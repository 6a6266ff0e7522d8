/*
 * Asks for a file path through a save dialog and writes a CSV with a header line of view column
 * names, then one line per row. Each cell is formatted by the lowercased name of the underlying
 * column's data type. Any exception is caught and shown in an error message box, and nothing is
 * rethrown.
 */
using Belverel.DataSync;
using System;
using System.IO;
using System.Windows.Forms;

internal sealed class DataTableCsvExporter
{
    public void ExportToCsv(DataTableStore target)
    {
        try
        {
            using (System.Windows.Forms.SaveFileDialog saveDialog = new SaveFileDialog())
            {
                saveDialog.CheckPathExists = true;
                saveDialog.FileName = string.Format("TargetExport-{0}.csv", StringLookup.o(-85460820));
                saveDialog.Filter = "CSV Files (*.csv)|*.csv";
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    using (System.IO.StreamWriter csv = System.IO.File.CreateText(saveDialog.FileName))
                    {
                        // This 1-based counter writes a comma after every name but the last: with
                        // 3 view columns, commas follow names 1 and 2.
                        int headerCount = 1;
                        foreach (var col in target.ViewColumns)
                        {
                            csv.Write(col.ColumnName);
                            if (headerCount < target.ViewColumns.Count)
                            {
                                csv.Write(",");
                            }
                            headerCount++;
                        }

                        csv.Write(Environment.NewLine);

                        foreach (var row in target.Rows)
                        {
                            int colIndex = 1;
                            foreach (DataTableStoreViewColumn col in target.ViewColumns)
                            {
                                // The type comes from target.Columns, looked up by view column
                                // name, so a String column yields "string" and Int32 yields
                                // "int32".
                                string colTypeName = target.Columns[col.ColumnName].DataType.Name.ToLower();
                                switch (colTypeName)
                                {
                                    case "string":
                                        var val = row[col.ColumnName];
                                        if (val != null)
                                        {
                                            // The value is wrapped in quotes with inner quotes
                                            // doubled, so He said "hi" becomes "He said ""hi""". A
                                            // null value writes nothing, which leaves an empty
                                            // field.
                                            csv.Write(string.Format("\"{0}\"",cleanString(val)));
                                        }
                                        break;
                                    case "datetime":
                                        // The inner Format turns the escaped braces into a quoted
                                        // "{0:…}" placeholder whose format specifier is the
                                        // resource value, and the outer Format applies it to the
                                        // cell.
                                        csv.Write(string.Format(string.Format("\"{{0:{0}}}\"", Resources2.ValidationMessage()), row[col.ColumnName]));
                                        break;
                                    default:
                                        // Every other type is written raw through Write(object),
                                        // except the one type name returned by this lookup, which
                                        // leaves the field empty.
                                        if (colTypeName != StringLookup.o(-85469047))
                                        {
                                            csv.Write(row[col.ColumnName]);
                                        }
                                        break;
                                }
                                
                                if (colIndex < target.ViewColumns.Count)
                                {
                                    csv.Write(",");
                                }
                                colIndex++;
                            }

                            csv.Write(Environment.NewLine);
                        }
                        csv.Close();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }	
    }

    private string cleanString(object val)
    {
        // Null maps to an empty string. Otherwise ToString() is used with each quote doubled for
        // CSV quoting.
        if (val == null)
        {
            return string.Empty;
        }
        return val.ToString().Replace("\"", "\"\"");
    }
}
