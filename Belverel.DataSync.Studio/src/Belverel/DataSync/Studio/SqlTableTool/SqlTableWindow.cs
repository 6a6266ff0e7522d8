/*
 * Lets the user edit a table's column definitions in a grid and turn them into a CREATE TABLE
 * script shown in the embedded query editor. Setup must run first: it fills the toolbar values,
 * connects the query window according to the connection's reader type, builds one
 * SqlTableDataTable row per schema map item, binds that table to the grid and reshapes the grid
 * columns. Toolbar clicks arrive in barManager1_CommandClick, which either edits the bound
 * DataTable in place (renaming, reordering rows) or calls ScriptTable to read every row back into
 * a DbSchemaTable. The scaleX field is written by ScaleControl and read by FormatGrid.
 */
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.SqlQueryTool;
using Belverel.DataSync.Studio.SqlTableTool.Models;
using System;
using System.Data;
using System.Linq;

namespace Belverel.DataSync.Studio.SqlTableTool
{
    public partial class SqlTableWindow : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Always the first choice in the Data Type combo column; ScriptTable has no case for it,
        /// so it falls into the Text/VarString default.
        /// </summary>
        private const string NOT_SET = "<NONE>";

        public string SchemaName => SchemaNameCommand.ControlValue;

        public string TableName => TableNameCommand.ControlValue;

        public string ConnectionLibrary { get; set; }
        public string DbEngine { get; set; }

        
        /// <summary>
        /// The lookup keys are the category and name given to the command constructors in
        /// InitializeComponent, joined with a dot; if the result is not a BarComboBoxCommand the
        /// 'as' cast yields null.
        /// </summary>
        public ActiproSoftware.UIStudio.Bar.BarComboBoxCommand DataBaseTypeCommand => barManager1.Commands["Table.DatabaseType"] as ActiproSoftware.UIStudio.Bar.BarComboBoxCommand;

        public ActiproSoftware.UIStudio.Bar.BarTextBoxCommand SchemaNameCommand => barManager1.Commands["Table.Schema"] as ActiproSoftware.UIStudio.Bar.BarTextBoxCommand;

        public ActiproSoftware.UIStudio.Bar.BarTextBoxCommand TableNameCommand => barManager1.Commands["Table.Table"] as ActiproSoftware.UIStudio.Bar.BarTextBoxCommand;
  
        public System.Windows.Forms.DataGridView DataGrid => dataGridView1;        

        /// <summary>
        /// Null until Setup assigns the grid's DataSource, so every toolbar handler that reads it
        /// depends on Setup having run.
        /// </summary>
        public DataTable DataTable => DataGrid.DataSource as DataTable;

        public ActiproSoftware.SyntaxEditor.SyntaxEditor Editor => queryWindow1.CodeEditor;

        /// <summary>
        /// -1 means no scaling has been recorded yet; ScaleControl replaces it once and FormatGrid
        /// reads it for column widths.
        /// </summary>
        private float scaleX = -1;

        /// <summary>
        /// Leaves the grid and query window empty; a caller using this constructor must call Setup
        /// before any toolbar command works.
        /// </summary>
        public SqlTableWindow()
        {
            InitializeComponent();
            this.barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
        }

        public SqlTableWindow(IDataSourceSecurityService securityService, DataSchema schema, ConnectionRegistryItem connection, string dbEngine, string schemaName, string tableName)
        {
            InitializeComponent();
            this.barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
            Setup(securityService, schema, connection, dbEngine, schemaName, tableName);
        }

        /// <summary>
        /// The schema must not be null because its Map is iterated; a null connection skips
        /// connecting but still builds the grid.
        /// </summary>
        public void Setup(IDataSourceSecurityService securityService, DataSchema schema, ConnectionRegistryItem connection, string dbEngine, string schemaName, string tableName)
        {
            SchemaNameCommand.ControlValue = schemaName;
            TableNameCommand.ControlValue = tableName;
            DataBaseTypeCommand.ControlValue = dbEngine;

            if (connection != null)
            {
                // A missing ConnectionString parameter passes null to DataSyncSqlConnectionString;
                // if the resolved string is null no connection is attempted.
                var conn = new DataSyncSqlConnectionString(securityService, connection.Parameters.FirstOrDefault(p => p.Name == "ConnectionString")?.Value).GetConnectionString();
                var name = connection.Parameters.FirstOrDefault(p => p.Name == "ProviderName")?.Value;

                if (conn != null)
                {
                    // Maps the reader's assembly-qualified type name to an ADO.NET provider; both
                    // the OleDb reader and the SQL reader use OleDb, while the Ado reader uses the
                    // stored ProviderName.
                    switch (connection.DataType)
                    {
                        case "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers":
                            queryWindow1.Connect("System.Data.Odbc", conn);
                            break;
                        case "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers":
                        case "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers":
                            queryWindow1.Connect("System.Data.OleDb", conn);
                            break;
                        case "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers":
                            queryWindow1.Connect("System.Data.SqlClient", conn);
                            break;
                        case "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado":
                            queryWindow1.Connect(name, conn);
                            break;
                        default:
                            // Other reader types connect only when their BaseType is the Ado
                            // reader; Type.GetType is called with throwOnError true, so an
                            // unloadable type throws here.
                            if (connection.BaseType == "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado")
                            {
                                // The value is discarded; the property is only read before the
                                // provider type is loaded.
                                var _ = ProviderRepository.ProviderList;

                                var dataType = Type.GetType(connection.DataType, true);

                                // CreateInstance with a null argument list calls the type's
                                // parameterless constructor.
                                var provider = dataType.InvokeMember(dataType.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, null, null, System.Globalization.CultureInfo.CurrentCulture);

                                // If GetProviderFactory returns something other than
                                // AdoDbProviderFactory, the 'as' cast passes null to Connect.
                                var providerFactory = dataType.InvokeMember("GetProviderFactory", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, provider, new object[] { name }, System.Globalization.CultureInfo.CurrentCulture) as Providers.Ado.AdoDbProviderFactory;

                                queryWindow1.Connect(providerFactory, conn);
                            }
                            break;
                    }
                }
            }

            DataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DataGrid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            DataGrid.MouseUp += DataGrid_MouseUp;

            // Gives the editor SQL syntax highlighting from a lexer definition embedded in this
            // assembly.
            Editor.Document.LoadLanguageFromXml(GetType().Assembly.GetManifestResourceStream("Belverel.DataSync.Studio.SqlQueryTool.Languages.Dynamic.Lexers.ActiproSoftware.SQL.xml"), 0);

            var dt = new SqlTableDataTable();

            foreach (var item in schema.Map)
            {
                var r = dt.NewRow();
                
                r["Primary"] = item.Unique;
                // Only unique Int32 columns become identities: a unique Int32 gives Primary true
                // and Identity true, a unique Guid gives Primary true and Identity false.
                r["Identity"] = item.Unique && item.DataType == typeof(int);
                r["Column Name"] = item.ColumnNameA.Trim();
                r["Data Type"] = item.DataType.FullName;
                r["Allow Null"] = item.AllowNull;
                // A length of 0 or less is stored as DBNull, and ScriptTable then leaves the
                // column's Length unassigned.
                r["Length"] = item.Length > 0 ? (object)item.Length : DBNull.Value;

                // Primary key columns are forced to disallow nulls, whatever the source map says.
                if (item.Unique)
                {
                    r["Allow Null"] = false;
                }

                dt.Rows.Add(r);
            }
            
            // Binding comes before FormatGrid because the grid creates its columns from the
            // DataTable on binding, and FormatGrid works on those columns.
            dataGridView1.DataSource = dt;

            FormatGrid(dt, DataGrid);
        }

        private void FormatGrid(DataTable dt, System.Windows.Forms.DataGridView dg)
        {
            // Column width is 150 times the first horizontal scale factor seen by ScaleControl (or 1
            // if none has been seen yet), so a factor of 1.25 gives 187 pixels.
            var width = (int)(150 * (scaleX == -1 ? 1 : scaleX));

            for (var i = 0; i < dg.ColumnCount; i++)
            {
                var columnName = dg.Columns[i].Name;

                switch (columnName)
                {
                    case "Column Name":
                        // Column widths come from the width computed above, so they follow the
                        // first scale factor recorded by ScaleControl.
                        dg.Columns[i].HeaderText = dg.Columns[i].Name;
                        dg.Columns[i].Width = width;
                        break;
                    case "Data Type":

                        // DataPropertyName is taken from the DataTable column at the same index,
                        // which relies on the grid columns being in table column order.
                        var col = new System.Windows.Forms.DataGridViewComboBoxColumn
                        {
                            DataPropertyName = dt.Columns[i].ColumnName,
                            HeaderText = dg.Columns[i].Name,
                            Name = dg.Columns[i].Name
                        };

                        col.Items.Clear();
                        col.Items.Add(NOT_SET);

                        foreach (var item in DataTypeList.GetDataTypeList())
                        {
                            col.Items.Add(item);
                        }

                        // Inserting before removing keeps index i pointing at the new combo
                        // column, so the loop continues with the right column.
                        dg.Columns.Insert(i, col);
                        dg.Columns.RemoveAt(i + 1);
                        dg.Columns[i].Width = width;

                        break;
                }

                // Sorting is disabled on every column so the grid row index stays equal to the
                // DataTable row index, which the move commands and the order of the scripted
                // columns rely on.
                dg.Columns[i].SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            }

            dg.AllowUserToAddRows = true;
            dg.AllowUserToDeleteRows = true;
        }

        /// <summary>
        /// Dispatches on the command's full "Category.Name" string; unknown commands do nothing.
        /// </summary>
        private void barManager1_CommandClick(object sender, ActiproSoftware.UIStudio.Bar.BarCommandLinkEventArgs e)
        {
            var command = e.Command.FullName;
            
            switch (command)
            {
                case "Table.ScriptCreateTable":
                    ScriptTable();
                    break;

                case "Table.LowerCaseColumnNames":
                    foreach (var row in DataTable.Rows.Cast<DataRow>())
                    {
                        // ToLower uses the current culture; non-string cells such as DBNull on new
                        // rows are skipped.
                        if (row["Column Name"] is string s) row["Column Name"] = s.ToLower();
                    }
                    break;
                case "Table.TitleCaseColumnNames":
                    foreach (var row in DataTable.Rows.Cast<DataRow>())
                    {
                        if (row["Column Name"] is string s)
                        {
                            // ToTitleCase capitalises each word's first letter and leaves
                            // all-uppercase words as they are; a trailing "id" is then forced
                            // upper, so "customerid" becomes "Customerid" and then "CustomerID".
                            var str = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ToTitleCase(s);
                            if (str.EndsWith("id", StringComparison.OrdinalIgnoreCase))
                            {
                                str = str.Substring(0, str.Length - 2) + "ID";
                            }
                            row["Column Name"] = str;
                        }
                    }
                    break;
                case "Table.RemoveSpaceColumnNames":
                    foreach (var row in DataTable.Rows.Cast<DataRow>())
                    {
                        if (row["Column Name"] is string s) row["Column Name"] = s.Replace(" ", string.Empty);
                    }
                    break;
                case "Column.MoveDown":

                    // CanMove keeps the swap inside the table; afterwards the current cell is
                    // moved to the swapped row in the same column so the selection follows the
                    // moved row.
                    if (CanMove(DataTable.Rows.Count, DataGrid.CurrentRow.Index, 1))
                    {
                        var currentRow = MoveRow(DataTable, DataGrid.CurrentRow.Index, 1);
                        DataGrid.CurrentCell = DataGrid.Rows[currentRow].Cells[DataGrid.CurrentCell.ColumnIndex];
                    }

                    break;
                case "Column.MoveUp":

                    if (CanMove(DataTable.Rows.Count, DataGrid.CurrentRow.Index, -1))
                    {
                        var currentRow = MoveRow(DataTable, DataGrid.CurrentRow.Index, -1);
                        DataGrid.CurrentCell = DataGrid.Rows[currentRow].Cells[DataGrid.CurrentCell.ColumnIndex];
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A single left click on a cell makes it current and starts editing with its text
        /// selected, so combo and text cells open without a second click.
        /// </summary>
        private void DataGrid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var hti = DataGrid.HitTest(e.X, e.Y);

                if (hti != null && hti.Type == System.Windows.Forms.DataGridViewHitTestType.Cell && hti.RowIndex > -1 && hti.ColumnIndex > -1)
                {
                    var cell = DataGrid.Rows[hti.RowIndex].Cells[hti.ColumnIndex];

                    if (cell != null)
                    {
                        DataGrid.CurrentCell = cell;
                        DataGrid.BeginEdit(true);
                    }
                }
            }
        }

        /// <summary>
        /// Each row needs non-null Column Name, Allow Null, Identity, Primary and Data Type values,
        /// since the direct casts below fail on DBNull.
        /// </summary>
        private void ScriptTable()
        {
            var schema = new DbSchemaGenerator();

            var table = new DbSchemaTable
            {
                Schema = SchemaName,
                Name = TableName
            };

            var hash = new HashHelper(HashHelper.HashType.MD5);

            foreach (DataRow r in DataTable.Rows)
            {
                var col = new DbSchemaTableColumn
                {
                    Name = (string)r["Column Name"],
                    NotNull = !(bool)r["Allow Null"],
                    Identity = (bool)r["Identity"],
                    PrimaryKey = (bool)r["Primary"]
                };

                if (r["Length"] != DBNull.Value)
                {
                    col.Length = (int)r["Length"];
                }

                // Floating types get precision 8 and scale 4, Decimal gets 18 and 8; Int16 and
                // Int32 share Integer, and the three date types share DateTime.
                switch ((string)r["Data Type"])
                {
                    case "System.Int64":
                        col.Type = DbSchemaColumnDataType.BigInteger;
                        break;
                    case "System.Int16":
                    case "System.Int32":
                        col.Type = DbSchemaColumnDataType.Integer;
                        break;
                    case "System.Byte":
                        col.Type = DbSchemaColumnDataType.TinyInt;
                        break;
                    case "System.Boolean":
                        col.Type = DbSchemaColumnDataType.Boolean;
                        break;
                    case "System.Single":
                    case "System.Double":
                        col.Type = DbSchemaColumnDataType.Double;
                        col.Precision = 8;
                        col.Scale = 4;
                        break;
                    case "System.Decimal":
                        col.Type = DbSchemaColumnDataType.Decimal;
                        col.Precision = 18;
                        col.Scale = 8;
                        break;
                    case "System.Guid":
                        col.Type = DbSchemaColumnDataType.UniqueIdentifier;
                        break;
                    case "Belverel.DataSync.Date":
                    case "System.DateTime":
                    case "System.DateTimeOffset":
                        col.Type = DbSchemaColumnDataType.DateTime;
                        break;
                    case "System.Byte[]":
                        col.Type = DbSchemaColumnDataType.Blob;
                        break;
                    default:
                        // Strings, "<NONE>" and unknown types become Text when Length is -1 or
                        // over 1000, and VarString otherwise.
                        if (col.Length == -1 || col.Length > 1000)
                        {
                            col.Type = DbSchemaColumnDataType.Text;
                        }
                        else
                        {
                            col.Type = DbSchemaColumnDataType.VarString;
                        }
                        break;
                }

                table.Columns.Add(col);
            }

            // The query is deferred and is evaluated again for Any and for each Select below.
            var columns = table.Columns.Where(c=>c.PrimaryKey);

            if (columns.Any())
            {
                // The key name is "PK_", the schema and table joined with "_", then "_" and the
                // first six characters of the MD5 string of the key column names; the same key
                // columns give the same name each time.
                var s = Utility.CombineString("_", table.Schema, table.Name);
                var h = hash.GetHashAsString(DataSchemaTypeConverter.ConvertTo<string>(columns.Select(p => p.Name).ToArray())).Substring(0, 6);

                table.Indexes.Add(new DbSchemaTableColumnIndex
                {
                    Name = "PK_" + s + "_" + h,
                    PrimaryKey = true,
                    Type = DbSchemaTableColumnIndexType.Constraint,
                    Unique = true,
                    Clustered = true,
                    Columns = columns.Select(p => p.Name).ToArray()
                });
            }

            // "SQL Server" and any value other than PostgreSQL or MySQL produce a SqlClient
            // script.
            var engineType = DbSchemaGenerator.DbEngineType.SqlClient;

            switch (DataBaseTypeCommand.ControlValue)
            {
                case "PostgreSQL":
                    engineType = DbSchemaGenerator.DbEngineType.Npgsql;
                    break;
                case "MySQL":
                    engineType = DbSchemaGenerator.DbEngineType.MySql;
                    break;
                default:
                    break;
            }

            // Replaces the whole editor text rather than appending to it.
            Editor.Document.Text = schema.ScriptTable(engineType, table);
        }

        /// <summary>
        /// Only the first horizontal factor is kept; later scalings still pass to the base class
        /// but do not change scaleX.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            if (scaleX == -1)
            {
                scaleX = factor.Width;
            }

            base.ScaleControl(factor, specified);
        }

        /// <summary>
        /// Swaps two rows by copying every row's values, clearing the table and adding them all
        /// back in the new order, then returns the moved row's new index; a SystemException during
        /// this returns 0.
        /// </summary>
        private int MoveRow(DataTable dt, int index, int direction)
        {
            try
            {
                if (dt != null)
                {
                    var data = new object[dt.Rows.Count];

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        data[i] = dt.Rows[i].ItemArray;
                    }

                    var tempVal = data[index];
                    data[index] = data[index + direction];
                    data[index + direction] = tempVal;

                    dt.Rows.Clear();

                    foreach (object[] item in data)
                    {
                        dt.Rows.Add(item);
                    }

                    return index + direction;
                }

            }
            catch (SystemException)
            {
                // ignored
            }
            return 0;
        }

        /// <summary>
        /// Checks the target index stays in range: with count 5, index 4 cannot move down (5 &lt;=
        /// 4 fails) and index 0 cannot move up (-1 &gt;= 0 fails).
        /// </summary>
        private bool CanMove(int count, int index, int direction)
        {
            if (direction > 0)
            {
                if (index + 1 <= count - 1) return true;
            }
            else
            {
                if (index - 1 >= 0) return true;
            }

            return false;
        }
    }
}
