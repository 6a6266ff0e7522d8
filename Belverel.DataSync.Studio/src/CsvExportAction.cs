/*
 * Exports the current data to a CSV file by setting up a CSV reader as the data destination. It
 * requires a source reader, then asks for encoding and format options and a file path; cancelling
 * either dialog returns Failure. The target file is created first and holds either a header line
 * of column display names or nothing. The reader then takes its columns either from that header or
 * from an explicit list built from the table's columns. Any exception is shown in a message box
 * and also returns Failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Providers.Csv;
using Belverel.DataSync.Studio.Actions;

internal sealed class CsvExportAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        // Without a source reader there is nothing to export, so the action stops before any
        // dialog opens.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, StringLookup.o(-85460934), Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ActionResult2.Failure;
        }

        try
        {
            using (var encodingDialog = new EncodingDialog())
            {
                if (encodingDialog.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    using (var saveDialog = new SaveFileDialog())
                    {
                        saveDialog.CheckPathExists = true;
                        saveDialog.FileName = string.Format(StringLookup.o(-85460770), StringLookup.o(-85460820));
                        saveDialog.Filter = StringLookup.o(-85460829);

                        if (saveDialog.ShowDialog() == DialogResult.OK)
                        {
                            // GetDataSchema(true) supplies the table whose columns shape the file;
                            // the table is disposed once the destination has been loaded.
                            using (DataTableStore table = context.GetDataSchema(true).GetDataTable())
                            {
                                var csvReader = new CSVFileReader
                                {
                                    FileName = saveDialog.FileName,
                                    CsvSeperator = encodingDialog.GetFormatText(),
                                    TextEncoding = encodingDialog.GetEncodingName(),
                                    EnableQuotedStrings = encodingDialog.IsFirstOptionChecked(),
                                    HeaderRowContainsColumnNames = encodingDialog.IsSecondOptionChecked()
                                };

                                csvReader.Initialize(context.GetTokenStoreService());
                                csvReader.Initialize(context.GetSecurityService());
                                csvReader.Initialize(context.GetValueStoreService());
                                csvReader.Initialize(context.ProjectProperties);

                                if (csvReader.HeaderRowContainsColumnNames)
                                {
                                    // The separator chosen in the dialog is turned into the
                                    // joining text through CSVFileSeperator. WriteAllText creates
                                    // the file, or overwrites an existing one.
                                    File.WriteAllText(saveDialog.FileName, string.Join(GenericSingleton<CSVFileSeperator>.Current.Get(csvReader.CsvSeperator), table.Columns.Select(column => column.DisplayName)), encodingDialog.GetSelectedEncoding());
                                }
                                else
                                {
                                    File.WriteAllText(saveDialog.FileName, null, encodingDialog.GetSelectedEncoding());
                                    // With no header in the file there are no names to read, so
                                    // automatic naming is switched off. Instead, each table column
                                    // is added with its type's full name and is marked as a key
                                    // when it is unique.
                                    csvReader.AutoGenerateColumnNamesFromHeaderRow = false;
                                    csvReader.Columns.AddRange(table.Columns.Select(column => new CsvColumnProperty(column.ColumnName) { DataType = column.DataType.FullName, IsKeyColumn = column.Unique }));
                                }

                                context.LoadDataDestination(csvReader);
                                return ActionResult2.Success;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        return ActionResult2.Failure;
    }
}
