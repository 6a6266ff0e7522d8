/*
 * Shows a table's column definitions in an editable grid and turns them into a CREATE script in an
 * embedded SQL editor. LoadSchema builds the toolbar and points the script editor at the
 * connection described by the registry item. It then copies each schema column into a DataTable
 * bound to the grid. Toolbar clicks arrive in ToolbarItemClicked, which renames or reorders rows
 * in that table or calls BuildSchemaDDL. BuildSchemaDDL reads every row back into a rule
 * definition, adds a unique index when needed, and formats the script for the chosen dialect. The
 * toolbar accessors depend on _toolStrip, which exists only after LoadSchema has run.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Providers;
using System.Globalization;
using System.Reflection;
using System.Linq;

public sealed class DataSchemaEditor : UserControl
{
    private string _ddlName;
    private string _tableName;
    /// <summary>
    /// Wraps the designer's tool strip and owns the dialect, table and schema boxes; it stays null
    /// until LoadSchema creates it.
    /// </summary>
    private ToolbarPanel _toolStrip;

    /// <summary>
    /// Builds only the designer layout, so a caller using this constructor must call LoadSchema
    /// before touching the toolbar boxes or the grid data.
    /// </summary>
    public DataSchemaEditor()
    {
        InitializeComponent();
    }

    public DataSchemaEditor(IDataSourceSecurityService dataSourceSecurityService, DataSchema schema, ConnectionRegistryItem connectionItem, string dialect, string tableName, string schemaName)
    {
        InitializeComponent();
        LoadSchema(dataSourceSecurityService, schema, connectionItem, dialect, tableName, schemaName);
    }

    public string GetPrimaryText()
    {
        return GetPrimaryTextBox().Text;
    }

    public string GetSecondaryText()
    {
        return GetSecondaryTextBox().Text;
    }

    public string GetStoredKey()
    {
        return _ddlName;
    }

    public void SetStoredKey(string value)
    {
        _ddlName = value;
    }

    public string GetStoredLabel()
    {
        return _tableName;
    }

    public void SetStoredLabel(string value)
    {
        _tableName = value;
    }

    public ToolStripComboBox GetModeComboBox() => _toolStrip.GetSettings();

    public ToolStripTextBox GetPrimaryTextBox() => _toolStrip.GetPrimaryBox();

    public ToolStripTextBox GetSecondaryTextBox() => _toolStrip.GetSecondaryBox();

    public DataGridView GetDataGrid() => DataGridViewColumnDesigner;

    /// <summary>
    /// Returns null while the grid has no DataTable bound, for example before LoadSchema has run.
    /// </summary>
    public DataTable GetSchemaTable() => GetDataGrid().DataSource as DataTable;

    public ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor GetSyntaxEditor()
    {
        return ScriptEditor.GetEditor();
    }

    public void LoadSchema(IDataSourceSecurityService dataSourceSecurityService, DataSchema schema, ConnectionRegistryItem connectionItem, string dialect, string tableName, string schemaName)
    {
        FormStyler.FixStrip(this);

        // Set Theme
        _schemaToolStrip.Renderer = AppContext.GetCurrent().GetTheme().GetRenderer();

        _toolStrip = new ToolbarPanel(_schemaToolStrip);
        // The scale factor is 1.0 at 96 DPI and 1.5 at 144 DPI; the same factor sizes the grid
        // rows and the Type and Map columns below.
        _toolStrip.Rebuild(DeviceDpi / 96f);
        _toolStrip.AddItemClickedHandler(ToolbarItemClicked);

        // These boxes come from the rebuilt toolbar, so these assignments cannot move above the
        // Rebuild call.
        GetPrimaryTextBox().Text = tableName;
        GetSecondaryTextBox().Text = schemaName;
        GetModeComboBox().Text = dialect;

        if (connectionItem != null)
        {
            // Both values are looked up by parameter name; a missing parameter yields null, and
            // the script editor is left unconfigured when no connection string results.
            var connectionString = new DataSyncSqlConnectionString(dataSourceSecurityService, connectionItem.Parameters.FirstOrDefault(x => x.Name == "ConnectionString")?.Value).GetConnectionString();
            var accessToken = connectionItem.Parameters.FirstOrDefault(x => x.Name == "AccessToken")?.Value;

            if (connectionString != null)
            {
                switch (connectionItem.DataType)
                {
                    case "Belverel.DataSync.Providers.Ado.MsAdoDbSyncProvider":
                        ScriptEditor.Reconfigure("MsSqlProvider", connectionString);
                        break;
                    case "Belverel.DataSync.Providers.Ado.OleDbAdoDbSyncProvider":
                    case "OLEDB_SYNC_PROVIDER_ALIAS":
                        ScriptEditor.Reconfigure("OleDbProvider", connectionString);
                        break;
                    case "Belverel.DataSync.Providers.Ado.OdbcAdoDbSyncProvider":
                        ScriptEditor.Reconfigure("OdbcProvider", connectionString);
                        break;
                    // For this data type the access token is passed where the other cases pass a
                    // provider name.
                    case "GenericProvider":
                        ScriptEditor.Reconfigure(accessToken, connectionString);
                        break;
                    default:
                        // Any other generic provider is loaded by type name; Type.GetType with
                        // throwOnError true throws when the type cannot be found.
                        if (connectionItem.BaseType == "GenericProvider")
                        {
                            // The return value is discarded; the call runs before the provider
                            // type is resolved.
                            ProviderCatalog.GetProvidersByGroup();
                            var providerType = Type.GetType(connectionItem.DataType, true);
                            // For CreateInstance the member name is ignored and the null argument
                            // list selects the parameterless constructor.
                            var instance = providerType.InvokeMember(providerType.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture);
                            // The as cast gives null if GetFactory returns anything other than an
                            // AdoDbProviderFactory.
                            var factory = providerType.InvokeMember("GetFactory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, instance, new object[] { accessToken }, CultureInfo.CurrentCulture) as AdoDbProviderFactory;
                            ScriptEditor.ReconfigureFromFactory(factory, connectionString);
                        }

                        break;
                }
            }
        }

        // The designer sets AutoSize, under which an assigned header height is ignored, so the
        // mode must change before the fixed height is set.
        DataGridViewColumnDesigner.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
        DataGridViewColumnDesigner.ColumnHeadersHeight = DpiScaler.ScaleInt(22, DeviceDpi / 96f);
        DataGridViewColumnDesigner.RowTemplate.Height = DpiScaler.ScaleInt(22, DeviceDpi / 96f);
        DataGridViewColumnDesigner.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
        DataGridViewColumnDesigner.MouseUp += DataGridViewColumnDesigner_MouseUp;

        // Copy the SchemaTable and setup UI
        var schemaTable = new SettingsDataTable();

        // Each schema column becomes one row. A unique int column gets Identity true and Nulls
        // forced to false. A Length of 0 or less is stored as DBNull, so the cell shows empty.
        foreach (var item in schema.Map)
        {
            var Row = schemaTable.NewRow();

            Row["Unique"] = item.Unique;
            Row["Identity"] = (item.Unique && item.DataType == typeof(int));
            Row["Map"] = item.ColumnNameA.Trim();
            Row["Type"] = item.DataType.FullName;
            Row["Nulls"] = item.AllowNull;
            Row["Length"] = item.Length > 0 ? (object)item.Length : DBNull.Value;

            if (item.Unique) Row["Nulls"] = false;

            schemaTable.Rows.Add(Row);
        }

        // Binding makes the grid generate one column per DataTable column, which SetupGrid then
        // adjusts by name.
        DataGridViewColumnDesigner.DataSource = schemaTable;
        SetupGrid(schemaTable, DataGridViewColumnDesigner);
    }

    /// <summary>
    /// Styles the generated columns. It swaps the text Type column for a drop-down of type names
    /// bound to the same DataTable column.
    /// </summary>
    private void SetupGrid(DataTable schemaTable, DataGridView grid)
    {
        // Customise the appearance of the grid.
        int columnWidth = DpiScaler.ScaleInt(150, DeviceDpi / 96f);

        for (var index = 0; index < grid.ColumnCount; index++)
        {
            switch (grid.Columns[index].Name)
            {
                case "Map":
                    grid.Columns[index].HeaderText = grid.Columns[index].Name;
                    grid.Columns[index].Width = columnWidth;
                    break;

                case "Type":
                    // Setup the Type column to display the type string
                    var dataType = new DataGridViewComboBoxColumn
                    {
                        DataPropertyName = schemaTable.Columns[index].ColumnName,
                        HeaderText = grid.Columns[index].Name,
                        Name = grid.Columns[index].Name,
                    };

                    dataType.Items.Clear();
                    dataType.Items.Add("<Auto>");

                    foreach (var item in DataTypeList.GetDataTypeList())
                    {
                        dataType.Items.Add(item);
                    }

                    // Inserting the new column at index pushes the old one to index + 1 before it
                    // is removed, so ColumnCount is unchanged and the loop index stays valid.
                    grid.Columns.Insert(index, dataType);
                    grid.Columns.RemoveAt(index + 1);
                    grid.Columns[index].Width = columnWidth;
                    break;
            }

            // Sorting is disabled so grid row indexes always equal DataTable row indexes, which
            // the move actions rely on.
            grid.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        grid.AllowUserToAddRows = true;
        grid.AllowUserToDeleteRows = true;
    }

    /// <summary>
    /// Dispatches on the tag string given to each toolbar button in ToolbarPanel.OnLayoutApplied,
    /// so a tag must be renamed in both places. The rename actions rewrite Map in every row and
    /// skip cells holding DBNull.
    /// </summary>
    private void ToolbarItemClicked(object sender, ToolStripBuilder2.ItemClickedArgs e)
    {
        var action = e.GetTag();
        switch (action)
        {
            // Build the Schema from the Grid Data
            case "ACTION_BUILD":
                BuildSchemaDDL();
                break;

            case "Constants.ACTION_LOWERCASE":
                foreach (DataRow row in GetSchemaTable().Rows)
                {
                    var value = row["Map"] as string;
                    if (value != null) row["Map"] = value.ToLower();
                }
                break;

            case "Constants.ACTION_TITLECASE":
                foreach (DataRow row in GetSchemaTable().Rows)
                {
                    var value = row["Map"] as string;
                    if (value != null)
                    {
                        // For example "customer id" becomes "Customer Id" and then "Customer ID";
                        // any name ending in id in any case gets an upper-case ID suffix.
                        var newValue = CultureInfo.CurrentUICulture.TextInfo.ToTitleCase(value);
                        if (newValue.EndsWith("Id", StringComparison.OrdinalIgnoreCase))
                        {
                            newValue = newValue.Substring(0, newValue.Length - 2) + "ID";
                        }

                        row["Map"] = newValue;
                    }

                }
                break;

            case "Constants.REMOVE_NON_ALPHANUMERIC":
                foreach (DataRow row in GetSchemaTable().Rows)
                {
                    var value = row["Map"] as string;
                    // Only space characters are removed from each Map value.
                    if (value != null) row["Map"] = value.Replace(" ", String.Empty);
                }
                break;

            case "MOVE_DOWN_ACTION":
                // The bounds check runs first so MoveRow never swaps past the first or last table
                // row.
                if (MoveSelectedRow(GetSchemaTable().Rows.Count, DataGridViewColumnDesigner.CurrentRow.Index, 1))
                {
                    var idx2 = MoveRow(GetSchemaTable(), DataGridViewColumnDesigner.CurrentRow.Index, 1);
                    // The table is rebuilt by MoveRow, so the current cell is set again to keep
                    // the moved row selected for repeated clicks.
                    DataGridViewColumnDesigner.CurrentCell = DataGridViewColumnDesigner.Rows[idx2].Cells[DataGridViewColumnDesigner.CurrentCell.ColumnIndex];
                }
                break;

            case "MOVE_UP_ACTION":
                if (MoveSelectedRow(GetSchemaTable().Rows.Count, DataGridViewColumnDesigner.CurrentRow.Index, -1))
                {
                    var idx = MoveRow(GetSchemaTable(), DataGridViewColumnDesigner.CurrentRow.Index, -1);
                    DataGridViewColumnDesigner.CurrentCell = DataGridViewColumnDesigner.Rows[idx].Cells[DataGridViewColumnDesigner.CurrentCell.ColumnIndex];
                }
                break;
        }
    }

    /// <summary>
    /// A left click on any cell starts editing at once, so a single click is enough to open a Type
    /// drop-down or change a name.
    /// </summary>
    private void DataGridViewColumnDesigner_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            DataGridView.HitTestInfo hit = DataGridViewColumnDesigner.HitTest(e.X, e.Y);
            if (hit?.Type != DataGridViewHitTestType.Cell) return;
            if (hit == null || hit.RowIndex <= -1 || hit.ColumnIndex <= -1) return;
            var tmp = DataGridViewColumnDesigner.Rows[hit.RowIndex].Cells[hit.ColumnIndex];
            if (tmp == null) return;

            DataGridViewColumnDesigner.CurrentCell = tmp;
            DataGridViewColumnDesigner.BeginEdit(true);
        }
    }

    /// <summary>
    /// Each Map, Nulls, Identity and Unique cell is cast directly, so a DBNull in one of them, such
    /// as on a freshly added row, throws InvalidCastException.
    /// </summary>
    private void BuildSchemaDDL()
    {
        RuleDefinition newSchema = new RuleDefinition();
        newSchema.SetName(GetPrimaryText());
        newSchema.SetDescription(GetSecondaryText());

        var hashProvider = new HashHelper(default(HashHelper.HashType));

        foreach (DataRow row in GetSchemaTable().Rows)
        {
            // Nulls false sets IsPrimary, Identity sets IsEnabled and Unique sets IsReadOnly; the
            // index step below selects columns by IsReadOnly.
            var s = new ColumnDefinition
            {
                Name = (string)row["Map"],
                IsPrimary = !(bool)row["Nulls"],
                IsEnabled = (bool)row["Identity"],
                IsReadOnly = (bool)row["Unique"],
            };

            // Length is carried in Index and also chooses between String and AnsiString in the
            // default case.
            if (row["Length"] != DBNull.Value)
            {
                s.Index = (int)row["Length"];
            }

            switch ((string)row["Type"])
            {
                case "System.Int64":
                    s.Kind = ColumnType.Int64;
                    break;

                case "System.Int16":
                case "System.Int32":
                    s.Kind = ColumnType.Int32;
                    break;

                case "System.Byte":
                    s.Kind = ColumnType.Byte;
                    break;

                case "System.Boolean":
                    s.Kind = ColumnType.Boolean;
                    break;

                case "System.Single":
                case "System.Double":
                    s.Kind = ColumnType.Double;
                    s.Order = 8;
                    s.Size = 4;
                    break;

                case "System.Decimal":
                    s.Kind = ColumnType.Decimal;
                    s.Order = 18;
                    s.Size = 8;
                    break;

                case "System.Guid":
                    s.Kind = ColumnType.Guid;
                    break;

                case "System.DateTime":
                case "System.DateTimeOffset":
                case "DATETIME_ALTERNATE_TYPE":
                    s.Kind = ColumnType.DateTime;
                    break;

                case "System.Byte[]":
                    s.Kind = ColumnType.Binary;
                    break;

                default:
                    // Reached for string types and for <Auto>: a length of 50 gives AnsiString,
                    // while 2000 or an Index of -1 gives String.
                    if (s.Index == -1 || s.Index > 1000)
                    {
                        s.Kind = ColumnType.String;
                    }
                    else
                    {
                        s.Kind = ColumnType.AnsiString;
                    }
                    break;
            }

            newSchema.GetConditions().Add(s);
        }

        // New Index Loop through the Schema we just built and Create the Index
        var uniqueItems = newSchema.GetConditions().Where(x => x.IsReadOnly).ToArray();

        // All unique columns share one clustered unique index, in grid row order. Its name is UX_,
        // then the combined name and description, then the first six characters of a hash of the
        // unique column names.
        if (uniqueItems.Any())
        {
            var indexName = Utility.CombineString("_", newSchema.GetName(), newSchema.GetDescription());
            var indexHash = hashProvider.GetHashAsString(DataSchemaTypeConverter.ConvertTo<string>(uniqueItems.Select(x => x.Name).ToArray())).Substring(0, 6);

            var indexCollection = newSchema.GetActions();

            var indexItem = new ConstraintDefinition();
            indexItem.Name = "UX_" + indexName + "_" + indexHash;
            indexItem.Clustered = true;
            indexItem.Type = ColumnKind.UniqueIndex;
            indexItem.Permanent = true;
            indexItem.Unique = true;
            indexItem.IndexColumns = uniqueItems.Select(x => x.Name).ToArray();

            indexCollection.Add(indexItem);
        }

        // We now have a schema object now produce the Text
        FormatResolver sqlManager = new FormatResolver();
        FormatResolver.FormatKind provider;

        // Matches the three items of the dialect box; any other text, including an empty box,
        // formats for SQL Server.
        switch (GetModeComboBox().Text)
        {
            case "Sql Server":
                provider = FormatResolver.FormatKind.SqlServer;
                break;

            case "MySQL":
                provider = FormatResolver.FormatKind.MySql;
                break;

            case "Oracle":
                provider = FormatResolver.FormatKind.Oracle;
                break;

            default:
                provider = FormatResolver.FormatKind.SqlServer;
                break;
        }

        GetSyntaxEditor().Document.SetText(sqlManager.Format(provider, newSchema));
    }

    /// <summary>
    /// Swaps two rows by copying every row's values, clearing the table and re-adding them in the
    /// new order. It returns the moved row's new index, so index 2 with offset -1 returns 1. An
    /// index outside the table throws IndexOutOfRangeException, a SystemException, so 0 is
    /// returned.
    /// </summary>
    private int MoveRow(DataTable table, int oldRowIndex, int offset)
    {
        try
        {
            if (table != null)
            {
                var itemArray = new object[table.Rows.Count][];

                for (var i = 0; i < table.Rows.Count; ++i)
                {
                    itemArray[i] = table.Rows[i].ItemArray;
                }

                var temp = itemArray[oldRowIndex];
                itemArray[oldRowIndex] = itemArray[oldRowIndex + offset];
                itemArray[oldRowIndex + offset] = temp;
                table.Rows.Clear();
                foreach (var row in itemArray)
                {
                    table.Rows.Add(row);
                }

                return oldRowIndex + offset;
            }
        }
        catch (SystemException)
        {
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Reports whether a row can move one step: with 4 rows, index 3 cannot go down and index 0
    /// cannot go up.
    /// </summary>
    private bool MoveSelectedRow(int rowCount, int selectedIndex, int offset)
    {
        if (offset > 0)
        {
            if (((selectedIndex + 1) <= (rowCount - 1)))
            {
                return (true);
            }
        }
        else
        {
            if (((selectedIndex - 1) >= 0))
            {
                return (true);
            }
        }
        return (false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
        }
        base.Dispose(disposing);
    }
    
    #region Component_Designer_Generated    
    private System.ComponentModel.IContainer components;
    private ToolStrip _schemaToolStrip;
    private QueryEditorPanel ScriptEditor;
    private DataGridView DataGridViewColumnDesigner;
    private SplitContainer _schemaSplitContainer;

    /// <summary>
    /// Stacks the grid over the script editor in a horizontal split. The tool strip is added last,
    /// so it docks first and takes the top edge, and the split fills the rest.
    /// </summary>
    private void InitializeComponent()
    {
        this._schemaToolStrip = new System.Windows.Forms.ToolStrip();
        this.ScriptEditor = new QueryEditorPanel();
        this.DataGridViewColumnDesigner = new System.Windows.Forms.DataGridView();
        this._schemaSplitContainer = new System.Windows.Forms.SplitContainer();
        ((System.ComponentModel.ISupportInitialize)(this.DataGridViewColumnDesigner)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this._schemaSplitContainer)).BeginInit();
        this._schemaSplitContainer.Panel1.SuspendLayout();
        this._schemaSplitContainer.Panel2.SuspendLayout();
        this._schemaSplitContainer.SuspendLayout();
        this.SuspendLayout();
        // 
        // _schemaToolStrip
        // 
        this._schemaToolStrip.Location = new System.Drawing.Point(0, 0);
        this._schemaToolStrip.Name = "_schemaToolStrip";
        this._schemaToolStrip.Size = new System.Drawing.Size(727, 25);
        this._schemaToolStrip.TabIndex = 0;
        this._schemaToolStrip.Text = "_schemaToolStrip";
        // 
        // ScriptEditor
        // 
        this.ScriptEditor.ConnectionString = null;
        this.ScriptEditor.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ScriptEditor.QuoteSuffix2(null);
        this.ScriptEditor.Location = new System.Drawing.Point(0, 0);
        this.ScriptEditor.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        this.ScriptEditor.Name = "ScriptEditor";
        this.ScriptEditor.ParameterMarkerFormat2(null);
        this.ScriptEditor.ProviderName = null;
        this.ScriptEditor.Size = new System.Drawing.Size(727, 221);
        this.ScriptEditor.QuotePrefix2(null);
        this.ScriptEditor.TabIndex = 0;
        // 
        // DataGridViewColumnDesigner
        // 
        this.DataGridViewColumnDesigner.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.DataGridViewColumnDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
        this.DataGridViewColumnDesigner.Location = new System.Drawing.Point(0, 0);
        this.DataGridViewColumnDesigner.Name = "DataGridViewColumnDesigner";
        this.DataGridViewColumnDesigner.Size = new System.Drawing.Size(727, 165);
        this.DataGridViewColumnDesigner.TabIndex = 0;
        // 
        // _schemaSplitContainer
        // 
        this._schemaSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
        this._schemaSplitContainer.Location = new System.Drawing.Point(0, 25);
        this._schemaSplitContainer.Name = "_schemaSplitContainer";
        this._schemaSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // _schemaSplitContainer.Panel1
        // 
        this._schemaSplitContainer.Panel1.Controls.Add(this.DataGridViewColumnDesigner);
        // 
        // _schemaSplitContainer.Panel2
        // 
        this._schemaSplitContainer.Panel2.Controls.Add(this.ScriptEditor);
        this._schemaSplitContainer.Size = new System.Drawing.Size(727, 390);
        this._schemaSplitContainer.SplitterDistance = 165;
        this._schemaSplitContainer.TabIndex = 2;
        // 
        // DataSchemaEditor
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this._schemaSplitContainer);
        this.Controls.Add(this._schemaToolStrip);
        this.Name = "SchemaBuilderControl";
        this.Size = new System.Drawing.Size(727, 415);
        ((System.ComponentModel.ISupportInitialize)(this.DataGridViewColumnDesigner)).EndInit();
        this._schemaSplitContainer.Panel1.ResumeLayout(false);
        this._schemaSplitContainer.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this._schemaSplitContainer)).EndInit();
        this._schemaSplitContainer.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion // Component_Designer_Generated

    /// <summary>
    /// Lays out the editor's toolbar buttons and keeps references to its three input boxes.
    /// LoadSchema rebuilds it right after construction and before any getter is used.
    /// </summary>
    private sealed class ToolbarPanel : ToolStripBuilder2
    {
        private ToolStripComboBox _dialectBox;
        private ToolStripTextBox _tableNameBox;
        private ToolStripTextBox _schemaNameBox;

        public ToolbarPanel(ToolStrip hStrip) : base(hStrip)
        {
        }

        public ToolStripComboBox GetSettings()
        {
            return _dialectBox;
        }

        public void SetModeBox(ToolStripComboBox value)
        {
            _dialectBox = value;
        }

        public ToolStripTextBox GetPrimaryBox()
        {
            return _tableNameBox;
        }

        public void SetPrimaryBox(ToolStripTextBox value)
        {
            _tableNameBox = value;
        }

        public ToolStripTextBox GetSecondaryBox()
        {
            return _schemaNameBox;
        }

        public void SetSecondaryBox(ToolStripTextBox value)
        {
            _schemaNameBox = value;
        }

        /// <summary>
        /// Creates every toolbar item; the tags passed here are the strings ToolbarItemClicked
        /// switches on.
        /// </summary>
        public override void OnLayoutApplied(ToolStripLayout layout)
        {
            _dialectBox = layout.AddComboBox(toolStrip, "DIALECT", string.Empty);
            _dialectBox.ComboBox.Items.AddRange(new string[] {
                "Sql Server",
                "MySQL",
                "Oracle"
            });
            // DropDownList limits the dialect to the three listed names, the only values
            // BuildSchemaDDL maps.
            _dialectBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Each box width is scaled by the strip's own DPI factor, so at 144 DPI a box is half
            // again as wide.
            _dialectBox.ComboBox.Width = DpiScaler.ScaleInt(_dialectBox.ComboBox.Width, toolStrip.DeviceDpi / 96f);

            layout.AddSeparator(toolStrip);

            _tableNameBox = layout.AddTextBox(toolStrip, "Table", string.Empty);
            _tableNameBox.TextBox.Width = DpiScaler.ScaleInt(_tableNameBox.TextBox.Width, toolStrip.DeviceDpi / 96f);

            _schemaNameBox = layout.AddTextBox(toolStrip, "Schema", string.Empty);
            _schemaNameBox.TextBox.Width = DpiScaler.ScaleInt(_schemaNameBox.TextBox.Width, toolStrip.DeviceDpi / 96f);

            layout.AddSeparator(toolStrip);

            layout.AddImageTextButton(toolStrip, "Create SQL DDL", "ACTION_BUILD", Image.FromStream(OpenImageStream("IMAGE_CREATE")));
            layout.AddImageTextButton(toolStrip, "Move Up", "MOVE_UP_ACTION", Image.FromStream(OpenImageStream("IMAGE_ARROW_UP")));
            layout.AddImageTextButton(toolStrip, "Move Down", "MOVE_DOWN_ACTION", Image.FromStream(OpenImageStream("IMAGE_ARROW_DOWN")));

            layout.AddSeparator(toolStrip);

            layout.AddImageButton(toolStrip, "Lowercase Column Name", "Constants.ACTION_LOWERCASE", Image.FromStream(OpenImageStream("IMAGE_LOWERCASE")));
            layout.AddImageButton(toolStrip, "Titlecase Column Name", "Constants.ACTION_TITLECASE", Image.FromStream(OpenImageStream("IMAGE_TITLECASE")));
            layout.AddImageButton(toolStrip, "Remove Non-Alphanumeric", "Constants.REMOVE_NON_ALPHANUMERIC", Image.FromStream(OpenImageStream("IMAGE_REMOVE_NAME")));
        }
    }
}
