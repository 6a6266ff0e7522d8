/*
 * Exports the current data table to a newly created database file over OLE DB and then loads that
 * file as the data destination. Execute asks for a file name and has AccessTableWriter delete any
 * existing file, create one table from the view columns and insert every row with a positional
 * parameterized command. It then builds a reader by reflection from a looked-up type name, sets
 * one property to the file path and passes the reader to the context. The file also holds small UI
 * and project types: a message-only exception, a DPI-scaled docking tool window, an action that
 * shell-opens a file from the application directory, and a project node that carries text.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Actions;
// ReSharper disable UnusedParameter.Local
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable LoopCanBeConvertedToQuery

sealed class ExportToAccessAction : ActionBase
{
    public ExportToAccessAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // Without a source reader the export is refused with an informational message, and Cancel
        // is returned.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, StringLookup.Get(-85462368), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ActionResult2.Cancel;
        }

        try
        {
            using (var loadFileDialog = new SaveFileDialog())
            {
                loadFileDialog.CheckPathExists = true;
                // The default file name is formatted from the same looked-up string that
                // AccessTableWriter uses as the table name.
                loadFileDialog.FileName = string.Format(StringLookup.Get(-85462207), (object)StringLookup.Get(-85460820));
                loadFileDialog.Filter = StringLookup.Get(-85462186);

                if (loadFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The table is written before the reader is created, so the reader is pointed
                    // at a file that already holds the exported data.
                    new AccessTableWriter().WriteTable(loadFileDialog.FileName, context.GetDataSchema(true).GetDataTable());

                    Type loadType = Type.GetType(StringLookup.Get(-85462260));
                    // InvokeMember with CreateInstance and the type's own name calls a
                    // constructor. With null arguments that is the parameterless one.
                    var loadedInstance = loadType.InvokeMember(loadType.Name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                        null, null, null, CultureInfo.CurrentCulture);

                    // Sets the property with the looked-up name on the new instance to the chosen
                    // file path.
                    loadType.InvokeMember(StringLookup.Get(-85462079), BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, loadedInstance,
                        new object[] { loadFileDialog.FileName });

                    // The as cast yields null when the created type does not implement
                    // IDataSourceReader, and that null is what the context then receives.
                    var destinationReader = (loadedInstance as IDataSourceReader);

                    context.LoadDataDestination(destinationReader);

                    return ActionResult2.Success;
                }
            }
        }
        catch (Exception exception)
        {
            // Any failure in writing, reflection or loading is shown with the exception's message,
            // and the action ends with Cancel.
            MessageBox.Show(exception.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Also reached when the save dialog is closed without OK.
        return ActionResult2.Cancel;
    }

    /// <summary>
    /// Writes a DataTableStore into a new database file: one create command, then a single insert
    /// command reused for every row.
    /// </summary>
    private sealed class AccessTableWriter
    {
        private int[] columnKinds;

        public void WriteTable(string fileName, DataTableStore table)
        {
            // An existing file is deleted first so no earlier contents remain next to the new
            // table.
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }

            using (var cnn = new OleDbConnection(this.BuildConnectionString(fileName)))
            {
                cnn.Open();

                // Create Table
                using (var cmd = new OleDbCommand(this.BuildCreateTableSql(table), cnn))
                {
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = new OleDbCommand(this.BuildInsertSql(table), cnn))
                {
                    // Parameters are added in ViewColumns order because OLE DB binds '?'
                    // placeholders by position. Their names are the raw display names, and they do
                    // not have to match the sanitized column names in the SQL.
                    for (int i = 0; i < table.ViewColumns.Count; i++)
                    {
                        var columnName = table.Columns[table.ViewColumns[i].Index].DisplayName;
                        var typeName = table.Columns[table.ViewColumns[i].Index].DataType.Name.ToLower();

                        // The lowercased CLR type name picks the parameter type, and any unmatched
                        // name binds as VarWChar. The eleven names given numeric types here are
                        // the same eleven that BuildCreateTableSql sends to its first column
                        // template, and the date name matches its second template. The Guid name
                        // has no branch there, so its column gets the default template.
                        if (typeName == StringLookup.Get(-85461811))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.Single);
                        }
                        else if (typeName == StringLookup.Get(-85461801))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.TinyInt);
                        }
                        else if (typeName == StringLookup.Get(-85461827) ||
                                 typeName == StringLookup.Get(-85461837) ||
                                 typeName == StringLookup.Get(-85461887))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.Decimal);
                        }
                        else if (typeName == StringLookup.Get(-85461867))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.SmallInt);
                        }
                        else if (typeName == StringLookup.Get(-85461655) ||
                                 typeName == StringLookup.Get(-85461824))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.Double);
                        }
                        else if (typeName == StringLookup.Get(-85461635))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.BigInt);
                        }
                        else if (typeName == StringLookup.Get(-85461691) ||
                                 typeName == StringLookup.Get(-85461647))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.Integer);
                        }
                        else if (typeName == StringLookup.Get(-85461665))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.Date);
                        }
                        else if (typeName == StringLookup.Get(-85461848))
                        {
                            cmd.Parameters.Add(columnName, OleDbType.Guid);
                        }
                        else
                        {
                            cmd.Parameters.Add(columnName, OleDbType.VarWChar);
                        }
                    }

                    for (int rc = 0; rc < table.Rows.Count; rc++)
                    {
                        for (int c = 0; c < table.ViewColumns.Count; c++)
                        {
                            // Parameter c takes the cell at view column c's index, and a null cell
                            // is sent as DBNull.Value. For example, a row (5, null) fills the two
                            // parameters with 5 and DBNull.Value, and each row then runs as its
                            // own command.
                            cmd.Parameters[c].Value = table.Rows[rc][table.ViewColumns[c].Index] ?? DBNull.Value;
                        }

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        private string BuildCreateTableSql(DataTableStore table)
        {
            // The table name comes from the same looked-up string as the default file name in
            // Execute.
            var tableSafeName = StringLookup.Get(-85460820);
            var createTemplate = new System.Text.StringBuilder();
            columnKinds = new int[table.ViewColumns.Count];

            createTemplate.AppendFormat(StringLookup.Get(-85461716), tableSafeName);

            for (var i = 0; i < table.ViewColumns.Count; i++)
            {
                var columnName = SafeColumnName(table.Columns[table.ViewColumns[i].Index].DisplayName);
                var typeName = table.Columns[table.ViewColumns[i].Index].DataType.Name.ToLower();

                if (typeName == StringLookup.Get(-85461811) ||
                    typeName == StringLookup.Get(-85461801) ||
                    typeName == StringLookup.Get(-85461827) ||
                    typeName == StringLookup.Get(-85461824) ||
                    typeName == StringLookup.Get(-85461837) ||
                    typeName == StringLookup.Get(-85461691) ||
                    typeName == StringLookup.Get(-85461635) ||
                    typeName == StringLookup.Get(-85461887) ||
                    typeName == StringLookup.Get(-85461647) ||
                    typeName == StringLookup.Get(-85461867) ||
                    typeName == StringLookup.Get(-85461655))
                {
                    createTemplate.AppendFormat(StringLookup.Get(-85461712), columnName);
                    columnKinds[i] = 0;
                }
                else if (typeName == StringLookup.Get(-85461665))
                {
                    createTemplate.AppendFormat(StringLookup.Get(-85461736), columnName);
                    columnKinds[i] = 0;
                }
                else
                {
                    createTemplate.AppendFormat(StringLookup.Get(-85461534), columnName);
                    columnKinds[i] = 1;
                }

                // A separator follows every column but the last, so with three view columns it
                // comes after columns 0 and 1 only.
                if (i < table.ViewColumns.Count - 1)
                {
                    createTemplate.Append(StringLookup.Get(-85461560));
                }
            }

            createTemplate.Append(StringLookup.Get(-85461565));

            return createTemplate.ToString();
        }

        private string BuildInsertSql(DataTableStore table)
        {
            var tableSafeName = StringLookup.Get(-85460820);
            var insertTemplate = new System.Text.StringBuilder();

            insertTemplate.AppendFormat(StringLookup.Get(-85461542), tableSafeName);

            for (var i = 0; i < table.ViewColumns.Count; i++)
            {
                var columnName = SafeColumnName(table.Columns[table.ViewColumns[i].Index].DisplayName);

                insertTemplate.AppendFormat(StringLookup.Get(-85461572), columnName);

                if (i < table.ViewColumns.Count - 1)
                {
                    insertTemplate.Append(StringLookup.Get(-85461584));
                }
            }

            insertTemplate.Append(StringLookup.Get(-85461621));

            // After the column list and the one string that closes it, one '?' is appended per
            // view column, joined by the same separator used between column names and ended with
            // ')'. For example, two columns give two placeholders.
            for (var i = 0; i < table.ViewColumns.Count; i++)
            {
                insertTemplate.Append('?');
                if (i < table.ViewColumns.Count - 1)
                {
                    insertTemplate.Append(StringLookup.Get(-85461584));
                }
            }

            insertTemplate.Append(')');

            return insertTemplate.ToString();
        }

        private static string SafeColumnName(string columnName)
        {
            // Removes every '[', ']' and '`', so "a[b]`c" becomes "abc", while null stays null.
            // Display names that differ only in these characters end up as the same column name.
            return columnName?.Replace("[", string.Empty).Replace("]", string.Empty).Replace("`", string.Empty);
        }

        private string BuildConnectionString(string fileName)
        {
            // The first connection-string template is used in a 64-bit process or when
            // OleDbAvailability's probe reported success, and the second one otherwise. Each gets
            // the file path as its only argument.
            if (Environment.Is64BitProcess || OleDbAvailability.IsAvailable())
            {
                return String.Format(StringLookup.Get(-85461606), (object)fileName);
            }

            return String.Format(StringLookup.Get(-85462479), (object)fileName);
        }
    }
}

/// <summary>
/// An exception that carries only a message, passed through the base constructor.
/// </summary>
sealed class MessageException : Exception
{
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the MessageException class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public MessageException(string message) : base(message)
    {
    }

    #endregion Constructor
}

sealed class DpiScaledToolWindow : ActiproSoftware.UI.WinForms.Controls.Docking.ToolWindow
{
    public DpiScaledToolWindow(ActiproSoftware.UI.WinForms.Controls.Docking.DockManager dockManager, string key, string text, int imageIndex, Control content) : base(dockManager, key, text, imageIndex, content)
    {
        // Called from the constructor so the first docked size is already scaled, not only after a
        // later reset.
        ResetDockedSize();
    }

    /// <summary>
    /// Resets <see cref="P:ActiproSoftware.UI.WinForms.Controls.Docking.DockingContent.DockedSize" /> to its default size scaled for the current DPI.
    /// </summary>
    public override void ResetDockedSize()
    {
        // The factor is DeviceDpi divided by 96, for example 1.5 at 144 DPI and 1 at 96 DPI.
        this.DockedSize = DpiScaler.ScaleSize(this.DefaultSize, this.DeviceDpi / 96f);
    }
}

sealed class OpenGuideAction : ActionBase
{
    public OpenGuideAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // UseShellExecute lets the operating system open the looked-up file under the application
        // directory with its associated program. Exceptions from Process.Start are not caught
        // here, and Success is returned whenever the call returns.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(AppContext.GetInstance().GetApplicationDirectory(), StringLookup.Get(-85465621))) { UseShellExecute = true, LoadUserProfile = true });

        return ActionResult2.Success;
    }
}

sealed class NamedDataSource : ProjectNode
{
    /// <summary>
    /// The label goes to the base constructor, and the displayed text is set afterwards through
    /// SetText.
    /// </summary>
    public NamedDataSource(string label, string text) : base(label)
    {
        this.SetText(text);
    }
}
