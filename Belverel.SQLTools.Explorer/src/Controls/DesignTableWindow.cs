/*
 * A table-design editor control. It loads a table's columns into an editable grid with an options
 * panel beneath, counts edits, and turns the grid rows back into new column definitions. Those
 * definitions are either shown as a create script or applied to the database. RefreshData builds
 * and binds a DataTable, DataTable_ColumnChanged fills defaults after each edit, and toolbar
 * buttons go through MenuActionHandler. Saving rebuilds the table: for SQL Server it builds one
 * script around a suffixed temporary table, and for MySQL it runs step by step with undo in a
 * finally block. All script helpers append to the shared new_script builder, which ScriptAll,
 * ScriptCreate, ScriptAllMySQL and ScriptCopyDataMySQL reset before use.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;
using System.Drawing;
using System.Text;
using System.Data;

#endregion

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// Edits one table's column layout. The control holds the grid, the row options panel and a
    /// toolbar whose buttons carry MenuActionCommand values in their Tag.
    /// </summary>
    public class DesignTableWindow : StdControl
    {
        /// <summary>
        /// Supplies the list of data types for the drop-down and defaults, creates the replacement
        /// table objects, and runs the generated scripts.
        /// </summary>
        private SqlDatabase _database;
        /// <summary>
        /// The table being edited. Its Columns count decides at save time whether the table is
        /// created fresh (zero columns) or rebuilt.
        /// </summary>
        private SqlTable _table;
        /// <summary>
        /// Eight hex digits made once per window. The value is appended to table names to form the
        /// temporary name used during a rebuild, so every script from this window uses the same
        /// suffix.
        /// </summary>
        private string rnd;
        /// <summary>
        /// Counts edits since the last load or save. Only zero versus non-zero matters: the Save
        /// button is enabled when it is non-zero and the grid has rows.
        /// </summary>
        private int dirty;
        private ToolStrip toolControl1;
        private StdDataGrid2 dataGrid;
        private IContainer components;
        /// <summary>
        /// Panel that shows and edits precision, scale and the GUID-column flag for the current
        /// grid row. These values live in hidden grid columns.
        /// </summary>
        private TableRowOptions RowOptions;

        /// <summary>
        /// Shared image list; the toolbar buttons pick their icons from it by index.
        /// </summary>
        public ImageList ImageList
        {
            get
            {
                return Global.DefaultImageList;
            }
        }

        public DesignTableWindow(string fullName) : base(fullName)
        {
            // The hash of a new GUID, formatted as eight uppercase hex digits. A negative hash is
            // formatted as its two's-complement bits, so the width stays eight.
            rnd = String.Format("{0:X8}", Guid.NewGuid().GetHashCode());
            
            InitializeComponent();
            // Mono binds a grid again when its handle is made, which would undo the Data Type
            // drop-down FormatGrid puts in, so the handle is made before the grid is bound.
            IntPtr handle = dataGrid.Handle;
            
            // The toolbar is created empty here. SetupToolBar fills it each time RefreshData runs,
            // because the buttons offered depend on the table's type.
            toolControl1 = new ToolStrip
            {
                Location = new Point(0, 0),
                Name = "toolControl1",
                Size = new Size(808, 25),
                TabIndex = 9,
                RenderMode = ToolStripRenderMode.Professional,
                Font = Global.DefaultFont
            };
            Controls.Add(toolControl1);

            dataGrid.Font = Global.DefaultFont;
            // Keeps the button states and the options panel in step with the selected row.
            dataGrid.CurrentCellChanged += dataGrid_CurrentCellChanged;
            dataGrid.DataError += dataGrid_DataError;
            dataGrid.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// Raised when the grid cannot commit a cell value, for example text typed into the
        /// int-typed Length column. The exception text is shown and the failed operation is
        /// cancelled.
        /// </summary>
        void dataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            MessageBox.Show(this, e.Exception.Message, Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            e.Cancel = true;
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch. MoveUp, MoveDown, Delete and Script are always added.
        /// SaveTable is added only for the two table types below, which is why the code elsewhere
        /// null-checks its button.
        /// </summary>
        protected virtual void SetupToolBar()
        {
            toolControl1.Items.Clear();

            // Only these table types get a Save button; the SaveTable branch of MenuActionHandler
            // has a MySQL path and a path for every other type.
            if (_table is MsSql.MsSqlTable || _table is MySql.MySqlTable)
            {
                toolControl1.Items.Add(CreateButtonCommand("Save Table", 23, MenuActionCommand.SaveTable, "Save Table"));
                toolControl1.Items.Add(new ToolStripSeparator());
            }

            toolControl1.Items.Add(CreateButtonCommand("Move Up", 46, MenuActionCommand.MoveUp, "Move Row Up"));
            toolControl1.Items.Add(CreateButtonCommand("Move Down", 45, MenuActionCommand.MoveDown, "Move Row Down"));
            toolControl1.Items.Add(CreateButtonCommand("Delete", 31, MenuActionCommand.Delete, "Delete Row"));
            toolControl1.Items.Add(new ToolStripSeparator());
            toolControl1.Items.Add(CreateButtonCommand("Script", 19, MenuActionCommand.Script, "Script Create Table"));
        }

        /// <summary>
        /// Opens the designer under a caller-given window name and loads the table at once.
        /// </summary>
        public DesignTableWindow(string fullName, SqlDatabase database, SqlTable table) : this(fullName)
        {
            this._database = database;
            this._table = table;
            RefreshData();
        }

        /// <summary>
        /// Uses the table's qualified name as the window name. The table must be non-null here,
        /// because its name is read before the body runs.
        /// </summary>
        public DesignTableWindow(SqlDatabase database, SqlTable table) : this(table.GetQualifiedName(table.Name))
        {
            this._database = database;
            this._table = table;
            RefreshData();
        }

        /// <summary>
        /// Reloads the table's columns and rebinds the grid to a new DataTable. Pending unsaved
        /// grid edits are discarded. It does nothing while no table is set, as when only the
        /// fullName constructor has run.
        /// </summary>
        public override void RefreshData()
        {
            if (_table != null)
            {
                // Reads the current column list from the database so the grid reflects the table
                // as it is stored.
                _table.Refresh();
                SetupToolBar();

                DataTable dt = new DataTable();
                // The handlers are attached to each new DataTable. Rows added in the loop below do
                // not raise ColumnChanged, so loading does not count as an edit.
                dt.ColumnChanged += DataTable_ColumnChanged;
                dt.RowDeleted += _dataTable_RowDeleted;

                dt.Columns.Add(new DataColumn("Primary Key", typeof (bool)));
                dt.Columns.Add(new DataColumn("Identity", typeof (bool)));
                dt.Columns.Add(new DataColumn("Column Name", typeof (string)));
                dt.Columns.Add(new DataColumn("Data Type", typeof (string)));
                dt.Columns.Add(new DataColumn("Length", typeof (int)));
                dt.Columns.Add(new DataColumn("Allow Nulls", typeof (bool)));
                dt.Columns.Add(new DataColumn("Is Guid Col", typeof(bool)));
                dt.Columns.Add(new DataColumn("Default", typeof (string)));
                // Hidden copy of the name the column had when loaded. Save compares it with Column
                // Name to find renames, and the options panel uses it to find its row.
                dt.Columns.Add(new DataColumn("OriginalColumnName", typeof (string)));
                dt.Columns.Add(new DataColumn("Scale", typeof (int)));
                dt.Columns.Add(new DataColumn("Precision", typeof(int)));

                if (_table != null)
                {
                    foreach (SqlColumn c in _table.Columns)
                    {
                        dt.Rows.Add(
                            c.PrimaryKey,
                            c.Identity,
                            c.Name,
                            c.DataTypeName,
                            c.Length,
                            c.Nullable,
                            c.IsGuidColumn,
                            c.Default,
                            c.Name,
                            c.Scale,
                            c.Precision
                            );
                    }
                }

                // Bound once filled: Mono's grid loses a row added to its bound table while the
                // new-row line is shown.
                dataGrid.DataSource = dt;
                // Runs after binding, because the grid's columns are generated from the DataTable
                // only when DataSource is set.
                FormatGrid(dt, dataGrid, false);
                // A fresh load counts as unedited, so Save starts disabled.
                dirty = 0;
                // Sets the initial button states and fills the options panel for the first
                // selected row.
                dataGrid_CurrentCellChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Styles the generated grid columns. It matches grid column i to DataTable column i by
        /// name, which holds because the columns were generated in DataTable order. The readOnly
        /// argument is not read.
        /// </summary>
        private void FormatGrid(DataTable dt, DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

                // Four columns are hidden and edited only through the options panel (Scale,
                // Precision, Is Guid Col) or kept for bookkeeping (OriginalColumnName).
                switch (dt.Columns[i].ColumnName)
                {
                    case "Column Name":
                        dg.Columns[i].Width = 200;
                        break;
                    case "Default":
                        dg.Columns[i].Width = 150;
                        break;
                    case "Scale":
                    case "Precision":
                    case "OriginalColumnName":
                    case "Is Guid Col":
                        dg.Columns[i].Visible = false;
                        break;
                    case "Allow Nulls":
                        dg.Columns[i].Width = 75;
                        dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        break;
                    case "Identity":
                        dg.Columns[i].Width = 75;
                        dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        break;
                    case "Primary Key":
                        dg.Columns[i].Width = 75;
                        dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        break;
                    case "Data Type":
                        // A combo box column bound to the same DataTable column replaces the
                        // generated text column, so Data Type can only be picked from the
                        // database's type names.
                        DataGridViewComboBoxColumn typeColumn = new DataGridViewComboBoxColumn
                        {
                            DataPropertyName = dt.Columns[i].ColumnName,
                            HeaderText = dt.Columns[i].ColumnName
                        };
                        foreach (SqlType type in _database.Types)
                        {
                            typeColumn.Items.Add(type.Name);
                        }

                        // The combo is inserted at index i, which pushes the old text column to i
                        // + 1, where it is removed. The loop then continues with the same column
                        // count and the same index order.
                        dg.Columns.Insert(i, typeColumn);
                        dg.Columns.RemoveAt(i + 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs after any cell value in the DataTable changes. It applies per-type defaults when
        /// Data Type changes and fills any empty cells of the row. Each assignment below raises
        /// ColumnChanged again and re-enters this handler; the DBNull checks stop the nesting once
        /// every cell holds a value. Any exception is discarded, and the counter and panel are then
        /// not updated for that change.
        /// </summary>
        private void DataTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            try
            {
                e.Row.BeginEdit();

                if (e.Column.ColumnName.CompareTo("Data Type") == 0)
                {
                    // Set Default Length
                    SqlType t = (SqlType)_database.Types[e.ProposedValue.ToString()];

                    // Example: picking nvarchar sets Length to 255, nchar sets 50, and any other
                    // type takes the type's own Length.
                    switch (t.Name.ToLower())
                    {
                        case "nvarchar":
                        case "varchar":
                            e.Row["Length"] = 255;
                            break;

                        case "char":
                        case "nchar":
                            e.Row["Length"] = 50;
                            break;

                        default:
                            e.Row["Length"] = (int) t.Length;
                            break;
                    }

                    // Only a uniqueidentifier column keeps the GUID-column flag; switching to any
                    // other type clears it.
                    if (String.Compare(t.Name, "uniqueidentifier", true) != 0)
                    {
                        if (Convert.ToBoolean(e.Row["Is Guid Col"]))
                        {
                            e.Row["Is Guid Col"] = false;               
                        }
                    }

                    // Scale and Precision are filled only when empty, so values already set
                    // through the options panel survive a type change.
                    if(e.Row["Scale"] == DBNull.Value)
                    {
                        e.Row["Scale"] = t.Scale;
                    }

                    if (e.Row["Precision"] == DBNull.Value)
                    {
                        e.Row["Precision"] = t.Precision;
                    }

                    // For precision/scale types the Length cell shows the precision, overriding
                    // the length set above.
                    if (t.IsPrecisionScale)
                    {
                        e.Row["Length"] = t.Precision;
                    }
                }

                // Defaults for a newly typed row. Example: typing "Code" into the new-row line
                // sets Is Guid Col true, Allow Nulls true, Identity false and Primary Key false,
                // then picks the first type starting with "int". That choice re-enters the Data
                // Type branch, which sets Length and Scale/Precision and clears the GUID flag
                // again.
                if (e.Row["Is Guid Col"] == DBNull.Value)
                {
                    e.Row["Is Guid Col"] = true;
                }
                

                if (e.Row["Allow Nulls"] == DBNull.Value)
                {
                    e.Row["Allow Nulls"] = true;
                }

                if (e.Row["Identity"] == DBNull.Value)
                {
                    e.Row["Identity"] = false;
                }

                if (e.Row["Primary Key"] == DBNull.Value)
                {
                    e.Row["Primary Key"] = false;
                    if (e.Row["Allow Nulls"] == DBNull.Value)
                    {
                        e.Row["Allow Nulls"] = !Convert.ToBoolean(e.Row["Primary Key"]);
                    }
                }

                // Picks the first type in the database's list whose lower-cased name starts with
                // "int". If none matches, the cell stays empty.
                if (e.Row["Data Type"] == DBNull.Value)
                {
                    foreach (SqlType t in _database.Types)
                    {
                        if (t.Name.ToLower().StartsWith("int"))
                        {
                            e.Row["Data Type"] = t.Name;
                            break;
                        }
                    }
                }

                // An empty Default string is stored as DBNull, so GetStringVal later yields null
                // rather than an empty default expression.
                if (e.Row["Default"] != DBNull.Value)
                {
                    if (Convert.ToString(e.Row["Default"]).Length == 0)
                    {
                        e.Row["Default"] = DBNull.Value;
                    }
                }

                e.Row.EndEdit();

                // Counted after the row's cells are settled. Nested calls caused by the
                // assignments above also count, so the amount added per user edit varies; only
                // zero versus non-zero is used.
                dirty += 1;
                dataGrid_CurrentCellChanged(sender, e);
                UpdateRowOptions(e.Row);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a cell value into a string: DBNull gives null, and a value that cannot be
        /// converted gives an empty string.
        /// </summary>
        private string GetStringVal(object s)
        {
            if (s == DBNull.Value)
            {
                return null;
            }

            try
            {
                return Convert.ToString(s);
            }
            catch 
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns a cell value into an int, with 0 for DBNull or any value that fails conversion.
        /// </summary>
        private int GetIntVal(object s)
        {
            if (s == DBNull.Value)
            {
                return 0;
            }

            try
            {
                return Convert.ToInt32(s);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Turns a cell value into a bool, with false for DBNull or any value that fails
        /// conversion.
        /// </summary>
        private bool GetBooleanVal(object s)
        {
            if (s == DBNull.Value)
            {
                return false;
            }

            try
            {
                return Convert.ToBoolean(s);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up a toolbar button by its command. It returns null when the current toolbar has
        /// no such button, as with SaveTable for other table types.
        /// </summary>
        private ToolStripButton FindButton(MenuActionCommand command)
        {
            return FindButton(toolControl1, command);           
        }

        /// <summary>
        /// A linear scan of the strip's items. The first ToolStripButton whose Tag equals the
        /// command wins; separators and untagged items are skipped.
        /// </summary>
        private ToolStripButton FindButton(ToolStrip menu, MenuActionCommand command)
        {
            if (menu != null && menu.Items != null)
            {
                foreach (ToolStripItem m in menu.Items)
                {
                    if (m is ToolStripButton && m.Tag != null && (MenuActionCommand)m.Tag == command)
                    {
                        return (ToolStripButton)m;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as the three-argument overload, with hover text added.
        /// </summary>
        private ToolStripButton CreateButtonCommand(string name, int imageIndex, MenuActionCommand command, string toolTip)
        {
            ToolStripButton result = CreateButtonCommand(name, imageIndex, command);
            result.ToolTipText = toolTip;
            return result;
        }

        private ToolStripButton CreateButtonCommand(string name, int imageIndex, MenuActionCommand command)
        {
            // Every button goes to ButtonHandler. The command stored in Tag is how the handler and
            // FindButton tell buttons apart.
            return new ToolStripButton(name, ImageList.Images[imageIndex], ButtonHandler) { Tag = command };
        }

        /// <summary>
        /// For menu items: passes the item's text along with its command.
        /// </summary>
        private void MenuHandler(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;

            if (item != null)
            {
                MenuActionHandler((MenuActionCommand)item.Tag, item.Text);
            }
        }

        /// <summary>
        /// For toolbar buttons: dispatches on the command in the button's Tag, with an empty name.
        /// </summary>
        private void ButtonHandler(object sender, EventArgs e)
        {
            ToolStripButton item = sender as ToolStripButton;

            if (item != null)
            {
                MenuActionHandler((MenuActionCommand)item.Tag);
            }
        }

        protected virtual void MenuActionHandler(MenuActionCommand action)
        {
            MenuActionHandler(action, String.Empty);
        }

        /// <summary>
        /// Toolbar actions. Each value is stored in a button's Tag and dispatched by
        /// MenuActionHandler.
        /// </summary>
        protected enum MenuActionCommand
        {
            Script, SaveTable, MoveUp, MoveDown, Delete
        }

        /// <summary>
        /// Runs one toolbar command with a wait cursor, restored in the finally block. Any
        /// exception from a command, including a failed save, is shown in an "Error Designing
        /// Table" box instead of propagating.
        /// </summary>
        protected virtual void MenuActionHandler(MenuActionCommand action, string name)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                DataTable dt = dataGrid.DataSource as DataTable;

                if (dt != null)
                {
                    // The panel's pending values are written into their row, and the grid's open
                    // cell edit is committed, so every command below works on what the user sees.
                    UpdateRowOptionsValues();
                    dataGrid.EndEdit();
                    int rowIndex = dataGrid.CurrentRow.Index;
                    dataGrid.Refresh();
                }

                switch (action)
                {
                    // Removes the DataTable row at the grid's current row index.
                    case MenuActionCommand.Delete:
                        if (dt != null)
                        {
                            dt.Rows.RemoveAt(dataGrid.CurrentRow.Index);
                            dirty += 1;

                            if (dt.Rows.Count == 0)
                            {
                                // With no rows left, there is nothing to save, so the counter goes
                                // back to zero.
                                dirty = 0;
                            }
                        }
                        dataGrid_CurrentCellChanged(this, EventArgs.Empty);
                        break;

                    // MoveRow rebuilds all rows, so the current cell is moved to the row's new
                    // position in the same column to keep the selection on the moved row.
                    case MenuActionCommand.MoveUp:
                        int indexUp = MoveRow(dataGrid.DataSource as DataTable, dataGrid.CurrentRow.Index, -1);
                        dataGrid.CurrentCell = dataGrid.Rows[indexUp].Cells[dataGrid.CurrentCell.ColumnIndex];
                        dirty += 1;
                        dataGrid_CurrentCellChanged(this, EventArgs.Empty);
                        break;

                    case MenuActionCommand.MoveDown:
                        int indexDown = MoveRow(dataGrid.DataSource as DataTable, dataGrid.CurrentRow.Index, 1);
                        dataGrid.CurrentCell = dataGrid.Rows[indexDown].Cells[dataGrid.CurrentCell.ColumnIndex];
                        dirty += 1;
                        dataGrid_CurrentCellChanged(this, EventArgs.Empty);
                        break;

                    // Builds a new table object from the grid rows, then either creates the table
                    // (the stored table has no columns) or rebuilds it with the new layout,
                    // copying existing rows across.
                    case MenuActionCommand.SaveTable:
                        // An unsaved table object with id -1, the same owner and the same name. It
                        // is only a description of the wanted layout; its Columns are replaced
                        // with the grid rows.
                        SqlTable t = _database.CreateNewTable(_database, -1, _table.Owner, _table.Name);

                        if (t != null)
                        {
                            t.Columns.Clear();
                            int i = 0;

                            foreach (DataRow r in ((DataTable) dataGrid.DataSource).Rows)
                            {
                                // The cast requires every row to have a name; a row with an empty
                                // Column Name throws and the save is reported as an error.
                                string columnName = (string) r["Column Name"];

                                if (r["OriginalColumnName"] != DBNull.Value)
                                {
                                    if (r["OriginalColumnName"] != r["Column Name"])
                                    {
                                        i += 1;
                                    }
                                }

                                // Allow Nulls is passed as an int via Convert.ToInt32, so true
                                // becomes 1 and false becomes 0.
                                SqlColumn c = t.CreateNewColumn(_database, -1, columnName, GetStringVal(r["Data Type"]),
                                    Convert.ToInt32(r["Allow Nulls"]), GetIntVal(r["Length"]), (bool) r["Identity"]);

                                c.PrimaryKey = (bool) r["Primary Key"];
                                // The default is wrapped in a new unnamed SqlDefault object; a
                                // DBNull cell gives a null expression through GetStringVal.
                                c.Default = new SqlDefault(_database, -1, String.Empty, GetStringVal(r["Default"]));
                                c.IsGuidColumn = (bool)r["Is Guid Col"];
                                c.Precision = (int)r["Precision"];
                                c.Scale = (int)r["Scale"];

                                t.Columns.Add(c);
                            }

                            // Sized by the count from the first pass. The second pass uses the
                            // same test to fill (old name, new name) pairs, so the array is filled
                            // exactly.
                            string[,] renamed_cols = new string[i,2];

                            if (i > 0)
                            {
                                i = 0;
                                foreach (DataRow r in ((DataTable) dataGrid.DataSource).Rows)
                                {
                                    if (r["OriginalColumnName"] != DBNull.Value)
                                    {
                                        if (r["OriginalColumnName"] != r["Column Name"])
                                        {
                                            renamed_cols[i, 0] = (string)r["OriginalColumnName"];
                                            renamed_cols[i, 1] = (string)r["Column Name"];
                                            i += 1;
                                        }
                                    }
                                }
                            }

                            string script = string.Empty;

                            bool table_created = false;

                            try
                            {
                                // MySQL runs its own statements inside ScriptAllMySQL. The other
                                // branch builds one script and runs it in a single
                                // ExecuteSqlInTransaction call.
                                if (_table is MySql.MySqlTable)
                                {
                                    if (_table.Columns.Count == 0)
                                    {
                                        table_created = true;
                                        script = ScriptCreate(_table, t);
                                        _database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, script, true, null, null);
                                    }
                                    else
                                    {
                                        ScriptAllMySQL(_database, _table, t, renamed_cols);
                                    }
                                }
                                else
                                {
                                    if(_table.Columns.Count == 0)
                                    {
                                        table_created = true;
                                        script = ScriptCreate(_table, t);
                                    }
                                    else
                                    {
                                        script = ScriptAll(_table, t, renamed_cols);
                                    }

                                    _database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, script, true, null, null);
                                }

                                // Reloads the stored layout, so the zero-column test and the
                                // rebuild source are current on the next save.
                                _table.Refresh();

                                // Notifies the main window: a newly created table needs a full
                                // schema refresh, and an altered one needs only its own node
                                // updated.
                                var f = (FMain) FindForm();

                                if (f != null)
                                {
                                    if (table_created)
                                    {
                                        f.MenuActionHandler(Explorer.MenuActionCommand.RefreshSchema);
                                    }
                                    else
                                    {
                                        f.UpdateSchema(_table);
                                    }
                                }

                                // The saved names become the originals, so the next save does not
                                // treat these columns as renamed again.
                                foreach (DataRow r in ((DataTable)dataGrid.DataSource).Rows)
                                {
                                    r["OriginalColumnName"] = r["Column Name"];
                                }

                                dirty = 0;
                                dataGrid_CurrentCellChanged(this, EventArgs.Empty);
                            }
                            catch
                            {
                                throw;
                            }
                        }
                        break;

                    // Builds the same new-table object as SaveTable, then opens its create script
                    // in a new script window without touching the database.
                    case MenuActionCommand.Script:
                        SqlTable scriptTable = _database.CreateNewTable(_database, -1, _table.Owner, _table.Name);

                        if (scriptTable != null)
                        {
                            scriptTable.Columns.Clear();

                            foreach (DataRow r in ((DataTable) dataGrid.DataSource).Rows)
                            {
                                string columnName = (string) r["Column Name"];

                                SqlColumn newColumn = scriptTable.CreateNewColumn(_database, -1, columnName, GetStringVal(r["Data Type"]),
                                    Convert.ToInt32(r["Allow Nulls"]), GetIntVal(r["Length"]), (bool) r["Identity"]);

                                newColumn.PrimaryKey = (bool) r["Primary Key"];
                                newColumn.Default = new SqlDefault(_database, -1, String.Empty, GetStringVal(r["Default"]));
                                newColumn.IsGuidColumn = (bool)r["Is Guid Col"];
                                newColumn.Precision = (int)r["Precision"];
                                newColumn.Scale = (int)r["Scale"];

                                scriptTable.Columns.Add(newColumn);
                            }

                            try
                            {
                                var f = (FMain) FindForm();

                                if (f != null)
                                {
                                    // ScriptCreate uses the stored table for indexes, checks,
                                    // triggers and relationships, and the grid layout for the
                                    // columns.
                                    f.CreateNewScriptWindow(ScriptCreate(_table, scriptTable));
                                }
                            }
                            catch
                            {
                                throw;
                            }
                        }

                        break;

                    default:
                        MessageBox.Show(this, @"TODO: " + action.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, @"Error Designing Table", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Standard dispose: releases the designer component container when disposing, then defers
        /// to the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Places the grid at the top, anchored on all sides so it grows with the window, and the
        /// options panel below it, anchored to the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            dataGrid = new StdDataGrid2();
            RowOptions = new TableRowOptions();
            ((ISupportInitialize)(dataGrid)).BeginInit();
            SuspendLayout();
            // 
            // dataGrid
            // 
            dataGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGrid.Location = new System.Drawing.Point(8, 32);
            dataGrid.Name = "dataGrid";
            dataGrid.Size = new System.Drawing.Size(446, 282);
            dataGrid.TabIndex = 0;
            // 
            // RowOptions
            // 
            RowOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            RowOptions.ColumnIsGuidCol = false;
            RowOptions.ColumnName = null;
            RowOptions.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            RowOptions.IsGuidCol = false;
            RowOptions.IsPrecisionScale = false;
            RowOptions.Location = new System.Drawing.Point(8, 320);
            RowOptions.Name = "RowOptions";
            RowOptions.Size = new System.Drawing.Size(446, 120);
            RowOptions.TabIndex = 1;
            // 
            // DesignTableWindow
            // 
            Controls.Add(RowOptions);
            Controls.Add(dataGrid);
            Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Name = "DesignTableWindow";
            Size = new System.Drawing.Size(464, 448);
            ((ISupportInitialize)(dataGrid)).EndInit();
            ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Detaches this control's ColumnChanged handler from the grid's table, empties it, and
        /// unbinds the grid. It does nothing when given null.
        /// </summary>
        private void DisposeResultGrid(ResultGrid rGrid)
        {
            if (rGrid != null)
            {
                var dt = rGrid.DataGrid.DataSource as DataTable;

                if (dt != null)
                {
                    dt.ColumnChanged -= DataTable_ColumnChanged;
                    dt.Rows.Clear();
                }

                rGrid.DataGrid.DataSource = null;
            }

        }

        /// <summary>
        /// Appends drop statements for everything tied to the original table. These are foreign
        /// keys in any user table that reference it or belong to it, plus its indexes, check
        /// constraints and triggers. The original can then be dropped, and ScriptCreates adds all
        /// of these back.
        /// </summary>
        private void ScriptDrops(SqlTable origTable, SqlTable newTable)
        {
            // Each user table is refreshed first, so its relationships are read from the database
            // as they are now.
            foreach (SqlTable t in origTable.Database.UserTables)
            {
                t.Refresh();
                foreach(SqlForeignKey fk in t.Relationships)
                {
                    if (fk.PrimaryKeyTable == origTable.Name)
                    {
                        AppendToScript(fk.ScriptDrop());
                    }
                    else if(fk.ForeignKeyTable == origTable.Name)
                    {
                        AppendToScript(fk.ScriptDrop());
                    }
                }
            }

            foreach(SqlObject i in origTable.Indexes)
            {
                AppendToScript(i.ScriptDrop());
            }

            foreach(SqlObject c in origTable.CheckConstraints)
            {
                AppendToScript(c.ScriptDrop());
            }

            foreach(SqlObject t in origTable.Triggers)
            {
                AppendToScript(t.ScriptDrop());
            }
        }

        /// <summary>
        /// Scripts the new layout under the temporary name (table name, underscore, rnd), then
        /// restores the real name on the object, because later steps still use it.
        /// </summary>
        private void ScriptNewTable(SqlTable origTable, SqlTable newTable)
        {
            string tbl = newTable.Name;

            // Temp Rename
            newTable.Name = string.Format("{0}_{1}", newTable.Name, rnd);
            AppendToScript(newTable.ScriptCreate());

            // Rename back
            newTable.Name = tbl;
        }

        /// <summary>
        /// Emits one IDENTITY_INSERT ON for the temporary table, but only if some identity column
        /// also exists by name in the original. The copy then supplies explicit values for that
        /// column. The loop breaks at the first match, because SQL Server allows this setting on
        /// one table at a time.
        /// </summary>
        private void ScriptIdentityInsertON(SqlTable origTable, SqlTable newTable)
        {
            foreach (SqlColumn c in newTable.Columns)
            {
                if (c.Identity)
                {
                    if (origTable.Columns[c.Name] != null)
                    {
                        AppendToScript(string.Format("SET IDENTITY_INSERT [{0}].[{1}_{2}] ON\nGO\n",
                                                     newTable.Owner, newTable.Name, rnd));
                        break;
                    }   
                }
            }
        }

        /// <summary>
        /// Counterpart of ScriptIdentityInsertON with the same test, so an OFF is emitted exactly
        /// when an ON was.
        /// </summary>
        private void ScriptIdentityInsertOFF(SqlTable origTable, SqlTable newTable)
        {
            foreach (SqlColumn c in newTable.Columns)
            {
                if (c.Identity)
                {
                    if (origTable.Columns[c.Name] != null)
                    {
                        AppendToScript(string.Format("SET IDENTITY_INSERT [{0}].[{1}_{2}] OFF\nGO\n",
                                                     newTable.Owner, newTable.Name, rnd));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends INSERT INTO the temporary table (column list) SELECT (column list) FROM the
        /// original, plus GO. A new column is copied if it exists by name in the original, or if
        /// renamed_cols maps it from an old name; columns new to the layout get no value from the
        /// copy.
        /// </summary>
        private void ScriptCopyData(SqlTable origTable, SqlTable newTable, string[,] renamed_cols)
        {
            AppendToScript(string.Format("INSERT INTO [{0}].[{1}_{2}] (", newTable.Owner, newTable.Name, rnd));

            // Despite its name, this becomes true after the first column is written; from then on,
            // each column is preceded by a comma.
            bool first = false;
            foreach (SqlColumn c in newTable.Columns)
            {
                if (origTable.Columns[c.Name] != null)
                {
                    // Columns of the timestamp type are left out, because SQL Server fills them
                    // itself and does not accept explicit values.
                    if (((SqlColumn) origTable.Columns[c.Name]).DataTypeName != "timestamp")
                    {
                        if (first)
                        {
                            AppendToScript(", ");
                        }

                        AppendToScript(string.Format("[{0}] ", c.Name));
                        first = true;
                    }
                }
                else
                {
                    // A column missing from the original by name is looked up as a rename target
                    // in renamed_cols.
                    if (renamed_cols != null && renamed_cols.Length > 0)
                    {
                        // renamed_cols has two entries per row, so Length / 2 is the number of
                        // rename pairs; for example, 3 renames give Length 6 and 3 rows.
                        for (int i = 0; i < (renamed_cols.Length / 2); i++)
                        {
                            if (renamed_cols[i, 1] == c.Name)
                            {
                                if (((SqlColumn) origTable.Columns[renamed_cols[i, 0]]).DataTypeName != "timestamp")
                                {
                                    if (first)
                                    {
                                        AppendToScript(", ");
                                    }

                                    AppendToScript(string.Format("[{0}] ", renamed_cols[i, 1]));
                                    first = true;
                                }

                                break;
                            }
                        }
                    }
                }
            }
            AppendToScript(")\n");

            first = false;
            AppendToScript("SELECT ");
            foreach (SqlColumn c in newTable.Columns)
            {
                if (origTable.Columns[c.Name] != null)
                {
                    if (((SqlColumn) origTable.Columns[c.Name]).DataTypeName != "timestamp")
                    {
                        if (first)
                        {
                            AppendToScript(", ");
                        }

                        AppendToScript(string.Format("[{0}] ", c.Name));
                        first = true;
                    }
                }
                else
                {
                    if (renamed_cols != null && renamed_cols.Length > 0)
                    {
                        for (int i = 0; i < (renamed_cols.Length / 2); i++)
                        {
                            if (renamed_cols[i, 1] == c.Name)
                            {
                                if (((SqlColumn) origTable.Columns[renamed_cols[i, 0]]).DataTypeName != "timestamp")
                                {
                                    if (first)
                                    {
                                        AppendToScript(", ");
                                    }

                                    // The SELECT reads the old name while the INSERT list above
                                    // wrote the new one. Example: a pair (Id, Key) gives [Key] in
                                    // the INSERT list and [Id] here.
                                    AppendToScript(string.Format("[{0}] ", renamed_cols[i, 0]));
                                    first = true;
                                }

                                break;
                            }
                        }
                    }
                }
            }

            // Reads from the original table under its real name; ScriptDropTable drops it only
            // after this copy.
            AppendToScript(string.Format("FROM {0}\n", origTable.GetQualifiedName(origTable.Name)));
            AppendToScript("GO\n");
        }

        /// <summary>
        /// MySQL version of ScriptCopyData with backtick quoting. It starts its own builder and
        /// returns the statement instead of leaving it for the caller.
        /// </summary>
        private string ScriptCopyDataMySQL(SqlTable origTable, SqlTable newTable, string[,] renamed_cols)
        {
            new_script = new StringBuilder();
            AppendToScript(string.Format("INSERT INTO `{0}` (", newTable.Name));

            bool first = false;
            foreach (SqlColumn c in newTable.Columns)
            {
                if (origTable.Columns[c.Name] != null)
                {
                    if (((SqlColumn) origTable.Columns[c.Name]).DataTypeName != "timestamp")
                    {
                        if (first)
                        {
                            AppendToScript(", ");
                        }

                        AppendToScript(string.Format("`{0}` ", c.Name));
                        first = true;
                    }
                }
                else
                {
                    if (renamed_cols != null && renamed_cols.Length > 0)
                    {
                        for (int i = 0; i < (renamed_cols.Length / 2); i++)
                        {
                            if (renamed_cols[i, 1] == c.Name)
                            {
                                if (((SqlColumn) origTable.Columns[renamed_cols[i, 0]]).DataTypeName != "timestamp")
                                {
                                    if (first)
                                    {
                                        AppendToScript(", ");
                                    }

                                    AppendToScript(string.Format("`{0}` ", renamed_cols[i, 1]));
                                    first = true;
                                }

                                break;
                            }
                        }
                    }
                }
            }
            AppendToScript(")\n");

            first = false;
            AppendToScript("SELECT ");
            foreach (SqlColumn c in newTable.Columns)
            {
                if (origTable.Columns[c.Name] != null)
                {
                    if (((SqlColumn) origTable.Columns[c.Name]).DataTypeName != "timestamp")
                    {
                        if (first)
                        {
                            AppendToScript(", ");
                        }

                        AppendToScript(string.Format("`{0}` ", c.Name));
                        first = true;
                    }
                }
                else
                {
                    if (renamed_cols != null && renamed_cols.Length > 0)
                    {
                        for (int i = 0; i < (renamed_cols.Length / 2); i++)
                        {
                            if (renamed_cols[i, 1] == c.Name)
                            {
                                if (((SqlColumn) origTable.Columns[renamed_cols[i, 0]]).DataTypeName != "timestamp")
                                {
                                    if (first)
                                    {
                                        AppendToScript(", ");
                                    }

                                    AppendToScript(string.Format("`{0}` ", renamed_cols[i, 0]));
                                    first = true;
                                }

                                break;
                            }
                        }
                    }
                }
            }

            // The original has been renamed aside by this point, so the rows are read from the
            // suffixed name.
            AppendToScript(string.Format("FROM `{0}_{1}`\n", origTable.Name, rnd));
            AppendToScript("GO\n");

            return new_script.ToString();
        }

        /// <summary>
        /// Drops the original table after its rows have been copied into the temporary one.
        /// </summary>
        private void ScriptDropTable(SqlTable origTable, SqlTable newTable)
        {
            AppendToScript(origTable.ScriptDrop());
        }

        /// <summary>
        /// Renames the temporary table (name plus rnd suffix) back to the original name with SQL
        /// Server's sp_rename, under the original owner.
        /// </summary>
        private void ScriptRename(SqlTable origTable, SqlTable newTable)
        {
            AppendToScript(string.Format("sp_rename '{0}.{1}', '{2}', 'OBJECT'\nGO\n", origTable.Owner, string.Format("{0}_{1}", origTable.Name, rnd), origTable.Name));
        }

        /// <summary>
        /// Recreates the indexes, primary key (not on MySQL, where the create script holds it),
        /// checks, triggers and relationships after the rebuild. The original primary key's name
        /// and clustering are kept. A fresh name is used only when the original had no primary key.
        /// </summary>
        private void ScriptCreates(SqlTable origTable, SqlTable newTable)
        {
            // Fallback primary key name: the table name plus the new GUID's hash as eight hex
            // digits. It is used only when no primary key index is found below.
            const string PK_NAME_FORMAT = "PK_{0}_{1:X8}";
            string tableName = newTable.Name;
            string pkName;
            bool cl;
            bool alreadyExists;
            SqlIndex i;

            Guid id = Guid.NewGuid();
            pkName = String.Format(PK_NAME_FORMAT, tableName, (uint) id.GetHashCode());
            cl = true;
            alreadyExists = false;

            // Takes the name and clustering of the original primary key, if there is one, and
            // re-scripts every other index.
            foreach (SqlIndex index in origTable.Indexes)
            {
                if (index.PrimaryKey)
                {
                    pkName = index.Name;
                    cl = index.Clustered;
                }

                // Notes whether the original has a non-primary clustered index, because a table
                // can have only one clustered index; the new primary key is then made
                // non-clustered.
                if (index.PrimaryKey == false)
                {
                    if (!alreadyExists)
                    {
                        if (index.Clustered)
                        {
                            alreadyExists = true;
                        }
                    }

                    bool continueCheck;

                    // Key columns that no longer exist in the new layout are dropped from the
                    // index one at a time. The foreach stops after each removal and starts over,
                    // because changing a collection while enumerating it would invalidate the
                    // enumerator.
                    do
                    {
                        continueCheck = false;

                        foreach (SqlKeyColumn keyColumn in index.KeyColumns)
                        {
                            var found = false;

                            foreach (SqlColumn column in newTable.Columns)
                            {
                                if (column.Name == keyColumn.Name)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                index.KeyColumns.Remove(keyColumn);
                                continueCheck = true;
                                break;
                            }
                        }                        
                    } while (continueCheck);

                    // An index whose key columns were all removed is not scripted.
                    if (index.KeyColumns.Count > 0)
                    {
                        AppendToScript(index.ScriptCreate());
                    }
                }
            }

            // Asks the new table for a primary key index under the chosen name; it is null when no
            // column of the new layout is marked as a primary key.
            i = newTable.GetPrimaryKeyIndex(pkName);

            // A MySQL table's create script already declares its primary key.
            if (i != null && !(newTable is MySql.MySqlTable))
            {
                // Example: a clustered original PK stays clustered, unless the original also had a
                // clustered non-PK index, which takes precedence.
                i.Clustered = cl;
                if (alreadyExists) { i.Clustered = false; };
                AppendToScript(i.ScriptCreate());
            }

            // Check constraints and triggers are re-created from the original's definitions, which
            // were read before it was dropped.
            foreach (SqlObject co in origTable.CheckConstraints)
            {
                AppendToScript(co.ScriptCreate());
            }

            foreach (SqlObject t in origTable.Triggers)
            {
                AppendToScript(t.ScriptCreate());
            }

            // Re-creates every foreign key in any user table that references the original table by
            // name or belongs to it, matching the drops in ScriptDrops.
            foreach (SqlTable t in origTable.Database.UserTables)
            {
                foreach (SqlForeignKey fk in t.Relationships)
                {
                    if (fk.PrimaryKeyTable == origTable.Name)
                    {
                        AppendToScript(fk.ScriptCreate());
                    }
                    else if (fk.ForeignKeyTable == origTable.Name)
                    {
                        AppendToScript(fk.ScriptCreate());
                    }
                }
            }
        }

        /// <summary>
        /// Shared builder the script helpers write into through AppendToScript. The owning entry
        /// point must create it first, and each of them replaces it, so nested or interleaved use
        /// would lose text.
        /// </summary>
        private StringBuilder new_script;

        private void AppendToScript(string sql)
        {
            new_script.Append(sql);
        }

        /// <summary>
        /// Full SQL Server rebuild script. The order is: drop dependent objects, create the
        /// temporary table, copy rows (with IDENTITY_INSERT around the copy), drop the original,
        /// rename the temporary table, then re-create the dependents. The caller runs the result in
        /// one transaction.
        /// </summary>
        private string ScriptAll(SqlTable origTable, SqlTable newTable, string[,] renamed_cols)
        {
            new_script = new StringBuilder();

            // Reloads the original, so its indexes, constraints and triggers are current before
            // they are dropped and re-created.
            origTable.Refresh();

            ScriptDrops(origTable, newTable);
            ScriptNewTable(origTable, newTable);
            ScriptIdentityInsertON(origTable, newTable);
            ScriptCopyData(origTable, newTable, renamed_cols);
            ScriptIdentityInsertOFF(origTable, newTable);
            ScriptDropTable(origTable, newTable);
            ScriptRename(origTable, newTable);
            ScriptCreates(origTable, newTable);

            return new_script.ToString();
        }

        /// <summary>
        /// MySQL rebuild, run step by step rather than as one script. The original is moved aside
        /// under the suffixed name, the new layout is created under the real name, the rows are
        /// copied across and the original's indexes are made again. The three flags record how far
        /// this got, so the finally block can either finish or undo the change.
        /// </summary>
        private void ScriptAllMySQL(SqlDatabase database, SqlTable origTable, SqlTable newTable, string[,] renamed_cols)
        {
            // Progress markers. They are set just after each step succeeds, so the finally block
            // can tell which steps ran.
            bool NEW_CHANGES_EXECUTED = false;
            bool ORIG_RENAME_EXECUTED = false;
            bool CUT_OVER_CREATED = false;

            new_script = new StringBuilder();

            origTable.Refresh();
            // The rename below gives the name to the new table, so the original's columns and
            // indexes are read now, while the name is still its own.
            _ = origTable.Columns;
            _ = origTable.Indexes;

            try
            {
                // Moves the original aside under the suffixed name, freeing the real name for the
                // new layout.
                AppendToScript(string.Format("ALTER TABLE `{0}` RENAME TO `{1}_{2}`\nGO\n", origTable.Name, origTable.Name, rnd));

                database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, new_script.ToString(), true,
                                                 null, null);

                // The builder is reset so the rename does not run again with the next script;
                // ScriptCopyDataMySQL and ScriptCreates below write into it.
                new_script = new StringBuilder();

                ORIG_RENAME_EXECUTED = true;

                // Creates the new layout under the real name.
                database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, newTable.ScriptCreate(), true, null, null);

                CUT_OVER_CREATED = true;

                // Copies the rows from the renamed original into the new table.
                database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, ScriptCopyDataMySQL(origTable, newTable, renamed_cols),
                   true, null, null);

                NEW_CHANGES_EXECUTED = true;

                new_script = new StringBuilder();
                // Indexes are re-created from the original's definitions read before the rename.
                // The marker is already set, so a failure here still leads to the original being
                // dropped in the finally block.
                ScriptCreates(origTable, newTable);

                database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, new_script.ToString(), true, null, null);

                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Outcomes, in order: all steps done, so the renamed original is dropped; created
                // but copy failed, so the new table is dropped and the original is renamed back;
                // rename done but create failed, so it is only renamed back. If the first rename
                // fails, no marker is set and nothing is undone. Any exception from the try block
                // still propagates after this runs.
                if (CUT_OVER_CREATED && ORIG_RENAME_EXECUTED && NEW_CHANGES_EXECUTED)
                {
                    // Clean up original table successful - Drop orig table
                    database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, string.Format("DROP TABLE `{0}_{1}`\nGO\n", origTable.Name, rnd), true, null, null);
                }
                else if (ORIG_RENAME_EXECUTED && CUT_OVER_CREATED && !NEW_CHANGES_EXECUTED)
                {
                    // Failed to run new changes - Drop the new table
                    database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, string.Format("DROP TABLE `{0}`\nGO\nALTER TABLE `{1}_{2}` RENAME TO `{3}`\nGO\n",
                        newTable.Name, origTable.Name, rnd, origTable.Name), true, null, null);
                }
                else if (ORIG_RENAME_EXECUTED && !CUT_OVER_CREATED && !NEW_CHANGES_EXECUTED)
                {
                    // Failed to clone changes - Rename back
                    database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, string.Format("ALTER TABLE `{0}_{1}` RENAME TO `{2}`\nGO\n", origTable.Name, rnd, origTable.Name), true, null, null);
                }
            }
        }

        /// <summary>
        /// Create script for a table that does not exist yet, or for the Script button. It holds
        /// the new layout's CREATE, then the indexes, checks, triggers and relationships taken from
        /// the original.
        /// </summary>
        private string ScriptCreate(SqlTable origTable, SqlTable newTable)
        {
            new_script = new StringBuilder();

            origTable.Refresh();

            AppendToScript(newTable.ScriptCreate());
            ScriptCreates(origTable, newTable);
            
            return new_script.ToString();
        }

        /// <summary>
        /// Swaps the row at index with its neighbour in the given direction, -1 up or +1 down. All
        /// rows are copied as value arrays, the table is cleared, and they are re-added in the new
        /// order. It returns the new index. Example: rows A, B, C with index 2 and direction -1
        /// become A, C, B and return 1. On any failure, including an out-of-range neighbour, it
        /// returns 0.
        /// </summary>
        private int MoveRow(DataTable dt, int index, int direction)
        {
            try
            {
                if (dt != null)
                {
                    object[] rows = new object[dt.Rows.Count];

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        rows[i] = dt.Rows[i].ItemArray;
                    }

                    object row = rows[index];
                    rows[index] = rows[index + direction];
                    rows[index + direction] = row;

                    dt.Rows.Clear();

                    foreach (object o in rows)
                    {
                        dt.Rows.Add((object[])o);
                    }

                    return index + direction;
                }
            }
            catch
            {
            }

            return 0;
        }


        /// <summary>
        /// Whether a move stays inside 0 to count - 1. Example: with 3 rows, index 2 cannot go down
        /// (3 &gt; 2) and index 0 cannot go up (-1 &lt; 0).
        /// </summary>
        private bool CanMove(int count, int index, int direction)
        {
            if (direction > 0)
            {
                if ((index + 1) <= (count - 1))
                {
                    return true;
                }
            }
            else
            {
                if ((index - 1) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes button states for the selected row and moves the options panel to it. The
        /// panel's current values are first written back to the row it was showing, so switching
        /// rows does not lose panel edits.
        /// </summary>
        private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (dataGrid.CurrentCell == null)
            {
                return;
            }

            DataTable dt = dataGrid.DataSource as DataTable;

            if (dt != null)
            {
                // These buttons are always added by SetupToolBar, so their lookups are not
                // null-checked, unlike SaveTable below.
                FindButton(MenuActionCommand.MoveUp).Enabled = CanMove(dt.Rows.Count, dataGrid.CurrentRow.Index, -1);
                FindButton(MenuActionCommand.MoveDown).Enabled = CanMove(dt.Rows.Count, dataGrid.CurrentRow.Index, 1);
                FindButton(MenuActionCommand.Script).Enabled = dt.Rows.Count > 0;
                FindButton(MenuActionCommand.Delete).Enabled = dataGrid.CurrentRow.Index > -1 && dt.Rows.Count > 0;

                if (dataGrid.CurrentRow.Index >= 0)
                {
                    // The grid's new-row line has an index equal to the row count and no DataTable
                    // row, so the panel is not moved to it.
                    if (dataGrid.CurrentRow.Index < dt.Rows.Count)
                    {
                        UpdateRowOptionsValues();
                        UpdateRowOptions(dt.Rows[dataGrid.CurrentRow.Index]);
                    }
                }

                var b = FindButton(MenuActionCommand.SaveTable);

                if (b != null)
                {
                    b.Enabled = dirty != 0 && dt.Rows.Count > 0;
                }
            }

        }

        /// <summary>
        /// Copies the panel's precision, scale and GUID flag into the row the panel is showing,
        /// adding to the counter for each value that differs. The panel names its row by the
        /// original column name when there is one, so the first pass matches OriginalColumnName.
        /// The second pass matches the current name for rows added in the grid, which have no
        /// original. Once a row has been updated, a second match on it finds equal values and
        /// counts nothing.
        /// </summary>
        private void UpdateRowOptionsValues()
        {
            var dt = dataGrid.DataSource as DataTable;

            if (dt != null)
            {
                foreach (DataRow r in dt.Rows)
                {
                    if (r["OriginalColumnName"] != DBNull.Value)
                    {
                        if ((string)r["OriginalColumnName"] == RowOptions.ColumnName)
                        {
                            if ((int)r["Precision"] != RowOptions.ColumnPrecision)
                            {
                                r["Precision"] = RowOptions.ColumnPrecision;
                                dirty += 1;
                            }

                            if ((int)r["Scale"] != RowOptions.ColumnScale)
                            {
                                r["Scale"] = RowOptions.ColumnScale;
                                dirty += 1;
                            }

                            if ((bool)r["Is Guid Col"] != RowOptions.ColumnIsGuidCol)
                            {
                                r["Is Guid Col"] = RowOptions.ColumnIsGuidCol;
                                dirty += 1;
                            }
                            break;
                        }
                    }
                }

                foreach (DataRow r in dt.Rows)
                {
                    if (r["Column Name"] != DBNull.Value)
                    {
                        if ((string)r["Column Name"] == RowOptions.ColumnName)
                        {
                            if ((int)r["Precision"] != RowOptions.ColumnPrecision)
                            {
                                r["Precision"] = RowOptions.ColumnPrecision;
                                dirty += 1;
                            }

                            if ((int)r["Scale"] != RowOptions.ColumnScale)
                            {
                                r["Scale"] = RowOptions.ColumnScale;
                                dirty += 1;
                            }

                            if ((bool)r["Is Guid Col"] != RowOptions.ColumnIsGuidCol)
                            {
                                r["Is Guid Col"] = RowOptions.ColumnIsGuidCol;
                                dirty += 1;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a row's values into the options panel. The row is identified by its original name
        /// when it has one, so a rename in the grid does not lose the link.
        /// </summary>
        private void UpdateRowOptions(DataRow row)
        {
            if (row["OriginalColumnName"] == DBNull.Value)
            {
                RowOptions.ColumnName = GetStringVal(row["Column Name"]);
            }
            else
            {
                RowOptions.ColumnName = (string)row["OriginalColumnName"];
            }

            // Reset first, so a type name not found in the database's list leaves both type flags
            // false.
            RowOptions.IsGuidCol = false;
            RowOptions.IsPrecisionScale = false;

            RowOptions.ColumnIsGuidCol = (bool) row["Is Guid Col"];
            RowOptions.ColumnScale = (int)row["Scale"];
            RowOptions.ColumnPrecision = (int)row["Precision"];

            var t = _database.Types[(string)row["Data Type"]] as SqlType;

            if (t != null)
            {
                RowOptions.IsGuidCol = t.IsGuidType;
                RowOptions.IsPrecisionScale = t.IsPrecisionScale;
            }
        }

        /// <summary>
        /// Row deletions count as edits, and the Save button is re-evaluated at once, with the same
        /// rule as in dataGrid_CurrentCellChanged.
        /// </summary>
        private void _dataTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            dirty += 1;
            DataTable dt = dataGrid.DataSource as DataTable;

            if (dt != null)
            {
                var b = FindButton(MenuActionCommand.SaveTable);

                if (b != null)
                {
                    b.Enabled = dirty != 0 && dt.Rows.Count > 0;
                }
            }
        }
    }
}
