/*
 * Wraps a DataSet so that edits to its tables reach overridable hooks, and derives table metadata
 * from a SELECT-style command text. Adding a table to Tables hooks its column, row and delete
 * events; column edits are collected per row, then the row event sends the row to OnRowChanged or
 * OnRowAdded. If a hook throws, the row's changes are rejected, changed subscribers are told and
 * the error is rethrown. Fill stores the command text, parses a table name (and schema when
 * present) from it, calls OnFillCompleted, then renames the primary table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;

// ReSharper disable CheckNamespace

internal class DataSetStoreBase : DataSet
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Subscribers are told only after a hook has failed and the row has been rolled back.
    /// </summary>
    private EventHandler changed;
    private string commandText;
    private bool isLoading;
    private string schemaName;
    /// <summary>
    /// Names of the columns edited on lastChangedRow so far; a new list is started whenever a
    /// column event arrives for a different row.
    /// </summary>
    protected List<string> changedColumnNames;
    protected DataRow lastChangedRow;
    /// <summary>
    /// When true, row add and change events skip the hooks; the column-name tracking still runs.
    /// </summary>
    protected bool suppressRowEvents;
    /// <summary>
    /// Lazy caches filled from the primary table on first use; the shown code never clears them.
    /// </summary>
    protected List<DataColumn> uniqueColumns;
    protected List<DataColumn> textColumns;
    private string openQuote = StringLookup.GetString(-85470048);
    private string closeQuote = StringLookup.GetString(-85470048);
    private string separator = StringLookup.GetString(-85470024);
    private int commandTimeout = 30;

    public DataSetStoreBase()
    {
        Tables.CollectionChanged += TablesChanged;
    }

    /// <summary>
    /// Retries until the swap succeeds, so that a handler added by another thread between the read
    /// and the compare-exchange is kept rather than overwritten.
    /// </summary>
    public void AddChangedHandler(EventHandler handler)
    {
        EventHandler current = changed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            // CompareExchange returns the value it found; if that is not previous, another thread
            // changed the field and the loop combines again with the newer delegate.
            current = Interlocked.CompareExchange(ref changed, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveChangedHandler(EventHandler handler)
    {
        EventHandler current = changed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref changed, remaining, previous);
        }
        while (current != previous);
    }

    public string OpenQuote()
    {
        return openQuote;
    }

    public void OpenQuote(string value)
    {
        openQuote = value;
    }

    public string CloseQuote()
    {
        return closeQuote;
    }

    public void CloseQuote(string value)
    {
        closeQuote = value;
    }

    public string Separator()
    {
        return separator;
    }

    public void Separator(string value)
    {
        separator = value;
    }

    public int CommandTimeout()
    {
        return commandTimeout;
    }

    public void SetCommandTimeout(int value)
    {
        commandTimeout = value;
    }

    public string CommandText()
    {
        return commandText;
    }

    protected void CommandText(string value)
    {
        commandText = value;
    }

    public bool IsLoading()
    {
        return isLoading;
    }

    protected void SetLoading(bool value)
    {
        isLoading = value;
    }

    public string SchemaName()
    {
        return schemaName;
    }

    protected void SchemaName(string value)
    {
        schemaName = value;
    }

    /// <summary>
    /// Built once from the primary table's columns whose Unique flag is set; a DataSet with no
    /// tables makes the loop fail on a null table.
    /// </summary>
    public List<DataColumn> UniqueColumns()
    {
        if (uniqueColumns == null)
        {
            uniqueColumns = new List<DataColumn>();
            foreach (DataColumn column in PrimaryTable().Columns)
            {
                if (column.Unique)
                {
                    uniqueColumns.Add(column);
                }
            }
        }
        return uniqueColumns;
    }

    /// <summary>
    /// Keeps columns whose MaxLength is under 1024, skipping one looked-up type name entirely and,
    /// for a second type name, also requiring a positive MaxLength. A column of another type with
    /// MaxLength -1 is therefore kept, since -1 &lt; 1024.
    /// </summary>
    public List<DataColumn> TextColumns()
    {
        if (textColumns == null)
        {
            textColumns = new List<DataColumn>();
            foreach (DataColumn column in PrimaryTable().Columns)
            {
                string typeName = column.DataType.Name.ToLower();
                if (typeName == StringLookup.GetString(-85469047))
                {
                    continue;
                }

                if (typeName == StringLookup.GetString(-85468998))
                {
                    if (column.MaxLength > 0 && column.MaxLength < 1024)
                    {
                        textColumns.Add(column);
                    }
                }
                else if (column.MaxLength < 1024)
                {
                    textColumns.Add(column);
                }
            }
        }
        return textColumns;
    }

    public bool HasUniqueColumns()
    {
        return UniqueColumns().Count > 0;
    }

    /// <summary>
    /// The first table is treated as the one the command loads; null when no table exists.
    /// </summary>
    public DataTable PrimaryTable()
    {
        return Tables.Count > 0 ? Tables[0] : null;
    }

    /// <summary>
    /// Only Add and Remove are handled, so each table is hooked once when it joins and unhooked
    /// when it leaves.
    /// </summary>
    private void TablesChanged(object sender, CollectionChangeEventArgs e)
    {
        DataTable table = e.Element as DataTable;
        if (table == null)
        {
            return;
        }

        switch (e.Action)
        {
            case CollectionChangeAction.Add:
                table.ColumnChanged += TableColumnChanged;
                table.RowChanged += TableRowChanged;
                table.RowDeleted += TableRowDeleted;
                break;
            case CollectionChangeAction.Remove:
                table.ColumnChanged -= TableColumnChanged;
                table.RowChanged -= TableRowChanged;
                table.RowDeleted -= TableRowDeleted;
                break;
        }
    }

    /// <summary>
    /// The loading flag stays set until the name has been parsed, so column and row events fired
    /// meanwhile are ignored. If parsing throws, the exception is swallowed, the flag stays true
    /// and the primary table keeps its name.
    /// </summary>
    public void Fill(DbConnection connection, string commandText)
    {
        string tableName = StringLookup.GetString(-85502194);
        SetLoading(true);
        try
        {
            CommandText(commandText);
            tableName = ParseTableName(commandText);
            SetLoading(false);
        }
        catch
        {
        }
        finally
        {
            // Runs whether or not parsing succeeded, before the rename, so a derived class can
            // fill tables here first.
            OnFillCompleted(connection);
            if (!IsLoading() && PrimaryTable() != null)
            {
                PrimaryTable().TableName = tableName;
            }
        }
    }

    protected virtual string QuoteName(string name)
    {
        return string.Format(StringLookup.GetString(-85502179), OpenQuote(), name, CloseQuote());
    }

    /// <summary>
    /// Needs the first looked-up keyword to appear, the second to appear after it and the third to
    /// be absent; otherwise it throws. The regex result is split on dots: a two-part result such as
    /// a.b sets schema a and returns table b; a single part returns it unchanged in schema.
    /// </summary>
    protected virtual string ParseTableName(string commandText)
    {
        string upper = commandText.ToUpper();
        int firstIndex = upper.IndexOf(StringLookup.GetString(-85501971));
        int secondIndex = upper.IndexOf(StringLookup.GetString(-85501981));
        int excludedIndex = upper.IndexOf(StringLookup.GetString(-85501961));

        if (firstIndex > -1 && secondIndex > firstIndex && excludedIndex == -1)
        {
            Regex regex = new Regex(StringLookup.GetString(-85502005), RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match match = regex.Match(commandText);
            if (match.Success)
            {
                string[] parts = match.Result(StringLookup.GetString(-85502034)).Split('.');
                if (parts.Length > 1)
                {
                    SchemaName(Unquote(parts[0]));
                    return Unquote(parts[1]);
                }
                return Unquote(parts[0]);
            }
        }

        throw new Exception(StringLookup.GetString(-85502047) + commandText);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            lastChangedRow = null;
            // Per-table handlers attached in TablesChanged are not removed here.
            Tables.CollectionChanged -= TablesChanged;
        }
        base.Dispose(disposing);
    }

    private void TableColumnChanged(object sender, DataColumnChangeEventArgs e)
    {
        if (IsLoading())
        {
            return;
        }

        // A column edit on a different row restarts the list, so it only ever holds one row's
        // columns.
        if (lastChangedRow == null || lastChangedRow != e.Row)
        {
            changedColumnNames = new List<string>();
            lastChangedRow = e.Row;
        }

        if (!changedColumnNames.Contains(e.Column.ColumnName))
        {
            changedColumnNames.Add(e.Column.ColumnName);
        }
    }

    private void TableRowChanged(object sender, DataRowChangeEventArgs e)
    {
        // A null list means no column edit was seen since the data set was built, so no hook runs.
        if (IsLoading() || changedColumnNames == null || suppressRowEvents)
        {
            return;
        }

        try
        {
            if (e.Action == DataRowAction.Change)
            {
                OnRowChanged(e.Row);
            }
            else if (e.Action == DataRowAction.Add)
            {
                OnRowAdded(e.Row);
            }
        }
        catch (Exception)
        {
            // Rolls the row back to its last accepted values before telling subscribers and
            // rethrowing to whoever made the edit.
            e.Row.RejectChanges();
            changed?.Invoke(this, EventArgs.Empty);
            throw;
        }
        finally
        {
            // Clearing the row makes the next column edit, even on the same row, start a new list.
            lastChangedRow = null;
        }
    }

    /// <summary>
    /// Handles rows already marked deleted; a throwing hook restores the row the same way as in
    /// TableRowChanged.
    /// </summary>
    private void TableRowDeleted(object sender, DataRowChangeEventArgs e)
    {
        if (IsLoading())
        {
            return;
        }

        try
        {
            if (e.Action == DataRowAction.Delete)
            {
                OnRowDeleted(e.Row);
            }
        }
        catch (Exception)
        {
            e.Row.RejectChanges();
            changed?.Invoke(this, EventArgs.Empty);
            throw;
        }
        finally
        {
            lastChangedRow = null;
        }
    }

    /// <summary>
    /// Empty hooks for derived classes; OnRowInitialized is not called by any method shown here.
    /// </summary>
    protected virtual void OnFillCompleted(DbConnection connection)
    {
    }

    protected virtual void OnRowAdded(DataRow row)
    {
    }

    protected virtual void OnRowDeleted(DataRow row)
    {
    }

    protected virtual void OnRowChanged(DataRow row)
    {
    }

    protected virtual void OnRowInitialized(DataRow row)
    {
    }

    /// <summary>
    /// Accepts either the configured quote pair or a second fixed pair around the name.
    /// </summary>
    private string Unquote(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            if ((name.StartsWith(OpenQuote()) && name.EndsWith(CloseQuote())) ||
                (name.StartsWith(StringLookup.GetString(-85480340)) && name.EndsWith(StringLookup.GetString(-85486323))))
            {
                // Removes exactly one character from each end, so a five-character quoted name
                // yields its middle three.
                return name.Substring(1, name.Length - 2);
            }
        }
        return name;
    }
}
