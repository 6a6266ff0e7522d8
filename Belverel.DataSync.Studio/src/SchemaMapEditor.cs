/*
 * Edits a two-sided column mapping that is held in a DataTable bound to a grid, with a collapsible
 * property grid that bulk-edits settings of the selected rows. The left and right schema fields
 * supply the names offered in the two name columns. BuildSchemaFromTable uses the same fields to
 * turn display names back into real column names when it converts rows into a DataSchema.
 * LoadSchemas seeds the rows from a saved map, while ImportSchema and the Add and Unmap item
 * methods rebuild or patch rows when a side's schema changes, pairing names through
 * FindSchemaItem, which skips items the mapping already uses. LoadSchemas and ImportSchema finish
 * with SetColumnHeaders so the combo lists follow the new schemas, and cell edits, row deletions,
 * property edits and grid menu actions are reported through four handler lists registered with the
 * Add and Remove methods.
 */
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio;
using Belverel.DataSync.Studio.Controls;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class SchemaMapEditor : UserControl
{
    #region Private members

    /// <summary>
    /// Handler lists behind the four notifications. Each list is replaced as a whole by the Add and
    /// Remove methods below and is null while nobody is registered, which is why each raise in this
    /// class uses ?.Invoke.
    /// </summary>
    private EventHandler m_changed;
    private EventHandler m_resetRequested;
    private EventHandler m_clearRequested;
    private EventHandler m_viewRequested;
    /// <summary>
    /// Schema of the left side. Its display names fill the left combo column, BuildSchemaFromTable
    /// uses it to turn left cells into real column names, and ImportSchema,
    /// DataGrid_CellValueChanged, HasColumnsB and AddTargetItem read it. It stays null until
    /// LoadSchemas or a left-side ImportSchema sets it.
    /// </summary>
    private DataSchema left;
    /// <summary>
    /// Schema of the right side, used the same way for the right column. Whether it has items,
    /// tested through HasColumns(DataSchema), decides which ImportSchema branch runs.
    /// </summary>
    private DataSchema right;

    #endregion

    /// <summary>
    /// InitializeComponent has to run first because InitializeGrid uses the grid control and the
    /// split container that it creates.
    /// </summary>
    public SchemaMapEditor()
    {
        InitializeComponent();
        InitializeGrid();
    }

    #region Events

    /// <summary>
    /// Adds a handler without a lock. It reads the current list, builds the combined list, and
    /// stores it only if the field still holds the list it read. If another thread replaced the
    /// list meanwhile, CompareExchange returns that newer list and the loop retries with it, so a
    /// concurrent registration is not lost.
    /// </summary>
    public void AddChanged(EventHandler value)
    {
        EventHandler eventHandler = this.m_changed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_changed, value2, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Same retry loop as AddChanged, but with Delegate.Remove. Removing a handler that is not
    /// registered leaves the list as it was, and removing the last handler sets the field to null.
    /// </summary>
    public void RemoveChanged(EventHandler value)
    {
        EventHandler eventHandler = this.m_changed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_changed, value2, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Same compare-and-swap registration as AddChanged, for the list raised by the first tag
    /// branch of DataGrid_MenuItemClicked.
    /// </summary>
    public void AddResetRequested(EventHandler value)
    {
        EventHandler eventHandler = this.m_resetRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_resetRequested, value2, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Counterpart of AddResetRequested, using the same retry loop as RemoveChanged.
    /// </summary>
    public void RemoveResetRequested(EventHandler value)
    {
        EventHandler eventHandler = this.m_resetRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_resetRequested, value2, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Registration for the list raised by the second tag branch of DataGrid_MenuItemClicked, using
    /// the same retry loop as AddChanged.
    /// </summary>
    public void AddClearRequested(EventHandler value)
    {
        EventHandler eventHandler = this.m_clearRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_clearRequested, value2, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Counterpart of AddClearRequested, using the same retry loop as RemoveChanged.
    /// </summary>
    public void RemoveClearRequested(EventHandler value)
    {
        EventHandler eventHandler = this.m_clearRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_clearRequested, value2, comparand);
        }
        while (eventHandler != comparand);
    }
    /// <summary>
    /// Registration for the list raised by the fourth tag branch of DataGrid_MenuItemClicked.
    /// </summary>
    public void AddViewRequested(EventHandler value)
    {
        EventHandler eventHandler = this.m_viewRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_viewRequested, value2, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Counterpart of AddViewRequested, using the same retry loop as RemoveChanged.
    /// </summary>
    public void RemoveViewRequested(EventHandler value)
    {
        EventHandler eventHandler = this.m_viewRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_viewRequested, value2, comparand);
        }
        while (eventHandler != comparand);
    }
    #endregion

    #region Properties
    /// <summary>
    /// The DataGridView lives inside the MappingGridControl, and the grid accesses in this class go
    /// through this method, so InitializeComponent must already have created the control.
    /// </summary>
    public DataGridView GetGrid()
    {
        return _data_table_grid.GetMappingGrid();
    }

    public DataTable GetGridTable()
    {
        // The as-cast yields null if the grid is bound to anything other than a DataTable.
        // InitializeGrid binds an ItemTable from CreateTable, and the rest of the class assumes
        // that binding is still in place.
        return GetGrid().DataSource as DataTable;
    }

    public PropertyGrid GetPropertyGrid()
    {
        return _properties;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Binds a fresh ItemTable, hooks the grid and property-grid handlers, and sets the starting
    /// layout. Each call subscribes the handlers again, so a second call would make each event run
    /// its handler twice; the constructor calls it once.
    /// </summary>
    public void InitializeGrid()
    {
        FormStyler.Apply(this);

        GetGrid().DataSource = CreateTable();
        // Copies to the clipboard carry the header text as well, even when a single cell is
        // copied.
        GetGrid().ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;

        GetGrid().MouseUp += this.DataGrid_MouseUp;
        GetGrid().SelectionChanged += this.DataGrid_SelectionChanged;
        GetGrid().CellValueChanged += this.DataGrid_CellValueChanged;
        GetGrid().DataError += Dg_DataError;
        GetGrid().UserDeletedRow += this.DataGrid_UserDeletedRow;

        // Header and row heights are 22 pixels at 96 DPI, scaled by the control's DPI factor; for
        // example, the factor is 1.5 at 144 DPI.
        GetGrid().ColumnHeadersHeight = DpiScaler.ScaleInt(22, this.DeviceDpi / 96.0F);
        GetGrid().RowTemplate.Height = DpiScaler.ScaleInt(22, this.DeviceDpi / 96.0F);

        GetPropertyGrid().PropertyValueChanged += this.PropertyGrid_PropertyValueChanged;
        GetPropertyGrid().LineColor = Color.WhiteSmoke;
        // Two handlers go to the grid control. One receives menu item clicks that carry a tag and
        // routes them in DataGrid_MenuItemClicked; the other receives a plain action notification,
        // which is reported as a change.
        _data_table_grid.AddActionRequestedHandler(new EventHandler<ToolStripBuilder2.ItemClickedArgs>(DataGrid_MenuItemClicked));
        _data_table_grid.AddActionRequestedHandler(new EventHandler(DataGrid_ActionRequested));
        // The splitter distance is 80% of the current height, for example (int)(418 * 0.8) = 334
        // at the designer height. The orientation then switches to vertical, and the second panel,
        // which holds the property grid, starts collapsed until the toggle tag opens it.
        this.splitter1.SplitterDistance = (int)(this.Height * 0.8);
        this.splitter1.Orientation = Orientation.Vertical;
        this.splitter1.Panel2Collapsed = true;


    }

    /// <summary>
    /// Makes a single left click start editing. When the click lands on a real cell (both indices
    /// above -1, which excludes header cells), that cell becomes current and BeginEdit(true) opens
    /// it with its contents selected, so no second click is needed.
    /// </summary>
    private void DataGrid_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            // Get hit-test information at point
            var hitTestInfo = GetGrid().HitTest(e.X, e.Y);

            // Verify that hit-test is a cell
            if (hitTestInfo != null)
            {
                if (hitTestInfo.Type == DataGridViewHitTestType.Cell)
                {
                    if (hitTestInfo.RowIndex > -1 && hitTestInfo.ColumnIndex > -1)
                    {
                        // Get hit-tested rows
                        var cell = GetGrid().Rows[hitTestInfo.RowIndex].Cells[hitTestInfo.ColumnIndex];

                        // Verify that rows were found
                        if (cell != null)
                        {
                            // Set current cell to cell under mouse
                            GetGrid().CurrentCell = cell;

                            // Begin edit
                            GetGrid().BeginEdit(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Routes a menu click by its tag string, compared with values from StringLookup. The first
    /// four matches raise the reset, clear, changed and view handler lists, the fifth shows or
    /// hides the property grid panel, and any other tag does nothing.
    /// </summary>
    private void DataGrid_MenuItemClicked(object sender, ToolStripBuilder2.ItemClickedArgs e)
    {
        string tag = e.GetTag();

        if (tag == StringLookup.Get(-85474957))
        {
            m_resetRequested?.Invoke(this, EventArgs.Empty);
        }
        else if (tag == StringLookup.Get(-85474987))
        {
            m_clearRequested?.Invoke(this, EventArgs.Empty);
        }
        else if (tag == StringLookup.Get(-85475009))
        {
            m_changed?.Invoke(this, EventArgs.Empty);
        }
        else if (tag == StringLookup.Get(-85475065))
        {
            m_viewRequested?.Invoke(this, EventArgs.Empty);
        }
        else if (tag == StringLookup.Get(-85474834))
        {
            // Flipping Panel2Collapsed toggles the property grid, which InitializeGrid starts
            // collapsed.
            this.splitter1.Panel2Collapsed = !this.splitter1.Panel2Collapsed;
        }
    }

    /// <summary>
    /// Any action from the grid control that does not come through a menu item is treated as an
    /// edit of the mapping.
    /// </summary>
    private void DataGrid_ActionRequested(object sender, EventArgs e)
    {
        m_changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A row removed by the user, which SetColumnHeaders allows, changes the mapping, so the
    /// listeners are told.
    /// </summary>
    private void DataGrid_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
    {
        m_changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// After any cell edit, copies the Dynamic, Lookup, LookupName and LookupColumnName values of
    /// the matching left schema item into the edited row, so choosing a left column brings its
    /// lookup settings along. The grid row index is used directly as the table row index. That
    /// relies on the grid showing the table rows in their own order, which SetColumnHeaders keeps
    /// by making each column not sortable. The change is reported even when left is null or nothing
    /// matched.
    /// </summary>
    private void DataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        if (left != null)
        {
            DataSchemaItem leftItem = left.Map.Find(leftitem =>
            {
                // This is an exact, case-sensitive comparison with the edited row's left cell. The
                // cell is read with an as-cast to string, so a DBNull left cell only matches an
                // item whose display name is null.
                return leftitem.ColumnDisplayNameA == GetGridTable().Rows[e.RowIndex][DataMapHeader.DataTableHeaderLeftColumn] as string;
            });

            if (leftItem != null)
            {
                GetGridTable().Rows[e.RowIndex][DataMapHeader.DataTableHeaderDynamicColumn] = leftItem.Dynamic;
                GetGridTable().Rows[e.RowIndex][DataMapHeader.DataTableHeaderLookupColumn] = leftItem.Lookup;
                GetGridTable().Rows[e.RowIndex][DataMapHeader.DataTableHeaderLookupColumnName] = leftItem.LookupName;
                GetGridTable().Rows[e.RowIndex][DataMapHeader.DataTableHeaderLookupColumnNameKey] = leftItem.LookupColumnName;
            }
        }

        m_changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Suppresses data errors whose exception is an ArgumentException, such as a combo cell holding
    /// a value that is not among its items after SetColumnHeaders replaces a column. For other
    /// exception types ThrowException is left untouched.
    /// </summary>
    private void Dg_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        if (e.Exception is ArgumentException)
            e.ThrowException = false;
    }

    /// <summary>
    /// Applies a property-grid edit to every selected row, not just the one shown. It walks the
    /// grid rows, picks rows that are selected or have a selected cell, and writes the converted
    /// value into the matching DataRowView. For example, with rows 0 and 2 selected, setting Ignore
    /// to true writes true into both rows. Only the five listed properties reach the table, but
    /// listeners get a change event for any edit.
    /// </summary>
    private void PropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {
        var value = e.ChangedItem.Value;
        // The CurrencyManager's list is taken in the same order as the grid rows, which lets grid
        // row i be paired with cm.List[i].
        var cm = (CurrencyManager)GetGrid().BindingContext[GetGridTable()];
        GetGrid().BeginEdit(false);

        for (int i = 0; i < GetGrid().Rows.Count; i++)
        {
            DataGridViewRow row = GetGrid().Rows[i];

            if (IsDataGridRowSelected(row))
            {
                DataRowView dr = (DataRowView)cm.List[i];
                
                // Values are converted with the invariant culture: ReadOnly and Ignore to bool,
                // Length and TriggerUpdate to Int32, and CompareMode to its text, which
                // BuildSchemaFromTable later parses back into the enum.
                switch (e.ChangedItem.PropertyDescriptor.Name)
                {
                    case DataMapHeader.DataTableHeaderReadOnly:
                        if (dr != null)
                        {
                            dr[DataMapHeader.DataTableHeaderReadOnly] = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case DataMapHeader.DataTableHeaderIgnore:
                        if (dr != null)
                        {
                            dr[DataMapHeader.DataTableHeaderIgnore] = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case DataMapHeader.DataTableHeaderLength:
                        if (dr != null)
                        {
                            dr[DataMapHeader.DataTableHeaderLength] = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case DataMapHeader.DataTableHeaderCompareMode:
                        if (dr != null)
                        {
                            dr[DataMapHeader.DataTableHeaderCompareMode] = value.ToString();
                        }
                        break;
                    case DataMapHeader.DataTableHeaderTriggerUpdate:
                        if (dr != null)
                        {
                            dr[DataMapHeader.DataTableHeaderTriggerUpdate] = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                }
            }
        }

        // EndEdit commits the grid edit before the listeners read the table.
        GetGrid().EndEdit();
        m_changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A row counts as selected when the row itself is selected or any of its cells is, so both
    /// full-row and cell selection pick the row. A null row counts as not selected.
    /// </summary>
    private bool IsDataGridRowSelected(DataGridViewRow row)
    {
        if (row != null)
        {
            if (row.Selected)
            {
                return true;
            }

            foreach (var o in row.Cells)
            {
                if (((DataGridViewCell)o).Selected)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the current row in the property grid, wrapped in MapDataSourceRowInfo. The property
    /// grid is cleared when there is no table, no row, no current cell, or a current cell at row
    /// -1. An exception while building the wrapper also just clears it instead of leaving the
    /// handler.
    /// </summary>
    private void DataGrid_SelectionChanged(object sender, EventArgs e)
    {
        try
        {
            if (GetGrid() != null && GetGridTable() != null && GetGridTable().Rows.Count > 0 && GetGrid().CurrentCell != null && GetGrid().CurrentCell.RowIndex != -1)
            {
                var rowitem = new MapDataSourceRowInfo(GetGrid().Rows[GetGrid().CurrentCell.RowIndex]);
                GetPropertyGrid().SelectedObject = rowitem;
            }
            else
            {
                // Clear the rowitem Selected
                GetPropertyGrid().SelectedObject = null;
            }
        }
        catch
        {
            GetPropertyGrid().SelectedObject = null;
        }
    }

    /// <summary>
    /// The grid's table type. Its column order is the one that the positional Rows.Add calls in
    /// this class follow.
    /// </summary>
    private DataTable CreateTable()
    {
        return new ItemTable();
    }

    /// <summary>
    /// Seeds the grid from a saved mapping. With every argument null, it empties the table and
    /// refreshes the columns without schemas, leaving left and right unchanged. Otherwise it stores
    /// the two schemas and replaces all rows with the saved map's items when schemaMap has any;
    /// existing rows are kept when schemaMap is null or empty. The readers are only tested for null
    /// here.
    /// </summary>
    public void LoadSchemas(IDataSourceReader sourceReader, DataSchema sourceSchema, IDataSourceReader targetReader, DataSchema targetSchema, DataSchema schemaMap)
    {
        if (sourceReader == null && sourceSchema == null && targetReader == null && targetSchema == null && schemaMap == null)
        {
            GetGridTable().Rows.Clear();

            // With both schemas null, SetColumnHeaders only hides the settings columns and sets
            // headers, widths and the data-type combo; the two name columns do not become combo
            // lists.
            SetColumnHeaders(GetGridTable(), GetGrid(), sourceSchema, targetSchema);

            return; //Nothing to set
        }

        // Left Schema used for generating the rows
        left = sourceSchema;
        // Right Schema used for generating the rows
        right = targetSchema;

        if (schemaMap != null && schemaMap.Map.Count > 0)
        {
            GetGridTable().Rows.Clear();

            foreach (var item in schemaMap.Map)
            {
                // Fourteen values in table column order: left display name, Unique, the type's
                // full name as text, Length, AllowNull, right display name, Ignore, ReadOnly,
                // Dynamic, Lookup, LookupName, LookupColumnName, Mode and TriggerUpdate.
                GetGridTable().Rows.Add(new object[] {
                    item.ColumnDisplayNameA,
                    item.Unique,
                    item.DataType.FullName,
                    item.Length,
                    item.AllowNull,
                    item.ColumnDisplayNameB,
                    item.Ignore,
                    item.ReadOnly,
                    item.Dynamic,
                    item.Lookup,
                    item.LookupName,
                    item.LookupColumnName,
                    item.Mode,
                    item.TriggerUpdate
                });
            }
        }

        // Runs after the rows are in place, so the name columns become combo lists of the stored
        // schemas' display names.
        SetColumnHeaders(GetGridTable(), GetGrid(), left, right);
    }

    /// <summary>
    /// Merges a newly read schema for one side into the grid, with the side chosen by reader.Side.
    /// When left is null or right has no items, the first block builds or adapts rows for that side
    /// only; otherwise the later block keeps every row and re-matches its name against the new
    /// schema. Each rebuild snapshots the table with DataMapTableCopy, clears the table, and
    /// re-adds rows from the snapshot, matching names through FindSchemaItem. The handled side's
    /// schema field then becomes enriched, and its column gets a fresh combo list.
    /// </summary>
    public void ImportSchema(IDataSourceReader reader, DataSchema enriched)
    {
        if (left == null || !HasColumns(right))
        {
            if (reader.Side == DataSchemaSide.Left)
            {
                // With no right items there is nothing to keep. The table is rebuilt from the
                // reader's default map followed by enriched's dynamic columns, each row with the
                // empty-text marker in the right column.
                if (!HasColumns(right))
                {
                    //Grid is Empty we need to create all the columns based off the new Reader Default Mapping
                    GetGridTable().Clear();

                    if (GetGridTable().Rows.Count == 0)
                    {
                        foreach (var readerItem in reader.GetDefaultMap().Map)
                        {
                            GetGridTable().Rows.Add(new object[] {
                                readerItem.ColumnDisplayNameA,
                                readerItem.Unique,
                                readerItem.DataType.FullName,
                                readerItem.Length,
                                readerItem.AllowNull,
                                DataMapHeader.DataTableColumnEmptyText,
                                readerItem.Ignore,
                                readerItem.ReadOnly,
                                readerItem.Dynamic,
                                readerItem.Lookup,
                                readerItem.LookupName,
                                readerItem.LookupColumnName,
                                readerItem.Mode,
                                readerItem.TriggerUpdate
                            });
                        }

                        // Dynamic columns come from enriched rather than from the reader's default
                        // map, and they are appended after the default items.
                        foreach (var dynItem in enriched.GetDynamicColumns())
                        {
                            GetGridTable().Rows.Add(new object[] {
                                dynItem.ColumnDisplayNameA,
                                dynItem.Unique,
                                dynItem.DataType.FullName,
                                dynItem.Length,
                                dynItem.AllowNull,
                                DataMapHeader.DataTableColumnEmptyText,
                                dynItem.Ignore,
                                dynItem.ReadOnly,
                                dynItem.Dynamic,
                                dynItem.Lookup,
                                dynItem.LookupName,
                                dynItem.LookupColumnName,
                                dynItem.Mode,
                                dynItem.TriggerUpdate
                            });
                        }
                    }
                }
                else
                {
                    // Some of the columns are populated
                    ItemTable gridCopy = DataMapTableCopy();
                    // Here left is null but right has items. The snapshot keeps the old rows while
                    // the table is rebuilt, and each row is re-matched by its right-column name
                    // against enriched.
                    GetGridTable().Clear();

                    foreach (DataRow row in gridCopy.Rows)
                    {
                        string schemaColumnNameA = row[DataMapHeader.DataTableHeaderRightColumn] as string;
                        string schemaColumnNameB = row[DataMapHeader.DataTableHeaderDataType] as string;

                        // The exclusion schema is built from the table that is being rebuilt, so
                        // an enriched item already placed by an earlier row of this loop is not
                        // offered again.
                        var item = FindSchemaItem(schemaColumnNameA, schemaColumnNameB, enriched, BuildSchemaFromTable(false, false, enriched, right, GetGridTable()));

                        // Rows with no match are dropped in this branch. A matched row takes the
                        // item's left name, type, length, null and read-only settings, and keeps
                        // its right name and its other settings.
                        if (schemaColumnNameA != null && item != null)
                        {
                            GetGridTable().Rows.Add(new object[] {
                                    item.ColumnDisplayNameA,
                                    row[DataMapHeader.DataTableHeaderUnique],
                                    item.DataType,
                                    item.Length,
                                    item.AllowNull,
                                    schemaColumnNameA,
                                    row[DataMapHeader.DataTableHeaderIgnore],
                                    item.ReadOnly,
                                    row[DataMapHeader.DataTableHeaderDynamicColumn],
                                    row[DataMapHeader.DataTableHeaderLookupColumn],
                                    row[DataMapHeader.DataTableHeaderLookupColumnName],
                                    row[DataMapHeader.DataTableHeaderLookupColumnNameKey],
                                    row[DataMapHeader.DataTableHeaderCompareMode],
                                    row[DataMapHeader.DataTableHeaderTriggerUpdate]
                            });
                        }
                    }
                }

                // Update the Left
                left = enriched;
                // Only the left column is rebuilt as a combo; passing null for the right leaves
                // that column as it is.
                SetColumnHeaders(GetGridTable(), GetGrid(), enriched, null);
                return;
            }

            // Right hand Side Grid:
            if (left == null)
            {
                // Right-side import with no left schema. Rows are built only when the table is
                // empty, each with the empty-text marker on the left and the item's display name
                // on the right. A table that already has rows is left unchanged, though right is
                // still replaced below.
                if (GetGridTable().Rows.Count == 0)
                {
                    foreach (var readerItem in reader.GetDefaultMap().Map)
                    {
                        GetGridTable().Rows.Add(new object[] {
                            DataMapHeader.DataTableColumnEmptyText,
                            readerItem.Unique,
                            readerItem.DataType.FullName,
                            readerItem.Length,
                            readerItem.AllowNull,
                            readerItem.ColumnDisplayNameA,
                            readerItem.Ignore,
                            readerItem.ReadOnly,
                            readerItem.Dynamic,
                            readerItem.Lookup,
                            readerItem.LookupName,
                            readerItem.LookupColumnName,
                            readerItem.Mode,
                            readerItem.TriggerUpdate
                        });
                    }

                    // As on the left side, enriched's dynamic columns follow the default map
                    // items.
                    foreach (var dynItem in enriched.GetDynamicColumns())
                    {
                        GetGridTable().Rows.Add(new object[] {
                            DataMapHeader.DataTableColumnEmptyText,
                            dynItem.Unique,
                            dynItem.DataType.FullName,
                            dynItem.Length,
                            dynItem.AllowNull,
                            dynItem.ColumnDisplayNameA,
                            dynItem.Ignore,
                            dynItem.ReadOnly,
                            dynItem.Dynamic,
                            dynItem.Lookup,
                            dynItem.LookupName,
                            dynItem.LookupColumnName,
                            dynItem.Mode,
                            dynItem.TriggerUpdate
                        });
                    }
                }
            }
            else
            {
                // Left is known but right had no items, so every row is kept and its left name is
                // matched against enriched.
                ItemTable gridCopy = DataMapTableCopy();
                GetGridTable().Clear();

                foreach (DataRow row in gridCopy.Rows)
                {
                    string schemaColumnNameA = row[DataMapHeader.DataTableHeaderLeftColumn] as string;
                    string schemaColumnNameB = row[DataMapHeader.DataTableHeaderDataType] as string;

                    var item = FindSchemaItem(schemaColumnNameA, schemaColumnNameB, enriched, BuildSchemaFromTable(false, false, left, enriched, GetGridTable()));

                    if (schemaColumnNameA != null && item != null)
                    {
                        // A matched row takes its right name from the item and a type chosen by
                        // FindBestType, which prefers a non-string type; for example, item type
                        // String and row type Int32 gives Int32.
                        GetGridTable().Rows.Add(new object[] {
                            row[DataMapHeader.DataTableHeaderLeftColumn],
                            row[DataMapHeader.DataTableHeaderUnique],
                            FindBestType(item.DataType, DataTypeConverter.GetType((string)row[DataMapHeader.DataTableHeaderDataType])),
                            item.Length,
                            item.AllowNull,
                            item.ColumnDisplayNameA,
                            row[DataMapHeader.DataTableHeaderIgnore],
                            item.ReadOnly,
                            row[DataMapHeader.DataTableHeaderDynamicColumn],
                            row[DataMapHeader.DataTableHeaderLookupColumn],
                            row[DataMapHeader.DataTableHeaderLookupColumnName],
                            row[DataMapHeader.DataTableHeaderLookupColumnNameKey],
                            row[DataMapHeader.DataTableHeaderCompareMode],
                            row[DataMapHeader.DataTableHeaderTriggerUpdate]
                        });
                    }
                    else
                    {
                        // Unmatched rows stay with the empty-text marker on the right, whereas the
                        // left-side branch above drops them.
                        GetGridTable().Rows.Add(new object[] {
                            row[DataMapHeader.DataTableHeaderLeftColumn],
                            row[DataMapHeader.DataTableHeaderUnique],
                            row[DataMapHeader.DataTableHeaderDataType],
                            row[DataMapHeader.DataTableHeaderLength],
                            row[DataMapHeader.DataTableHeaderAllowNull],
                            DataMapHeader.DataTableColumnEmptyText,
                            row[DataMapHeader.DataTableHeaderIgnore],
                            row[DataMapHeader.DataTableHeaderReadOnly],
                            row[DataMapHeader.DataTableHeaderDynamicColumn],
                            row[DataMapHeader.DataTableHeaderLookupColumn],
                            row[DataMapHeader.DataTableHeaderLookupColumnName],
                            row[DataMapHeader.DataTableHeaderLookupColumnNameKey],
                            row[DataMapHeader.DataTableHeaderCompareMode],
                            row[DataMapHeader.DataTableHeaderTriggerUpdate]
                        });
                    }
                }
            }

            // Right is replaced even when the table already had rows and nothing was added.
            right = enriched;
            SetColumnHeaders(GetGridTable(), GetGrid(), null, enriched);
            return;
        }

        // Grid is NOT Empty!!! SO we fix-up the start/end columns and attempt to match up when we can...
        ItemTable mappedCopy = DataMapTableCopy();
        // Both sides are established. Each snapshot row adds exactly one row below, so the rebuilt
        // table has the same row count and order.
        GetGridTable().Clear();

        if (reader.Side == DataSchemaSide.Left)
        {
            //Left Side Grid:
            foreach (DataRow row in mappedCopy.Rows)
            {
                string schemaColumnNameA = row[DataMapHeader.DataTableHeaderLeftColumn] as string;
                string schemaColumnNameB = row[DataMapHeader.DataTableHeaderDataType] as string;

                // A row with no left name falls back to its right name, so a right column whose
                // name also exists in the new left schema gets paired with it. For example, a row
                // with an empty left and right 'Email' can gain left 'Email'.
                if (schemaColumnNameA == DataMapHeader.DataTableColumnEmptyText)
                {
                    schemaColumnNameA = row[DataMapHeader.DataTableHeaderRightColumn] as string;
                }

                // The null guard keeps a null name from reaching FindSchemaItem, where
                // StripSpecial iterates the name's characters.
                var item = schemaColumnNameA == null ? null : FindSchemaItem(schemaColumnNameA, schemaColumnNameB, enriched, BuildSchemaFromTable(false, false, enriched, right, GetGridTable()));

                if (schemaColumnNameA != null && item != null)
                {
                    // A matched row takes the item's left display name and its Dynamic and lookup
                    // settings, and keeps every other value from the snapshot, including its right
                    // name and type.
                    GetGridTable().Rows.Add(new object[] {
                            item.ColumnDisplayNameA,
                            row[DataMapHeader.DataTableHeaderUnique],
                            row[DataMapHeader.DataTableHeaderDataType],
                            row[DataMapHeader.DataTableHeaderLength],
                            row[DataMapHeader.DataTableHeaderAllowNull],
                            row[DataMapHeader.DataTableHeaderRightColumn],
                            row[DataMapHeader.DataTableHeaderIgnore],
                            row[DataMapHeader.DataTableHeaderReadOnly],
                            item.Dynamic,
                            item.Lookup,
                            item.LookupName,
                            item.LookupColumnName, 
                            row[DataMapHeader.DataTableHeaderCompareMode],
                            row[DataMapHeader.DataTableHeaderTriggerUpdate]
                    });
                    continue;
                }
                
                // With no match, the left name is set to the empty-text marker, but the row and
                // its right mapping stay.
                GetGridTable().Rows.Add(new object[] {
                    DataMapHeader.DataTableColumnEmptyText,
                    row[DataMapHeader.DataTableHeaderUnique],
                    row[DataMapHeader.DataTableHeaderDataType],
                    row[DataMapHeader.DataTableHeaderLength],
                    row[DataMapHeader.DataTableHeaderAllowNull],
                    row[DataMapHeader.DataTableHeaderRightColumn],
                    row[DataMapHeader.DataTableHeaderIgnore],
                    row[DataMapHeader.DataTableHeaderReadOnly],
                    row[DataMapHeader.DataTableHeaderDynamicColumn],
                    row[DataMapHeader.DataTableHeaderLookupColumn],
                    row[DataMapHeader.DataTableHeaderLookupColumnName],
                    row[DataMapHeader.DataTableHeaderLookupColumnNameKey],
                    row[DataMapHeader.DataTableHeaderCompareMode],
                    row[DataMapHeader.DataTableHeaderTriggerUpdate]
                });
            }

            left = enriched;
            SetColumnHeaders(GetGridTable(), GetGrid(), enriched, null);
            return;
        }

        //Right Side Grid:
        foreach (DataRow row in mappedCopy.Rows)
        {
            // Mirror of the left-side loop: the right name, or the left name when the right is
            // empty, is matched against enriched.
            string schemaColumnNameA = row[DataMapHeader.DataTableHeaderRightColumn] as string;
            string schemaColumnNameB = row[DataMapHeader.DataTableHeaderDataType] as string;

            if (schemaColumnNameA == DataMapHeader.DataTableColumnEmptyText)
                schemaColumnNameA = row[DataMapHeader.DataTableHeaderLeftColumn] as string;

            var item = schemaColumnNameA == null ? null : FindSchemaItem(schemaColumnNameA, schemaColumnNameB, enriched, BuildSchemaFromTable(false, false, left, enriched, GetGridTable()));

            if (schemaColumnNameA != null && item != null)
            {
                // A matched row takes the item's type, length, null and read-only settings, and
                // uses its display name as the new right name; the left name and the remaining
                // settings are kept.
                GetGridTable().Rows.Add(new object[] {
                row[DataMapHeader.DataTableHeaderLeftColumn],
                row[DataMapHeader.DataTableHeaderUnique],
                item.DataType,
                item.Length,
                item.AllowNull,
                item.ColumnDisplayNameA,
                row[DataMapHeader.DataTableHeaderIgnore],
                item.ReadOnly,
                row[DataMapHeader.DataTableHeaderDynamicColumn],
                row[DataMapHeader.DataTableHeaderLookupColumn],
                row[DataMapHeader.DataTableHeaderLookupColumnName],
                row[DataMapHeader.DataTableHeaderLookupColumnNameKey],
                row[DataMapHeader.DataTableHeaderCompareMode],
                row[DataMapHeader.DataTableHeaderTriggerUpdate]
            });
                continue;
            }

            // An unmatched row keeps everything except the right name, which is set to the
            // empty-text marker.
            GetGridTable().Rows.Add(new object[] {
                row[DataMapHeader.DataTableHeaderLeftColumn],
                row[DataMapHeader.DataTableHeaderUnique],
                row[DataMapHeader.DataTableHeaderDataType],
                row[DataMapHeader.DataTableHeaderLength],
                row[DataMapHeader.DataTableHeaderAllowNull],
                DataMapHeader.DataTableColumnEmptyText,
                row[DataMapHeader.DataTableHeaderIgnore],
                row[DataMapHeader.DataTableHeaderReadOnly],
                row[DataMapHeader.DataTableHeaderDynamicColumn],
                row[DataMapHeader.DataTableHeaderLookupColumn],
                row[DataMapHeader.DataTableHeaderLookupColumnName],
                row[DataMapHeader.DataTableHeaderLookupColumnNameKey],
                row[DataMapHeader.DataTableHeaderCompareMode],
                row[DataMapHeader.DataTableHeaderTriggerUpdate]
            });
        }

        right = enriched;
        SetColumnHeaders(GetGridTable(), GetGrid(), null, enriched);
    }

    /// <summary>
    /// Snapshot of the current rows in a new ItemTable, so ImportSchema can clear the bound table
    /// and rebuild it while iterating over the copy. ItemArray yields a fresh array for each row,
    /// so later edits to the bound table do not reach the snapshot.
    /// </summary>
    private ItemTable DataMapTableCopy()
    {
        var copy = new ItemTable();

        foreach (DataRow row in GetGridTable().Rows)
        {
            copy.Rows.Add(row.ItemArray);
        }

        return copy;
    }

    /// <summary>
    /// Configures the grid columns after the table changes. Settings columns are hidden, and the
    /// two name columns get headers and a DPI-scaled width. When the matching schema is given, a
    /// name column is replaced by a combo listing the empty-text marker plus that schema's display
    /// names. The data-type column is replaced on every call, each column is made not sortable, and
    /// users may delete rows but not add them.
    /// </summary>
    private void SetColumnHeaders(DataTable dataSource, DataGridView dataGrid, DataSchema leftSchema, DataSchema rightSchema)
    {

        // Base width of 150 at 96 DPI, scaled by DeviceDpi / 96; for example, the factor is 1.25
        // at 120 DPI.
        int width = DpiScaler.ScaleInt(150, this.DeviceDpi / 96.0F);

        // ColumnCount is re-read on each pass. Replacing a column inserts one and removes one, so
        // the count and the indices of later columns stay the same.
        for (int itemCount = 0; itemCount < dataGrid.ColumnCount; itemCount++)
        {
            string columnName = dataGrid.Columns[itemCount].Name;

            if (columnName != null)
            {
                switch (columnName)
                {
                    case DataMapHeader.DataTableHeaderIgnore:
                    case DataMapHeader.DataTableHeaderLength:
                    case DataMapHeader.DataTableHeaderReadOnly:
                    case DataMapHeader.DataTableHeaderDynamicColumn:
                    case DataMapHeader.DataTableHeaderLookupColumn:
                    case DataMapHeader.DataTableHeaderLookupColumnName:
                    case DataMapHeader.DataTableHeaderLookupColumnNameKey:
                    case DataMapHeader.DataTableHeaderCompareMode:
                    case DataMapHeader.DataTableHeaderTriggerUpdate:
                        // Hide Known Columns
                        dataGrid.Columns[itemCount].Visible = false;
                        break;
                    case DataMapHeader.DataTableHeaderLeftColumn:

                        dataGrid.Columns[itemCount].HeaderText = DataMapHeader.DataTableHeaderLeftColumn;
                        dataGrid.Columns[itemCount].Width = width;

                        if (leftSchema != null)
                        {
                            // The combo column binds to the table column at the same index, which
                            // assumes that grid column i shows table column i.
                            DataGridViewComboBoxColumn leftColumn = new DataGridViewComboBoxColumn
                            {
                                DataPropertyName = dataSource.Columns[itemCount].ColumnName,
                                HeaderText = DataMapHeader.DataTableHeaderLeftColumn,
                                Name = DataMapHeader.DataTableHeaderLeftColumn
                            };
                            leftColumn.Items.Clear();
                            // The empty-text marker comes first, so a row can be left unmapped on
                            // this side.
                            leftColumn.Items.Add(DataMapHeader.DataTableColumnEmptyText);

                            foreach (DataSchemaItem dataSchemaItem in leftSchema.Map)
                            {
                                leftColumn.Items.Add(dataSchemaItem.ColumnDisplayNameA);
                            }

                            // Inserting at itemCount pushes the old column to itemCount + 1, which
                            // is removed next, so the new column takes the old position.
                            dataGrid.Columns.Insert(itemCount, leftColumn);

                            //Remove old column
                            dataGrid.Columns.RemoveAt(itemCount + 1);
                            dataGrid.Columns[itemCount].Width = width;
                        }

                        break;
                    case DataMapHeader.DataTableHeaderRightColumn:

                        // The right header shows the header constant with each 'B' replaced by
                        // 'A', while the column's Name keeps the constant, which is what the
                        // switch matches on.
                        dataGrid.Columns[itemCount].HeaderText = DataMapHeader.DataTableHeaderRightColumn.Replace("B",
                            "A");
                        dataGrid.Columns[itemCount].Width = width;

                        if (rightSchema != null)
                        {
                            DataGridViewComboBoxColumn rightColumn = new DataGridViewComboBoxColumn
                            {
                                DataPropertyName = dataSource.Columns[itemCount].ColumnName,
                                HeaderText = DataMapHeader.DataTableHeaderRightColumn.Replace("B", "A"),
                                Name = DataMapHeader.DataTableHeaderRightColumn
                            };
                            rightColumn.Items.Clear();
                            rightColumn.Items.Add(DataMapHeader.DataTableColumnEmptyText);

                            // The right combo lists the right schema's ColumnDisplayNameA values,
                            // the same field that BuildSchemaFromTable matches right cells
                            // against.
                            foreach (DataSchemaItem dataSchemaItem in rightSchema.Map)
                            {
                                rightColumn.Items.Add(dataSchemaItem.ColumnDisplayNameA);
                            }

                            dataGrid.Columns.Insert(itemCount, rightColumn);

                            //Remove old column
                            dataGrid.Columns.RemoveAt(itemCount + 1);
                            dataGrid.Columns[itemCount].Width = width;
                        }

                        break;
                    case DataMapHeader.DataTableHeaderDataType:

                        // The type column is rebuilt on each call regardless of the schemas,
                        // listing the empty-text marker and the DataTypeList entries as text.
                        DataGridViewComboBoxColumn typeColumn = new DataGridViewComboBoxColumn
                        {
                            DataPropertyName = dataSource.Columns[itemCount].ColumnName,
                            HeaderText = DataMapHeader.DataTableHeaderDataType,
                            Name = DataMapHeader.DataTableHeaderDataType
                        };
                        typeColumn.Items.Clear();
                        typeColumn.Items.Add(DataMapHeader.DataTableColumnEmptyText);

                        foreach (string dataType in
                            DataTypeList.GetDataTypeList())
                        {
                            typeColumn.Items.Add(dataType);
                        }

                        dataGrid.Columns.Insert(itemCount, typeColumn);

                        //Remove old column
                        dataGrid.Columns.RemoveAt(itemCount + 1);
                        dataGrid.Columns[itemCount].Width = width;

                        break;
                    default:

                        break;
                }
            }

            // Sorting stays off so grid rows keep the table's order, which the index-based row
            // access in the change handlers relies on.
            dataGrid.Columns[itemCount].SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        dataGrid.AllowUserToAddRows = false;
        dataGrid.AllowUserToDeleteRows = true;
    }

    /// <summary>
    /// Returns the mapping as the editor holds it: only rows whose names on both sides resolve in
    /// left and right, with no fallback to raw cell text.
    /// </summary>
    public DataSchema GetCurrentSchema()
    {
        return GetSchemaFiltered(false);
    }

    /// <summary>
    /// With writeDefaultMemberInfo true, rows with an empty side are also kept, as long as the
    /// built item has a ColumnName.
    /// </summary>
    public DataSchema GetSchemaFiltered(bool writeDefaultMemberInfo)
    {
        return BuildSchema(writeDefaultMemberInfo, false, left, right);
    }

    public DataSchema BuildSchema(bool writeDefaultMemberInfo, bool allownull, DataSchema sa, DataSchema sb)
    {
        return BuildSchemaFromTable(writeDefaultMemberInfo, allownull, sa, sb, GetGridTable());
    }

    /// <summary>
    /// Turns table rows into a DataSchema. A row without errors is kept only if both name cells
    /// differ from the empty-text marker, unless writeDefaultMemberInfo is set. Names are resolved
    /// against sa and sb by display name, ignoring case. For example, a left cell 'id' with sa
    /// holding display name 'ID' and real name 'CUST_ID' passes 'CUST_ID' as columnA and 'ID' as
    /// the display name.
    /// </summary>
    public DataSchema BuildSchemaFromTable(bool writeDefaultMemberInfo, bool allownull, DataSchema sa, DataSchema sb, DataTable tablemap)
    {
        // Three schema flags are copied from the current values of the SyncSettings instance on
        // each call.
        DataSchema schema_map = new DataSchema { EmptyStringAndNullAreEqual = SyncSettings.GetInstance().GetDryRun(), DuplicateKeyMode = SyncSettings.GetInstance().GetDuplicateKeyMode(), IgnoreCase = SyncSettings.GetInstance().GetAutoStart() };

        if (tablemap != null)
            foreach (DataRow row in tablemap.Rows)
            {
                // Rows flagged with errors are left out of the result.
                if (!row.HasErrors)
                {
                    if (writeDefaultMemberInfo || row[DataMapHeader.DataTableHeaderLeftColumn].ToString() != DataMapHeader.DataTableColumnEmptyText)
                    {
                        if (writeDefaultMemberInfo || row[DataMapHeader.DataTableHeaderRightColumn].ToString() != DataMapHeader.DataTableColumnEmptyText)
                        {
                            string columnA = null;
                            string columnB = null;
                            string columnDisplayNameA = null;
                            string columnDisplayNameB = null;

                            if (sa != null)
                            {
                                // When no sa item carries the left cell's name, columnA stays
                                // null, which keeps the row out of the filtered result below.
                                var item = sa.Map.Find(saItem => saItem.ColumnDisplayNameA.Equals(row[DataMapHeader.DataTableHeaderLeftColumn].ToString(), StringComparison.OrdinalIgnoreCase));
                                if (item != null)
                                {
                                    columnA = item.ColumnNameA;
                                    columnDisplayNameA = item.ColumnDisplayNameA;
                                }
                            }
                            else if (allownull)
                            {
                                // Without sa, the raw left cell text stands in for both the real
                                // and display name, but only when allownull is true.
                                columnA = row[DataMapHeader.DataTableHeaderLeftColumn].ToString();
                                columnDisplayNameA = row[DataMapHeader.DataTableHeaderLeftColumn].ToString();
                            }

                            if (sb != null)
                            {
                                var item = sb.Map.Find(sbitem => sbitem.ColumnDisplayNameA.Equals(row[DataMapHeader.DataTableHeaderRightColumn].ToString(), StringComparison.OrdinalIgnoreCase));
                                if (item != null)
                                {
                                    // The right-hand real name and display name are both
                                    // taken from the item's A side, the field it was found by.
                                    columnB = item.ColumnNameA;
                                    columnDisplayNameB = item.ColumnDisplayNameA;
                                }
                            }
                            else if (allownull)
                            {
                                columnB = row[DataMapHeader.DataTableHeaderRightColumn].ToString();
                                columnDisplayNameB = row[DataMapHeader.DataTableHeaderRightColumn].ToString();
                            }


                            // The first argument falls back to the right real name when the left
                            // one did not resolve. Convert.ToBoolean and Convert.ToInt32 throw on
                            // DBNull, so the Unique, Ignore, AllowNull, Length, ReadOnly, Dynamic,
                            // Lookup and TriggerUpdate cells must hold values; the two lookup-name
                            // cells map DBNull to null.
                            DataSchemaItem item1 = new DataSchemaItem(columnA ?? columnB, columnA, columnB, DataTypeConverter.GetType(row[DataMapHeader.DataTableHeaderDataType].ToString()), Convert.ToBoolean(row[DataMapHeader.DataTableHeaderUnique], System.Globalization.CultureInfo.InvariantCulture), Convert.ToBoolean(row[DataMapHeader.DataTableHeaderIgnore], System.Globalization.CultureInfo.InvariantCulture), Convert.ToBoolean(row[DataMapHeader.DataTableHeaderAllowNull], System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(row[DataMapHeader.DataTableHeaderLength], System.Globalization.CultureInfo.InvariantCulture))
                            {
                                ReadOnly = Convert.ToBoolean(row[DataMapHeader.DataTableHeaderReadOnly], System.Globalization.CultureInfo.InvariantCulture),
                                Dynamic = Convert.ToBoolean(row[DataMapHeader.DataTableHeaderDynamicColumn], System.Globalization.CultureInfo.InvariantCulture),
                                Lookup = Convert.ToBoolean(row[DataMapHeader.DataTableHeaderLookupColumn], System.Globalization.CultureInfo.InvariantCulture),
                                LookupName = row[DataMapHeader.DataTableHeaderLookupColumnName] == DBNull.Value ? null : row[DataMapHeader.DataTableHeaderLookupColumnName].ToString(),
                                LookupColumnName = row[DataMapHeader.DataTableHeaderLookupColumnNameKey] == DBNull.Value ? null : row[DataMapHeader.DataTableHeaderLookupColumnNameKey].ToString(),
                                ColumnDisplayNameA = columnDisplayNameA,
                                ColumnDisplayNameB = columnDisplayNameB
                            };

                            // CompareMode text is parsed into DataSchemaCompareMode, ignoring
                            // case. DBNull keeps the item's own Mode, and text that names no
                            // member makes Enum.Parse throw.
                            if (row[DataMapHeader.DataTableHeaderCompareMode] != DBNull.Value)
                                item1.Mode = (DataSchemaCompareMode)Enum.Parse(typeof(DataSchemaCompareMode), row[DataMapHeader.DataTableHeaderCompareMode].ToString(), true);

                            // TriggerUpdate may hold an Int32 written by the property grid; any
                            // non-zero number converts to true.
                            item1.TriggerUpdate = Convert.ToBoolean(row[DataMapHeader.DataTableHeaderTriggerUpdate],
                                System.Globalization.CultureInfo.InvariantCulture);

                            // With writeDefaultMemberInfo the item only needs a ColumnName;
                            // otherwise both real names must be set and differ from the empty-text
                            // marker.
                            if (writeDefaultMemberInfo)
                            {
                                if (item1.ColumnName != null)
                                    schema_map.Map.Add(item1);
                            }
                            else if (item1.ColumnNameA != DataMapHeader.DataTableColumnEmptyText && item1.ColumnNameA != null && item1.ColumnNameB != DataMapHeader.DataTableColumnEmptyText && item1.ColumnNameB != null)
                            {
                                schema_map.Map.Add(item1);
                            }
                        }
                    }
                }
            }

        return schema_map;
    }

    /// <summary>
    /// Adds or links a left-side item. A row whose left cell already equals its display name ends
    /// the call, and a row with an empty left whose right name matches it, ignoring case, gets that
    /// left name filled in. Otherwise a new row is added. It uses the item's own ColumnDisplayNameB
    /// when right has an item whose ColumnDisplayNameB equals the item's ColumnNameA, then a
    /// FindSchemaItem candidate, then null.
    /// </summary>
    public void AddSourceItem(DataSchemaItem item)
    {
        foreach (DataRow row in GetGridTable().Rows)
        {
            // Equals on the boxed cell compares case-sensitively, while the next test ignores
            // case.
            if (row[DataMapHeader.DataTableHeaderLeftColumn].Equals(item.ColumnDisplayNameA))
            {
                return;
            }
                
            if (row[DataMapHeader.DataTableHeaderLeftColumn].ToString() == DataMapHeader.DataTableColumnEmptyText && row[DataMapHeader.DataTableHeaderRightColumn].ToString().Equals(item.ColumnDisplayNameA, StringComparison.OrdinalIgnoreCase))
            {
                row[DataMapHeader.DataTableHeaderLeftColumn] = item.ColumnDisplayNameA;
                return;
            }
        }

        if (HasColumns(item.ColumnNameA))
        {
            GetGridTable().Rows.Add(new object[] { item.ColumnDisplayNameA, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly, item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate });
        }
        else
        {
            // The type is passed as Type.ToString(), its full name, and items already in the
            // current mapping are excluded from the search.
            var targetItem = FindSchemaItem(item.ColumnDisplayNameA, item.DataType.ToString(), right);

            if (targetItem != null)
            {
                // FindBestType keeps the item's type unless that type is string and the target's
                // type is not.
                GetGridTable().Rows.Add(new object[] { item.ColumnDisplayNameA, item.Unique, FindBestType(item.DataType, targetItem.DataType), item.Length, item.AllowNull, targetItem.ColumnDisplayNameB, false, item.ReadOnly, item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate });
            }
            else
            {
                // With no candidate, the right cell is set to null rather than to the empty-text
                // marker.
                GetGridTable().Rows.Add(new object[] { item.ColumnDisplayNameA, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, null, false, item.ReadOnly, item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate });
            }
        }
    }

    /// <summary>
    /// Mirror of AddSourceItem for the right side, keyed on the item's ColumnDisplayNameB. An
    /// existing exact right match ends the call, a row with an empty right and a matching left name
    /// (ignoring case) is completed, and otherwise a row is added. The HasColumnsB check looks in
    /// left for a ColumnDisplayNameA equal to the item's ColumnNameB.
    /// </summary>
    public void AddTargetItem(DataSchemaItem item)
    {
        foreach (DataRow row in GetGridTable().Rows)
        {
            if (row[DataMapHeader.DataTableHeaderRightColumn].Equals(item.ColumnDisplayNameB))
            {
                return;
            }
                
            if (row[DataMapHeader.DataTableHeaderRightColumn].ToString() == DataMapHeader.DataTableColumnEmptyText && row[DataMapHeader.DataTableHeaderLeftColumn].ToString().Equals(item.ColumnDisplayNameB, StringComparison.OrdinalIgnoreCase))
            {
                row[DataMapHeader.DataTableHeaderRightColumn] = item.ColumnDisplayNameB;
                return;
            }
        }

        if (HasColumnsB(item.ColumnNameB))
        {
            GetGridTable().Rows.Add(new object[] { item.ColumnDisplayNameA, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly, item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate });
            return;
        }

        // The search in left uses the item's ColumnDisplayNameA, and a hit supplies the new row's
        // left name.
        var targetItem = FindSchemaItem(item.ColumnDisplayNameA, item.DataType.ToString(), left);

        if (targetItem != null)
        {
            GetGridTable().Rows.Add(new object[] { targetItem.ColumnDisplayNameA, item.Unique, FindBestType(targetItem.DataType,item.DataType), item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly, item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate });
        }
        else
        {
            // With no candidate, the row is added with a null left cell.
            GetGridTable().Rows.Add(new object[] { null, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly, item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate });
        }
    }

    /// <summary>
    /// Removes the item from the left side of the grid. Each row whose left name equals the item's
    /// display name has its left set to the empty-text marker. The first such row that has no right
    /// mapping is deleted instead, and the loop ends there, so enumeration stops right after the
    /// collection changes.
    /// </summary>
    public void UnmapSourceItem(DataSchemaItem item)
    {
        foreach (DataRow row in GetGridTable().Rows)
        {
            if (row[DataMapHeader.DataTableHeaderLeftColumn].Equals(item.ColumnDisplayNameA))
            {
                if (row[DataMapHeader.DataTableHeaderRightColumn].ToString() == DataMapHeader.DataTableColumnEmptyText)
                {
                    GetGridTable().Rows.Remove(row);
                    return;
                }

                row[DataMapHeader.DataTableHeaderLeftColumn] = DataMapHeader.DataTableColumnEmptyText;
            }
        }
    }

    /// <summary>
    /// Right-side counterpart of UnmapSourceItem. Rows are matched by comparing the right cell with
    /// the item's ColumnDisplayNameA, and the first match with an empty left is deleted.
    /// </summary>
    public void UnmapTargetItem(DataSchemaItem item)
    {
        foreach (DataRow row in GetGridTable().Rows)
        {
            if (row[DataMapHeader.DataTableHeaderRightColumn].Equals(item.ColumnDisplayNameA))
            {
                if (row[DataMapHeader.DataTableHeaderLeftColumn].ToString() == DataMapHeader.DataTableColumnEmptyText)
                {
                    GetGridTable().Rows.Remove(row);
                    return;
                }

                row[DataMapHeader.DataTableHeaderRightColumn] = DataMapHeader.DataTableColumnEmptyText;
            }
        }
    }

    /// <summary>
    /// True when left has an item whose ColumnDisplayNameA equals the given name, compared
    /// case-sensitively; false when left is null.
    /// </summary>
    private bool HasColumnsB(string columnNameB)
    {
        return left != null && left.Map.Any(c => c.ColumnDisplayNameA.Equals(columnNameB));
    }

    /// <summary>
    /// True when right has an item whose ColumnDisplayNameB equals the given name, compared
    /// case-sensitively; false when right is null. The HasColumns(DataSchema) overload below only
    /// tests whether a schema has items.
    /// </summary>
    private bool HasColumns(string columnNameA)
    {
        return right != null && right.Map.Any(c => c.ColumnDisplayNameB.Equals(columnNameA));
    }

    /// <summary>
    /// Searches readerSchema while leaving out everything that the current mapping, as built by
    /// GetCurrentSchema, already uses.
    /// </summary>
    private DataSchemaItem FindSchemaItem(string columnA, string columnType, DataSchema readerSchema)
    {
        return FindSchemaItem(columnA, columnType, readerSchema, GetCurrentSchema());
    }

    /// <summary>
    /// Finds the best candidate in reader for the name columnA. Items whose display name appears as
    /// a left or right display name in ignore (exact and case-sensitive) are dropped first, so
    /// ignore must not be null. Four rules are then tried in order, and the first item matching a
    /// rule wins, so a looser rule is used only when every stricter one found nothing. A null
    /// reader returns null.
    /// </summary>
    private DataSchemaItem FindSchemaItem(string columnA, string columnType, DataSchema reader, DataSchema ignore)
    {
        // This rule compares names only and never checks the type.
        bool findByName(DataSchemaItem candidate) => string.Equals(candidate.ColumnDisplayNameA, columnA, StringComparison.OrdinalIgnoreCase);
        // Second rule: names are equal after StripSpecial, ignoring case. For example, 'Order No.'
        // matches 'ORDERNO' but not 'order_no', because the underscore is kept.
        bool findByMatchOnly(DataSchemaItem candidate) => string.Equals(StripSpecial(candidate.ColumnDisplayNameA), StripSpecial(columnA), StringComparison.OrdinalIgnoreCase);
        // Third rule: the candidate's stripped name contains the stripped columnA, and its
        // DataType equals the type resolved from columnType; for example, 'Id' as Int32 matches
        // 'CustomerId' as Int32. An empty stripped columnA is contained in every name, so the
        // first candidate of that type wins.
        bool findByAnyContainsType(DataSchemaItem candidate) => StripSpecial(candidate.ColumnDisplayNameA).ToLower().Contains(StripSpecial(columnA).ToLower()) && candidate.DataType == DataTypeConverter.GetType(columnType);
        // Fourth rule reverses the containment: columnA contains the candidate's name, so
        // 'CustomerId' matches a candidate 'Id', again only when the types are equal.
        bool findByTypeContainsAny(DataSchemaItem candidate) => StripSpecial(columnA).ToLower().Contains(StripSpecial(candidate.ColumnDisplayNameA).ToLower()) && candidate.DataType == DataTypeConverter.GetType(columnType);

        if (reader != null)
        {
            // A new schema collects the candidates, so the filtering leaves reader's own map
            // unchanged.
            var schema = new DataSchema();

            foreach (var item in reader.Map)
            {
                if (ignore.Map.Find(s => (string.Equals(s.ColumnDisplayNameA, item.ColumnDisplayNameA) || string.Equals(s.ColumnDisplayNameB, item.ColumnDisplayNameA))) == null) // Skip stuff already mapped
                {
                    schema.Map.Add(item);
                }
            }

            var column = schema.Map.Find(findByName);
            if (column != null)
                return column;

            column = schema.Map.Find(findByMatchOnly);
            if (column != null)
                return column;

            column = schema.Map.Find(findByAnyContainsType);
            if (column != null)
                return column;

            column = schema.Map.Find(findByTypeContainsAny);
            if (column != null)
                return column;
        }

        return null;
    }

    /// <summary>
    /// Keeps only ASCII letters, digits, the underscore and the six letters ÆØÅæøå, dropping
    /// spaces, punctuation and any other letters. For example, 'Post-Code (2)' becomes 'PostCode2'.
    /// </summary>
    private static string StripSpecial(string input)
    {
        string str = string.Empty;
        string columnName = input;

        foreach (char c in columnName)
        {
            if ("abcdefghijklmnopqrstuvwxyz1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅæøå_".IndexOf(c) > -1)
                str += c.ToString();
        }

        return str;
    }

    /// <summary>
    /// Prefers typeB only when typeA is string and typeB is not: (String, Int32) gives Int32, while
    /// (Int32, String) and (String, String) give typeA.
    /// </summary>
    private Type FindBestType(Type typeA, Type typeB)
    {
        if (typeA == typeof(string) && typeB != typeof(string)) //if we found a datatype but not a string type
            return typeB;

        return typeA;
    }

    /// <summary>
    /// Asks the grid control to commit its pending edits; the null check skips the call when the
    /// control field is null.
    /// </summary>
    public void RefreshGrid()
    {
        _data_table_grid?.CommitEdits();
    }


    /// <summary>
    /// True when schema is non-null and CollectionHelpers.ListHasItems reports items in its Map.
    /// ImportSchema applies this to right to choose between building rows for one side and
    /// re-matching every row.
    /// </summary>
    private bool HasColumns(DataSchema schema)
    {
        return schema != null && CollectionHelpers.ListHasItems(schema.Map);
    }

    /// <summary>
    /// Disposes the component container, when one exists, before the base class disposes the
    /// control and its children.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion
}
