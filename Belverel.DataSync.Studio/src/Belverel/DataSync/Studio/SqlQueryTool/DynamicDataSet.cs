/*
 * Wraps a single-table query result in a DataSet whose edits are turned into database writes.
 * Execute parses the SQL to find the target table and owner, then calls the overridable DoFill; if
 * the statement isn't a plain single-table SELECT, the data still loads but is marked read-only.
 * Each table added to the set gets change handlers: ColumnChanged collects the names of the
 * columns edited on the current row, and RowChanged or RowDeleted then hand the row to
 * DoUpdateRow, DoInsertRow or DoDeleteRow. A failed write rejects the row's changes, raises
 * RefreshGrid and rethrows. The base Do* methods do nothing, so subclasses supply the database
 * work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Data;

namespace Belverel.DataSync.Studio.SqlQueryTool
{
    class DynamicDataSet : DataSet
    {
        /// <summary>
        /// Raised after a failed write has rolled the row back, so a bound view can redraw it.
        /// </summary>
        public event EventHandler RefreshGrid;
        /// <summary>
        /// Names of the columns edited on row_edit, in edit order and without duplicates; insert
        /// and update statements set only these columns.
        /// </summary>
        protected List<string> columns_edit;
        /// <summary>
        /// Row whose edits columns_edit holds; it is cleared after each row write, so the next edit
        /// starts a new list.
        /// </summary>
        protected DataRow row_edit;
        /// <summary>
        /// While true, RowChanged ignores changes, so values written into a row during a refresh
        /// are not sent back to the database.
        /// </summary>
        protected bool dataLoading;
        public string CommandText { get; protected set; }
        /// <summary>
        /// True when the statement could not be parsed to one table or a subclass marks the result
        /// not writable; all change handlers then do nothing.
        /// </summary>
        public bool ReadOnly { get; protected set; }
        public string StartQuoteChar { get; set; } = "`";
        public string EndQuoteChar { get; set; } = "`";
        public string ParameterMarker { get; set; } = "?";
        public string Owner { get; protected set; }
        public int CommandTimeout { get; set; }= 30;

        protected List<DataColumn> _uniqueColumns;
        /// <summary>
        /// Built once, on first read, from the columns of Table marked Unique, and then cached;
        /// Table must exist by that time.
        /// </summary>
        public List<DataColumn> UniqueColumns { 
            get {
                if(_uniqueColumns == null)
                {
                    _uniqueColumns = new List<DataColumn>();
                    foreach (DataColumn c in Table.Columns)
                    {
                        if (c.Unique)
                            _uniqueColumns.Add(c);
                    }
                }
                return _uniqueColumns;
            }
        }

        protected List<DataColumn> _compareColumns;
        /// <summary>
        /// Columns used to match a row when there are no unique columns, built once and cached.
        /// Binary columns are left out. Strings are kept only with a length limit from 1 to 1023,
        /// and other types when MaxLength is below 1024, which the DataColumn default of -1 meets.
        /// </summary>
        public List<DataColumn> CompareColumns
        {
            get
            {
                if (_compareColumns == null)
                {
                    _compareColumns = new List<DataColumn>();
                    foreach (DataColumn c in Table.Columns)
                    {
                        switch (c.DataType.Name.ToLower())
                        {
                            case "byte[]":
                                break;
                            case "string":
                                if (c.MaxLength > 0 && c.MaxLength < 1024)
                                    _compareColumns.Add(c);
                                break;
                            default:
                                if(c.MaxLength < 1024)
                                    _compareColumns.Add(c);
                                break;
                        }
                    }
                }
                return _compareColumns;
            }
        }

        public bool HasUniqueColumns
        {
            get
            {
                return UniqueColumns.Count > 0;
            }
        }

        public DynamicDataSet()
        {
            Tables.CollectionChanged += Tables_CollectionChanged;
        }

        /// <summary>
        /// Attaches the row and column change handlers to each table as it is added and detaches
        /// them when it is removed, so edits to any table in the set reach the write logic.
        /// </summary>
        private void Tables_CollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            switch (e.Action)
            {
                case CollectionChangeAction.Add:
                    DataTable t1 = e.Element as DataTable;

                    if (t1 != null)
                    {
                        t1.ColumnChanged += MyDataTable_ColumnChanged;
                        t1.RowChanged += MyDataTable_RowChanged;
                        t1.RowDeleted += MyDataTable_RowDeleted;
                    }
                    break;

                case CollectionChangeAction.Remove:
                    DataTable t2 = e.Element as DataTable;

                    if (t2 != null)
                    {
                        t2.ColumnChanged -= MyDataTable_ColumnChanged;
                        t2.RowChanged -= MyDataTable_RowChanged;
                        t2.RowDeleted -= MyDataTable_RowDeleted;
                    }
                    break;
            }
        }

        /// <summary>
        /// First table of the set, or null before any data is loaded; the write methods and the
        /// column lists all act on this one table.
        /// </summary>
        public DataTable Table
        {
            get
            {
                if (Tables.Count > 0)
                    return Tables[0];

                return null;
            }
        }

        /// <summary>
        /// ReadOnly is set before parsing and cleared only if ValidateSQL succeeds. If it throws,
        /// the catch returns, but the finally block still runs DoFill, so the data loads read-only.
        /// The parsed name is applied to the first table only when the result is writable;
        /// otherwise the name from the fill stays.
        /// </summary>
        public void Execute(DbConnection connection, string sqlText)
        {
            string tableName = "Table1";

            ReadOnly = true;

            try
            {
                CommandText = sqlText;
                tableName = ValidateSQL(sqlText);
                ReadOnly = false;
            }
            catch
            { return; }
            finally
            {
                DoFill(connection);
                if (!ReadOnly && Table != null)
                    Table.TableName = tableName;
            }
        }

        protected virtual string EscapeObject(string name)
        {
            return string.Format("{0}{1}{2}", StartQuoteChar, name, EndQuoteChar);
        }

        /// <summary>
        /// Accepts only text with "SELECT " before "FROM " and no "JOIN ", compared in upper case,
        /// and returns the first name after FROM without its quotes. For "select * from
        /// dbo.[Orders] where Id = 1" the match is "dbo.[Orders]", so Owner becomes "dbo" and
        /// "Orders" is returned. Owner is assigned only for dotted names. Any other text throws.
        /// </summary>
        protected virtual string ValidateSQL(string sql)
        {
            string s = sql.ToUpper();

            int SELECT = s.IndexOf("SELECT ");
            int FROM = s.IndexOf("FROM ");
            int JOIN = s.IndexOf("JOIN ");

            if (SELECT > -1 && FROM > SELECT && JOIN == -1)
            {
                Regex regex = new Regex(@"\b(from)\s+(?<table>[^\s;,]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                Match match = regex.Match(sql);
                if (match.Success)
                {
                    // Group 2 is the named table group, because named groups are numbered after
                    // the unnamed "from" group.
                    string[] objectName = match.Result("$2").Split(new char[] { '.' });
                    
                    if (objectName.Length > 1)
                    {
                        Owner = StripEscapeChars(objectName[0]);
                        return StripEscapeChars(objectName[1]);
                    }
                    
                    return StripEscapeChars(objectName[0]);
                }
            }
            
            throw new Exception("Incompatible SQL Statement\n\n" + sql);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                row_edit = null;
                Tables.CollectionChanged -= Tables_CollectionChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// An edit on a different row starts a new list; repeated edits of the same column are
        /// recorded once.
        /// </summary>
        private void MyDataTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (ReadOnly)
                return;

            if (row_edit == null || row_edit != e.Row)
            {
                columns_edit = new List<string>();
                row_edit = e.Row;
            }

            bool found = false;

            foreach (string s in columns_edit)
            {
                if (s == e.Column.ColumnName)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                columns_edit.Add(e.Column.ColumnName);
        }

        /// <summary>
        /// Skipped until a column has been edited and while a refresh is writing values. Change
        /// leads to an update and Add to an insert; other actions are ignored. On failure the row's
        /// edits are rejected and RefreshGrid is raised before the exception is passed on. row_edit
        /// is cleared in every case.
        /// </summary>
        private void MyDataTable_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (ReadOnly)
                return;

            if (columns_edit == null)
                return;

            if (dataLoading)
                return;

            try
            {
                switch (e.Action)
                {
                    case DataRowAction.Change:
                        DoUpdateRow(e.Row);
                        break;
                    case DataRowAction.Add:
                        DoInsertRow(e.Row);
                        break;
                }
            }
            catch (Exception x)
            {
                e.Row.RejectChanges();

                if (RefreshGrid != null)
                    RefreshGrid(this, EventArgs.Empty);

                throw x;
            }
            finally
            {
                row_edit = null;
            }
        }

        /// <summary>
        /// Sends a deleted row to DoDeleteRow, with the same rollback, refresh and rethrow on
        /// failure as RowChanged.
        /// </summary>
        private void MyDataTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            if (ReadOnly)
                return;

            try
            {
                // Delete
                if (e.Action == DataRowAction.Delete)
                    DoDeleteRow(e.Row);
            }
            catch (Exception x)
            {
                e.Row.RejectChanges();
                if (RefreshGrid != null)
                    RefreshGrid(this, EventArgs.Empty);

                throw x;
            }
            finally
            {
                row_edit = null;
            }
        }

        /// <summary>
        /// Hooks that do nothing here: DoFill loads CommandText, and the others write or re-read
        /// one row.
        /// </summary>
        protected virtual void DoFill(DbConnection connection) { }
        protected virtual void DoInsertRow(DataRow Row) { }
        protected virtual void DoDeleteRow(DataRow Row) { }
        protected virtual void DoUpdateRow(DataRow Row) { }
        protected virtual void DoGetRowCurrentValues(DataRow Row) { }

        /// <summary>
        /// Removes one character from each end when the value is wrapped in the configured quote
        /// characters or in square brackets, so "`Orders`" becomes "Orders"; this assumes
        /// single-character quotes.
        /// </summary>
        private string StripEscapeChars(string value)
        {
            if(!string.IsNullOrEmpty(value))
            {
                if((value.StartsWith(StartQuoteChar) && (value.EndsWith(EndQuoteChar))) || (value.StartsWith("[") && (value.EndsWith("]"))))
                    return value.Substring(1, value.Length - 2);
            }

            return value;
        }
    }
}
