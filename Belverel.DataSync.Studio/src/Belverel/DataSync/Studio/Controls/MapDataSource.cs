/*
 * Hosts a two-pane editor for a column map between a source side (A) and a destination side (B):
 * the top grid lists one row per mapping, and the bottom property grid edits the hidden per-row
 * settings of the selected rows. The grid is bound to a DataMapDataTable, and rows are built
 * positionally in the order Source Column, Key Column, Data Type, Length, Allow Null, Dest Column,
 * Ignore, ReadOnly, Dynamic, Lookup, LookupName, LookupColumnName, Mode, TriggerUpdate. LoadMap
 * and UpdateMapDatasource fill the table from schemas and store them in SourceDataSchema and
 * DestDataSchema, then FormatGrid turns the name and type columns into drop-downs. GetDataSchema
 * turns the rows back into a DataSchema, and MatchColumn uses that result to skip columns that are
 * already mapped. Grid and property edits raise MapChanged.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Classes;
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;
using System.Drawing;

namespace Belverel.DataSync.Studio.Controls
{
    internal partial class MapDataSource : UserControl
    {
        /// <summary>
        /// Marks a side of a row that has no column assigned. It is the first item of every
        /// drop-down and is the value GetDataSchema filters on when unmapped rows are excluded.
        /// </summary>
        private const string NOT_SET = "<NONE>";
        /// <summary>
        /// Holds the first horizontal scale factor seen by ScaleControl; -1 means none has been
        /// recorded yet.
        /// </summary>
        float scaleX = -1;

        /// <summary>
        /// Schema of side A, set by LoadMap and UpdateMapDatasource. Its items carry their own
        /// names in the A fields, which is why lookups against it use ColumnDisplayNameA.
        /// </summary>
        private DataSchema SourceDataSchema;
        /// <summary>
        /// Schema of side B, set by LoadMap and UpdateMapDatasource. Its items also carry their
        /// names in the A fields, which FormatGrid and GetDataSchema match against Dest Column.
        /// </summary>
        private DataSchema DestDataSchema;

        public event EventHandler MapChanged;
        public event EventHandler PreviewSource;
        public event EventHandler PreviewDestination;
        public event EventHandler SQLTool;

        public DataGridView DataGrid { get { return navDataGrid1.DataGrid; } }

        /// <summary>
        /// Is null whenever the grid is bound to something other than a DataTable, so callers that
        /// index Rows rely on SetUp having bound the default table.
        /// </summary>
        public DataTable DataTable { get { return DataGrid.DataSource as DataTable; } }

        public PropertyGrid PropertyGrid { get { return propertyGrid1; } }

        public MapDataSource()
        {
            InitializeComponent();
            // SetUp must run after InitializeComponent, because it reaches the grid through
            // navDataGrid1.
            SetUp();
        }

        /// <summary>
        /// Binds an empty map table and wires the grid, property-grid and navigation handlers. Each
        /// call replaces the bound table with a new empty one and attaches the handlers again.
        /// </summary>
        public void SetUp()
        {
            UIFontHelper.SetFont(this);
            DataGrid.DataSource = GetDefaultDataTable();
            DataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DataGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;

            DataGrid.MouseUp += new MouseEventHandler(DataGrid_MouseUp);
            DataGrid.SelectionChanged += new EventHandler(DataGrid_SelectionChanged);
            DataGrid.CellValueChanged += new DataGridViewCellEventHandler(DataGrid_CellValueChanged);
            DataGrid.DataError += new DataGridViewDataErrorEventHandler(DataGrid_DataError);
            // Deleting a row in the grid removes the mapping, so it is reported as a map change in
            // the same way as a cell edit.
            DataGrid.UserDeletedRow += (sender, args) => { MapChanged?.Invoke(this, EventArgs.Empty); };
            
            PropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(PropertyGrid_PropertyValueChanged);
            PropertyGrid.LineColor = Color.WhiteSmoke;

            navDataGrid1.CommandBarCommand += new EventHandler<BarCommandLinkEventArgs>(navDataGrid1_CommandBarCommand);
            navDataGrid1.MapChanged += (sender, args) => { MapChanged?.Invoke(this, EventArgs.Empty); };
        }

        /// <summary>
        /// Makes a single left click on a cell enter edit mode straight away, so a drop-down cell
        /// opens without a second click.
        /// </summary>
        void DataGrid_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DataGridView.HitTestInfo hittest = DataGrid.HitTest(e.X, e.Y);
                if (hittest != null && hittest.Type == DataGridViewHitTestType.Cell)
                {
                    // Header cells report index -1, so this guard keeps the indexer below from
                    // going out of range.
                    if (hittest.RowIndex > -1 && hittest.ColumnIndex > -1)
                    {
                        DataGridViewCell c = DataGrid.Rows[hittest.RowIndex].Cells[hittest.ColumnIndex];
                        if (c != null)
                        {
                            DataGrid.CurrentCell = c;
                            // Passing true selects all of the cell's content when editing begins.
                            DataGrid.BeginEdit(true);
                        }    
                    }
                }
            }
        }

        /// <summary>
        /// Records only the first width factor, so later rescaling leaves scaleX unchanged, and
        /// FormatGrid sizes new columns from that first value.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            if(scaleX == -1)
            {
                scaleX = factor.Width;
            }

            base.ScaleControl(factor, specified);
        }

        /// <summary>
        /// Forwards navigation bar commands to the matching public event; any other command name is
        /// ignored.
        /// </summary>
        void navDataGrid1_CommandBarCommand(object sender, BarCommandLinkEventArgs e)
        {
            switch (e.Command.FullName)
            {
                case "Navigation.PreviewA":
                    PreviewSource?.Invoke(this, EventArgs.Empty);
                    break;
                case "Navigation.PreviewB":
                    PreviewDestination?.Invoke(this, EventArgs.Empty);
                    break;
                // The delete command is reported only as a map change, not as a separate event.
                case "Navigation.Delete":
                    MapChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case "Navigation.SQLTool":
                    SQLTool?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// After any cell edit, copies the Dynamic and Lookup settings of the row's chosen source
        /// column from the side A schema. For example, choosing a source column whose schema item
        /// has Lookup set fills the row's four lookup cells from that item. If no schema is loaded
        /// or the name is not found, the cells are left as they are.
        /// </summary>
        private void DataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (SourceDataSchema != null)
            {
                var column = SourceDataSchema.Map.Find(c => c.ColumnDisplayNameA == DataTable.Rows[e.RowIndex]["Source Column"] as string);
                if (column != null)
                {
                    DataTable.Rows[e.RowIndex]["Dynamic"] = column.Dynamic;
                    DataTable.Rows[e.RowIndex]["Lookup"] = column.Lookup;
                    DataTable.Rows[e.RowIndex]["LookupName"] = column.LookupName;
                    DataTable.Rows[e.RowIndex]["LookupColumnName"] = column.LookupColumnName;
                }
            }

            MapChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the grid from throwing when a cell raises an ArgumentException, such as a value
        /// missing from a drop-down column's item list, so the cell keeps its value silently. Other
        /// exceptions are still thrown.
        /// </summary>
        private void DataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Exception is System.ArgumentException)
            {
                e.ThrowException = false;
            }
        }

        /// <summary>
        /// Writes the edited property onto every selected row, not only the row shown in the
        /// property grid. For example, with three rows selected, setting Ignore to true writes true
        /// into the Ignore cell of all three.
        /// </summary>
        private void PropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            object value = e.ChangedItem.Value;
            // The currency manager's list gives the DataRowView for each grid row, so the values
            // land in the bound table rather than only in the grid.
            CurrencyManager currencyManager = (CurrencyManager)DataGrid.BindingContext[DataTable];

            DataGrid.BeginEdit(false);
            
            // Grid row i is read as list item i. FormatGrid turns off sorting and the new-row
            // placeholder, which keeps the two in the same order.
            for (int i = 0; i < DataGrid.Rows.Count; i++)
            {
                DataGridViewRow row = DataGrid.Rows[i];
                if (RowSelected(row))
                {
                    DataRowView view = (DataRowView)currencyManager.List[i];
                    // Only these five properties are copied. A change to any other property leaves
                    // the rows as they are, but MapChanged is still raised.
                    switch (e.ChangedItem.PropertyDescriptor.Name)
                    {
                        case "ReadOnly":
                            if (view != null) view["ReadOnly"] = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                            break;
                        case "Ignore":
                            if (view != null) view["Ignore"] = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                            break;
                        case "Length":
                            if (view != null) view["Length"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;
                        case "Mode":
                            if (view != null) view["Mode"] = value.ToString();
                            break;
                        case "TriggerUpdate":
                            if (view != null) view["TriggerUpdate"] = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            DataGrid.EndEdit();
            MapChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Treats a row as selected when the row itself is selected or when any one of its cells
        /// is, so cell-mode selection also counts.
        /// </summary>
        private bool RowSelected(DataGridViewRow row)
        {
            if (row != null)
            {
                if (row.Selected) return true;
                foreach (object o in row.Cells)
                {
                    if (((DataGridViewCell)o).Selected) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the current cell's row in the property grid, wrapped in MapDataSourceRowInfo. An
        /// empty table, no current cell or any exception clears the property grid instead.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (DataGrid != null && DataTable != null)
                {
                    if (DataTable.Rows.Count > 0 && DataGrid.CurrentCell != null && DataGrid.CurrentCell.RowIndex != -1)
                    {
                        MapDataSourceRowInfo rinfo = new MapDataSourceRowInfo(DataGrid.Rows[DataGrid.CurrentCell.RowIndex]);
                        PropertyGrid.SelectedObject = rinfo;
                    }
                    else
                    {
                        PropertyGrid.SelectedObject = null;
                    }
                }
            }
            catch
            {
                PropertyGrid.SelectedObject = null;
            }
        }

        #region Source Map Data Table

        /// <summary>
        /// The default table defines the column names and order that every positional Rows.Add in
        /// this class relies on.
        /// </summary>
        private DataTable GetDefaultDataTable()
        {
            return new DataMapDataTable();
        }

        #endregion Source Map Data Table

        /// <summary>
        /// Loads a saved map. Passing all nulls clears the rows and returns before the stored
        /// schemas are touched. Otherwise both schemas are stored even when null, and the rows are
        /// replaced only when the map has at least one item, so a null or empty map keeps the
        /// current rows.
        /// </summary>
        public void LoadMap(IDataSourceReader source, DataSchema sourceSchema, IDataSourceReader dest, DataSchema destSchema, DataSchema map)
        {
            //Clear out the MapDataTable if all nulls are supplied
            if (source == null && sourceSchema == null && dest == null && destSchema == null && map == null)
            {
                DataTable.Rows.Clear();
                FormatGrid(DataTable, this.DataGrid, sourceSchema, destSchema);
                return;
            }

            SourceDataSchema = sourceSchema;
            DestDataSchema = destSchema;

            if (map != null && map.Map.Count > 0)
            {
                DataTable.Rows.Clear();
                foreach (DataSchemaItem p in map.Map)
                {
                    // Saved items already hold both names, with ColumnDisplayNameB going into Dest
                    // Column, so no matching is done here.
                    DataTable.Rows.Add(
                        p.ColumnDisplayNameA, p.Unique, p.DataType.FullName, p.Length, p.AllowNull, p.ColumnDisplayNameB,
                        p.Ignore, p.ReadOnly, p.Dynamic, p.Lookup, p.LookupName, p.LookupColumnName, p.Mode, p.TriggerUpdate);
                }
            }

            FormatGrid(DataTable, this.DataGrid, SourceDataSchema, DestDataSchema);
        }

        /// <summary>
        /// Rebuilds the rows after one side's reader or schema changes; reader.Side picks the side
        /// being replaced. The first branch runs while either side is still missing, and the else
        /// branch re-matches every existing row against the new schema. In every path the schema is
        /// stored and the grid is formatted only for the side that changed.
        /// </summary>
        public void UpdateMapDatasource(IDataSourceReader reader, DataSchema schema)
        {
            if (SourceDataSchema == null || !IsValid(DestDataSchema))
            {
                // Side A is replacing the source. With no usable destination the rows come
                // straight from the reader's default map. With a destination, each row's target
                // column is matched against the new source.
                if (reader.Side == DataSchemaSide.A)
                {
                    if (!IsValid(DestDataSchema))
                    {
                        DataTable.Clear();

                        if (DataTable.Rows.Count == 0)
                        {
                            // New source rows start with Dest Column set to NOT_SET. The reader's
                            // default map is added first and then the schema's dynamic columns.
                            foreach (DataSchemaItem p in reader.GetDefaultMap().Map)
                            {
                                DataTable.Rows.Add(
                                    p.ColumnDisplayNameA, p.Unique, p.DataType.FullName, p.Length, p.AllowNull, NOT_SET, p.Ignore, p.ReadOnly,
                                    p.Dynamic, p.Lookup, p.LookupName, p.LookupColumnName, p.Mode, p.TriggerUpdate);
                            }

                            foreach (DataSchemaItem p in schema.GetDynamicColumns())
                            {
                                DataTable.Rows.Add(
                                    p.ColumnDisplayNameA, p.Unique, p.DataType.FullName, p.Length, p.AllowNull, NOT_SET, p.Ignore, p.ReadOnly,
                                    p.Dynamic, p.Lookup, p.LookupName, p.LookupColumnName, p.Mode, p.TriggerUpdate);
                            }
                        }
                    }
                    else
                    {
                        // Here DestDataSchema is valid, which means SourceDataSchema was null. The
                        // old rows are copied before the table is cleared so they can be replayed.
                        DataMapDataTable dt = BackupExistingMap();

                        DataTable.Clear();
                        foreach (DataRow p in dt.Rows)
                        {
                            string dest_column = p["Dest Column"] as string;
                            string data_type = p["Data Type"] as string;

                            // The row's target name is matched against the new source schema. Rows
                            // with no target name or no match are dropped, not kept as unmapped.
                            var column = MatchColumn(dest_column, data_type, schema, GetDataSchema(false, false, schema, DestDataSchema, DataTable));

                            if (dest_column != null && column != null)
                            {
                                DataTable.Rows.Add(
                                    column.ColumnDisplayNameA, p["Key Column"], column.DataType, column.Length, column.AllowNull, dest_column, p["Ignore"],
                                    column.ReadOnly, p["Dynamic"], p["Lookup"], p["LookupName"], p["LookupColumnName"], p["Mode"], p["TriggerUpdate"]);
                            }
                        }
                    }

                    SourceDataSchema = schema;

                    // A null destination is passed, so FormatGrid leaves the target column as it
                    // is and rebuilds only the source drop-down.
                    FormatGrid(DataTable, DataGrid, schema, null);
                }
                else
                {
                    // Side B is replacing the destination. With no source, default rows are added
                    // only when the table is empty, so rows that already exist are kept unchanged.
                    if (SourceDataSchema == null)
                    {
                        if (DataTable.Rows.Count == 0)
                        {
                            foreach (DataSchemaItem p in reader.GetDefaultMap().Map)
                            {
                                // Destination rows put the reader's column name into Dest Column
                                // and NOT_SET into Source Column.
                                DataTable.Rows.Add(
                                    NOT_SET, p.Unique, p.DataType.FullName, p.Length, p.AllowNull, p.ColumnDisplayNameA, p.Ignore, p.ReadOnly,
                                    p.Dynamic, p.Lookup, p.LookupName, p.LookupColumnName, p.Mode, p.TriggerUpdate);
                            }

                            foreach (DataSchemaItem p in schema.GetDynamicColumns())
                            {
                                DataTable.Rows.Add(
                                    NOT_SET, p.Unique, p.DataType.FullName, p.Length, p.AllowNull, p.ColumnDisplayNameA, p.Ignore, p.ReadOnly,
                                    p.Dynamic, p.Lookup, p.LookupName, p.LookupColumnName, p.Mode, p.TriggerUpdate);
                            }
                        }
                    }
                    else
                    {
                        // The source is set but the destination is missing or empty. Each row's
                        // source name is matched against the new destination schema.
                        DataMapDataTable dt = BackupExistingMap();
                        DataTable.Clear();
                        foreach (DataRow p in dt.Rows)
                        {
                            string source_column = p["Source Column"] as string;
                            string data_type = p["Data Type"] as string;

                            var column = MatchColumn(source_column, data_type, schema, GetDataSchema(false, false, SourceDataSchema, schema, DataTable));

                            if (source_column != null && column != null)
                            {
                                // On a match, Length and Allow Null come from the destination
                                // column. The type is the row's type unless the destination's is
                                // string, for example destination string and row Int32 gives
                                // Int32.
                                DataTable.Rows.Add(
                                    p["Source Column"], p["Key Column"], TypePreference(column.DataType, DataTypeConverter.GetType((string)p["Data Type"])),
                                    column.Length, column.AllowNull, column.ColumnDisplayNameA, p["Ignore"], column.ReadOnly,
                                    p["Dynamic"], p["Lookup"], p["LookupName"], p["LookupColumnName"], p["Mode"], p["TriggerUpdate"]);
                            }
                            else
                            {
                                // Unmatched rows are kept with their old values and only the
                                // target reset to NOT_SET, so a source mapping is never lost.
                                DataTable.Rows.Add(
                                    p["Source Column"], p["Key Column"], p["Data Type"], p["Length"], p["Allow Null"], NOT_SET,
                                    p["Ignore"], p["ReadOnly"], p["Dynamic"], p["Lookup"], p["LookupName"], p["LookupColumnName"], p["Mode"], p["TriggerUpdate"]);
                            }
                        }
                    }

                    DestDataSchema = schema;

                    FormatGrid(DataTable, DataGrid, null, schema);
                }
            }
            else
            {
                //Update the Map with the new What Ever we have
                DataMapDataTable dt = BackupExistingMap();
                // The table is rebuilt row by row from the backup. The exclusion map passed to
                // MatchColumn therefore holds only the rows added so far, and earlier rows get
                // first claim on a column.
                DataTable.Clear();

                if (reader.Side == DataSchemaSide.A)
                {
                    foreach (DataRow p in dt.Rows)
                    {
                        string source_column = p["Source Column"] as string;
                        string data_type = p["Data Type"] as string;
                        
                        // A row with no source is matched by its destination name, so a target
                        // column can pick up a source column with a similar name.
                        if(source_column == NOT_SET)
                        {
                            source_column = p["Dest Column"] as string;
                        }

                        var column = MatchColumn(source_column, data_type, schema, GetDataSchema(false, false, schema, DestDataSchema, DataTable));

                        if (source_column != null && column != null)
                        {
                            // Type, length and null settings stay as they were in the row, while
                            // Dynamic and the lookup fields come from the newly matched source
                            // column.
                            DataTable.Rows.Add(
                                column.ColumnDisplayNameA, p["Key Column"], p["Data Type"], p["Length"], p["Allow Null"], p["Dest Column"], p["Ignore"],
                                p["ReadOnly"], column.Dynamic, column.Lookup, column.LookupName, column.LookupColumnName, p["Mode"], p["TriggerUpdate"]);
                        }
                        else
                        {
                            // When no match is found the row is kept with Source Column reset to
                            // NOT_SET, so the destination mapping is kept.
                            DataTable.Rows.Add(
                                NOT_SET, p["Key Column"], p["Data Type"], p["Length"], p["Allow Null"], p["Dest Column"],
                                p["Ignore"], p["ReadOnly"], p["Dynamic"], p["Lookup"], p["LookupName"], p["LookupColumnName"], p["Mode"], p["TriggerUpdate"]);
                        }
                    }

                    SourceDataSchema = schema;

                    FormatGrid(DataTable, DataGrid, schema, null);
                }
                else
                {
                    foreach (DataRow p in dt.Rows)
                    {
                        string dest_column = p["Dest Column"] as string;
                        string data_type = p["Data Type"] as string;

                        // Mirrors side A: a row with no target is matched by its source name.
                        if(dest_column == NOT_SET)
                        {
                            dest_column = p["Source Column"] as string;
                        }

                        var column = MatchColumn(dest_column, data_type, schema, GetDataSchema(false, false, SourceDataSchema, schema, DataTable));

                        if (dest_column != null && column != null)
                        {
                            // The matched destination column supplies Data Type, Length, Allow
                            // Null and ReadOnly, while the row keeps its own key, ignore and
                            // lookup settings.
                            DataTable.Rows.Add(
                                p["Source Column"], p["Key Column"], column.DataType, column.Length, column.AllowNull, column.ColumnDisplayNameA, p["Ignore"],
                                column.ReadOnly, p["Dynamic"], p["Lookup"], p["LookupName"], p["LookupColumnName"], p["Mode"], p["TriggerUpdate"]);
                        }
                        else
                        {
                            DataTable.Rows.Add(
                                p["Source Column"], p["Key Column"], p["Data Type"], p["Length"], p["Allow Null"], NOT_SET, p["Ignore"],
                                p["ReadOnly"], p["Dynamic"], p["Lookup"], p["LookupName"], p["LookupColumnName"], p["Mode"], p["TriggerUpdate"]);
                        }
                    }

                    DestDataSchema = schema;

                    FormatGrid(DataTable, DataGrid, null, schema);
                }
            }
        }

        /// <summary>
        /// Copies every row into a new table of the same shape, so the live table can be cleared
        /// while the old values are replayed.
        /// </summary>
        private DataMapDataTable BackupExistingMap()
        {
            DataMapDataTable dt = new DataMapDataTable();
            foreach (DataRow dr in DataTable.Rows)
            {
                dt.Rows.Add(dr.ItemArray);
            }
            return dt;
        }

        /// <summary>
        /// Hides the columns edited through the property grid and replaces the name and type
        /// columns with drop-downs. A null schema leaves that side's column as it is. Sorting and
        /// adding rows are turned off for all columns.
        /// </summary>
        private void FormatGrid(DataTable dt, DataGridView dg, DataSchema source, DataSchema dest)
        {
            // The first scale factor recorded is used (1 when none has been recorded). For
            // example, a factor of 1.5 gives 225 pixels.
            int defaultColumnWidth = (int)(150 * (scaleX == -1 ? 1 : scaleX));

            //Format the Columns
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                string columnName = dg.Columns[i].Name;
                switch (columnName)
                {
                    // These values are edited through the property grid, so their grid columns are
                    // hidden.
                    case "TriggerUpdate":
                    case "Mode":
                    case "LookupColumnName":
                    case "LookupName":
                    case "Lookup":
                    case "Length":
                    case "Ignore":
                    case "Dynamic":
                    case "ReadOnly":
                        //Handled by the Property Grid
                        dg.Columns[i].Visible = false;
                        break;

                    // The generated text column is swapped for a drop-down of NOT_SET plus the
                    // schema's display names. A value not in that list raises the DataError that
                    // DataGrid_DataError swallows.
                    case "Source Column":
                        dg.Columns[i].HeaderText = "Source Column";
                        dg.Columns[i].Width = defaultColumnWidth;
                        if (source != null)
                        {
                            var ddl = new DataGridViewComboBoxColumn();
                            // The combo binds to the same table column as the generated column it
                            // replaces (Mono's grid does not keep the table's column order).
                            ddl.DataPropertyName = dg.Columns[i].DataPropertyName;
                            ddl.HeaderText = "Source Column";
                            ddl.Name = "Source Column";
                            ddl.Items.Clear();
                            ddl.Items.Add(NOT_SET);
                            foreach (DataSchemaItem p in source.Map)
                            {
                                ddl.Items.Add(p.ColumnDisplayNameA);
                            }
                            // The drop-down is inserted at i and the old column is removed from i
                            // + 1. Index i then refers to the new column and the loop goes on with
                            // the next original column.
                            dg.Columns.Insert(i, ddl);
                            dg.Columns.RemoveAt(i + 1);
                            dg.Columns[i].Width = defaultColumnWidth;
                        }
                        break;

                    // The header reads Target Column, but the column name stays Dest Column
                    // because the table and other methods look it up by that name.
                    case "Dest Column":
                        dg.Columns[i].HeaderText = "Target Column";
                        dg.Columns[i].Width = defaultColumnWidth;
                        if (dest != null)
                        {
                            var ddl = new DataGridViewComboBoxColumn();
                            ddl.DataPropertyName = dg.Columns[i].DataPropertyName;
                            ddl.HeaderText = "Target Column";
                            ddl.Name = "Dest Column";
                            ddl.Items.Clear();
                            ddl.Items.Add(NOT_SET);
                            // Destination items hold their names in ColumnDisplayNameA, so those
                            // names fill the target list.
                            foreach (DataSchemaItem p in dest.Map)
                            {
                                ddl.Items.Add(p.ColumnDisplayNameA);
                            }
                            dg.Columns.Insert(i, ddl);
                            dg.Columns.RemoveAt(i + 1);
                            dg.Columns[i].Width = defaultColumnWidth;
                        }
                        break;

                    // Data Type is always turned into a drop-down, even when both schemas are
                    // null, and lists NOT_SET plus every name from DataTypeList.
                    case "Data Type":
                        var dt_ddl = new DataGridViewComboBoxColumn();
                        dt_ddl.DataPropertyName = dg.Columns[i].DataPropertyName;
                        dt_ddl.HeaderText = "Data Type";
                        dt_ddl.Name = "Data Type";
                        dt_ddl.Items.Clear();
                        dt_ddl.Items.Add(NOT_SET);
                        foreach (string p in DataTypeList.GetDataTypeList())
                        {
                            dt_ddl.Items.Add(p);
                        }
                        dg.Columns.Insert(i, dt_ddl);
                        dg.Columns.RemoveAt(i + 1);
                        dg.Columns[i].Width = defaultColumnWidth;
                        break;
                }

                // Turning off sorting keeps grid row order equal to table order, which
                // PropertyGrid_PropertyValueChanged depends on.
                dg.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            
            // With no new-row placeholder, Rows.Count in the grid equals the number of table rows.
            dg.AllowUserToAddRows = false;
            dg.AllowUserToDeleteRows = true;
        }

        /// <summary>
        /// Returns only fully mapped rows, resolved against the stored schemas and the bound table.
        /// </summary>
        public DataSchema GetDataSchema()
        {
            return GetDataSchema(false);
        }

        public DataSchema GetDataSchema(bool includeUnMapped)
        {
            return GetDataSchema(includeUnMapped, false, SourceDataSchema, DestDataSchema);
        }

        public DataSchema GetDataSchema(bool includeUnMapped, bool fakeUnMapped, DataSchema source, DataSchema target)
        {
            return GetDataSchema(includeUnMapped, fakeUnMapped, source, target, (DataGrid.DataSource as DataTable));
        }

        /// <summary>
        /// Builds a DataSchema from the table rows, copying the project's comparison settings. Rows
        /// with errors are skipped. Unless includeUnMapped is set, both sides must differ from
        /// NOT_SET. Names are resolved by case-insensitive display name in each schema. A missing
        /// schema leaves that side null unless fakeUnMapped copies the raw cell text.
        /// </summary>
        public DataSchema GetDataSchema(bool includeUnMapped, bool fakeUnMapped, DataSchema source, DataSchema target, DataTable dt)
        {
            DataSchema map = new DataSchema();

            map.EmptyStringAndNullAreEqual = Project.Current.EmptyStringAndNullAreEqual;
            map.DuplicateKeyMode = Project.Current.DuplicateKeyMode;
            map.IgnoreCase = Project.Current.IgnoreCase;

            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (!dr.HasErrors)
                    {
                        if (includeUnMapped || dr["Source Column"].ToString() != NOT_SET)
                        {
                            if (includeUnMapped || dr["Dest Column"].ToString() != NOT_SET)
                            {
                                string columnNameA = null;
                                string columnNameB = null;
                                string columnDisplayNameA = null;
                                string columnDisplayNameB = null;

                                //SET A
                                if (source != null)
                                {
                                    //Find an exact match in the schema
                                    var itemA = source.Map.Find(dsi => dsi.ColumnDisplayNameA.Equals(dr["Source Column"].ToString(), StringComparison.OrdinalIgnoreCase));
                                    if (itemA != null)
                                    {
                                        columnNameA = itemA.ColumnNameA;
                                        columnDisplayNameA = itemA.ColumnDisplayNameA;
                                    }
                                }
                                else
                                {
                                    if (fakeUnMapped)
                                    {
                                        columnNameA = dr["Source Column"].ToString();
                                        columnDisplayNameA = dr["Source Column"].ToString();
                                    }
                                }

                                //SET B
                                if (target != null)
                                {
                                    //Find an exact match in the schema
                                    var itemB = target.Map.Find(dsi => dsi.ColumnDisplayNameA.Equals(dr["Dest Column"].ToString(), StringComparison.OrdinalIgnoreCase));
                                    if (itemB != null)
                                    {
                                        columnNameB = itemB.ColumnNameA;
                                        columnDisplayNameB = itemB.ColumnDisplayNameA;
                                    }
                                }
                                else
                                {
                                    if (fakeUnMapped)
                                    {
                                        columnNameB = dr["Dest Column"].ToString();
                                        columnDisplayNameB = dr["Dest Column"].ToString();
                                    }
                                }

                                // The item's main ColumnName is the source name when one was
                                // resolved, otherwise the target name.
                                DataSchemaItem dsi_item = new DataSchemaItem(columnNameA ?? columnNameB, columnNameA, columnNameB,
                                    DataTypeConverter.GetType(dr["Data Type"].ToString()),
                                    Convert.ToBoolean(dr["Key Column"], CultureInfo.InvariantCulture),
                                    Convert.ToBoolean(dr["Ignore"], CultureInfo.InvariantCulture),
                                    Convert.ToBoolean(dr["Allow Null"], CultureInfo.InvariantCulture),
                                    Convert.ToInt32(dr["Length"], CultureInfo.InvariantCulture));

                                dsi_item.ReadOnly = Convert.ToBoolean(dr["ReadOnly"], CultureInfo.InvariantCulture);
                                dsi_item.Dynamic = Convert.ToBoolean(dr["Dynamic"], CultureInfo.InvariantCulture);
                                dsi_item.Lookup = Convert.ToBoolean(dr["Lookup"], CultureInfo.InvariantCulture);
                                dsi_item.LookupName = dr["LookupName"] == DBNull.Value ? null : dr["LookupName"].ToString();
                                dsi_item.LookupColumnName = dr["LookupColumnName"] == DBNull.Value ? null : dr["LookupColumnName"].ToString();
                                dsi_item.ColumnDisplayNameA = columnDisplayNameA;
                                dsi_item.ColumnDisplayNameB = columnDisplayNameB;
                                // Mode is parsed from its stored text ignoring case, and is left
                                // at the item's default when the cell is DBNull.
                                if (dr["Mode"] != DBNull.Value) dsi_item.Mode = (DataSchemaCompareMode)Enum.Parse(typeof(DataSchemaCompareMode), dr["Mode"].ToString(), true);
                                dsi_item.TriggerUpdate = Convert.ToBoolean(dr["TriggerUpdate"], CultureInfo.InvariantCulture);
                                    
                                // With includeUnMapped, a row is kept when at least one side
                                // resolved. Otherwise both sides must have resolved to real names,
                                // so a NOT_SET cell or a name missing from the schema drops the
                                // row.
                                if(includeUnMapped)
                                {
                                    if(dsi_item.ColumnName != null)
                                    {
                                        map.Map.Add(dsi_item);
                                    }
                                }
                                else
                                {
                                    if (dsi_item.ColumnNameA != NOT_SET && dsi_item.ColumnNameA != null && dsi_item.ColumnNameB != NOT_SET && dsi_item.ColumnNameB != null)
                                    {
                                        map.Map.Add(dsi_item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Adds a source column to the map. It does nothing when a row already uses it, fills an
        /// empty source slot whose target has the same name ignoring case, or else adds a new row.
        /// The target for a new row comes from the item, from a fuzzy match in the destination
        /// schema, or stays null. New rows always start with Ignore false.
        /// </summary>
        public void AddToMapA(DataSchemaItem item)
        {
            foreach (DataRow p in DataTable.Rows)
            {
                // This test is exact and case-sensitive, unlike the name test on the next check.
                if(p["Source Column"].Equals(item.ColumnDisplayNameA))
                {
                    //Same row already in the map
                    return;
                }

                if(p["Source Column"].ToString() == NOT_SET && p["Dest Column"].ToString().Equals(item.ColumnDisplayNameA, StringComparison.OrdinalIgnoreCase))
                {
                    //This Column is on the other side of the map, so lets use the same Row
                    p["Source Column"] = item.ColumnDisplayNameA;
                    return;
                }
            }

            if(ColumnExistsB(item.ColumnNameA))
            {
                DataTable.Rows.Add(item.ColumnDisplayNameA, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly,
                    item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate);
            }
            else
            {
                // The Type's ToString gives its full name, which is the form MatchColumn hands to
                // DataTypeConverter.
                var column = MatchColumn(item.ColumnDisplayNameA, item.DataType.ToString(), DestDataSchema);
                if (column != null)
                {
                    // The item's type is kept unless it is string and the matched column's is not.
                    DataTable.Rows.Add(item.ColumnDisplayNameA, item.Unique, TypePreference(item.DataType, column.DataType), item.Length, item.AllowNull, column.ColumnDisplayNameB, false, item.ReadOnly,
                    item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate);
                }
                else
                {
                    DataTable.Rows.Add(item.ColumnDisplayNameA, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, null, false, item.ReadOnly,
                        item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate);
                }
            }
        }

        /// <summary>
        /// Mirror of AddToMapA for a destination column, keyed on ColumnDisplayNameB, with the
        /// fuzzy match done against the source schema.
        /// </summary>
        public void AddToMapB(DataSchemaItem item)
        {
            foreach (DataRow p in DataTable.Rows)
            {
                if (p["Dest Column"].Equals(item.ColumnDisplayNameB))
                {
                    return;
                }

                if (p["Dest Column"].ToString() == NOT_SET && p["Source Column"].ToString().Equals(item.ColumnDisplayNameB, StringComparison.OrdinalIgnoreCase))
                {
                    //This Column is on the other side of the map, so lets use the same Row
                    p["Dest Column"] = item.ColumnDisplayNameB;
                    return;
                }
            }

            if(ColumnExistsA(item.ColumnNameB))
            {
                DataTable.Rows.Add(item.ColumnDisplayNameA, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly,
                    item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate);
            }
            else
            {
                var column = MatchColumn(item.ColumnDisplayNameA, item.DataType.ToString(), SourceDataSchema);
                if (column != null)
                {
                    // The matched source column's type wins unless it is string, for example a
                    // source string and a destination Int32 gives Int32.
                    DataTable.Rows.Add(column.ColumnDisplayNameA, item.Unique, TypePreference(column.DataType, item.DataType), item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly,
                        item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate);
                }
                else
                {
                    DataTable.Rows.Add(null, item.Unique, item.DataType.FullName, item.Length, item.AllowNull, item.ColumnDisplayNameB, false, item.ReadOnly,
                    item.Dynamic, item.Lookup, item.LookupName, item.LookupColumnName, item.Mode, item.TriggerUpdate);
                }
            }
        }

        /// <summary>
        /// A row whose source matches the item is deleted if it has no target, which ends the loop.
        /// Otherwise only its source is reset to NOT_SET and the search goes on through the other
        /// rows.
        /// </summary>
        public void RemoveFromMapA(DataSchemaItem item)
        {
            foreach (DataRow p in DataTable.Rows)
            {
                if (p["Source Column"].Equals(item.ColumnDisplayNameA))
                {
                    if (p["Dest Column"].ToString() == NOT_SET)
                    {
                        DataTable.Rows.Remove(p);
                        return;
                    }

                    p["Source Column"] = NOT_SET;
                }
            }
        }

        /// <summary>
        /// Compares Dest Column with the item's ColumnDisplayNameA, deletes the row if it has no
        /// source, and otherwise resets only the target.
        /// </summary>
        public void RemoveFromMapB(DataSchemaItem item)
        {
            foreach (DataRow p in DataTable.Rows)
            {
                if (p["Dest Column"].Equals(item.ColumnDisplayNameA))
                {
                    if (p["Source Column"].ToString() == NOT_SET)
                    {
                        DataTable.Rows.Remove(p);
                        return;
                    }

                    p["Dest Column"] = NOT_SET;
                }
            }
        }

        /// <summary>
        /// Is false when no source schema is loaded; the name comparison is case-sensitive.
        /// </summary>
        private bool ColumnExistsA(string name)
        {
            if(SourceDataSchema == null) return false;
            return SourceDataSchema.Map.Any(row => row.ColumnDisplayNameA.Equals(name));
        }

        /// <summary>
        /// Is false when no destination schema is loaded, and otherwise tests the items'
        /// ColumnDisplayNameB values, case-sensitively.
        /// </summary>
        private bool ColumnExistsB(string name)
        {
            if (DestDataSchema == null) return false;
            return DestDataSchema.Map.Any(row => row.ColumnDisplayNameB.Equals(name));
        }

        /// <summary>
        /// Uses the current fully mapped rows as the exclusion list, so a column that is already
        /// mapped is not offered again.
        /// </summary>
        private DataSchemaItem MatchColumn(string name, string typeName, DataSchema schema)
        {
            return MatchColumn(name, typeName, schema, GetDataSchema());
        }
        
        /// <summary>
        /// Returns the first candidate in schema order, tried in four tiers of decreasing
        /// strictness. Returns null when schema or name is null or nothing matches.
        /// </summary>
        private DataSchemaItem MatchColumn(string name, string typeName, DataSchema schema, DataSchema existingSchema)
        {
            // Candidates are the schema items whose display name does not already appear as either
            // side of a row in existingSchema.
            if(schema != null && name != null)
            {
                DataSchema dataSchema = new DataSchema();

                //Remove any columns allready in the schema being looked up
                foreach(var item in schema.Map)
                {
                    var match = existingSchema.Map.Find(f => string.Equals(f.ColumnDisplayNameA, item.ColumnDisplayNameA) || string.Equals(f.ColumnDisplayNameB, item.ColumnDisplayNameA));
                    if(match == null)
                    {
                        dataSchema.Map.Add(item);
                    }
                }

                //Exact Match
                var col = dataSchema.Map.Find(c => string.Equals(c.ColumnDisplayNameA, name, StringComparison.OrdinalIgnoreCase));
                if (col != null) return col;

                //Strip Special Characters and Exact Match
                col = dataSchema.Map.Find(c => string.Equals(RemoveSpecialCharacters(c.ColumnDisplayNameA), RemoveSpecialCharacters(name), StringComparison.OrdinalIgnoreCase));
                if (col != null) return col;

                //Contains string matching
                col = dataSchema.Map.Find(c => RemoveSpecialCharacters(c.ColumnDisplayNameA).ToLower().Contains(RemoveSpecialCharacters(name).ToLower()) && c.DataType == DataTypeConverter.GetType(typeName));
                if (col != null) return col;

                //Reverse contains string matching
                col = dataSchema.Map.Find(c => RemoveSpecialCharacters(name).ToLower().Contains(RemoveSpecialCharacters(c.ColumnDisplayNameA).ToLower()) && c.DataType == DataTypeConverter.GetType(typeName));
                if (col != null) return col;
            }
            return null;
        }

        /// <summary>
        /// Keeps only ASCII letters, so "Order_ID 2" becomes "OrderID". Digits, spaces, punctuation
        /// and accented letters are dropped. A null value throws when Length is read.
        /// </summary>
        private static string RemoveSpecialCharacters(string value)
        {
            string r = string.Empty;

            string query = value;

            for (int i = 0; i < query.Length; i++)
            {
                char c = query[i];
                if ("abcdefghijklmnopqrstuvwxyzABCDEFGHILJKMNOPQRESTUVWXYZ".IndexOf(c) > -1)
                {
                    r += c.ToString();
                }
            }

            return r;
        }

        /// <summary>
        /// Returns b only when a is string and b is not. For example (string, Int32) gives Int32,
        /// and (Int32, DateTime) gives Int32.
        /// </summary>
        private Type TypePreference(Type a, Type b)
        {
            if(a == typeof(string) && b != typeof(string))
            {
                return b;
            }
            return a;
        }

        /// <summary>
        /// Delegates to the navigation grid, which is expected to push any pending edit into the
        /// table.
        /// </summary>
        public void CommitChanges()
        {
            if (navDataGrid1 != null)
            {
                navDataGrid1.CommitChanges();
            }
        }

        /// <summary>
        /// A schema with no items counts as missing, which sends UpdateMapDatasource down the
        /// branch that rebuilds rows from defaults.
        /// </summary>
        private bool IsValid(DataSchema schema)
        {
            return schema != null && schema.Map.Any();
        }
    }
}
