/*
 * Connects three parts: a table canvas, a criteria grid bound to the canvas's ColumnTable, and a
 * read-only SQL editor. When the canvas objects change, FormatGrid rebuilds the grid's single
 * table style and then calls DataTable_Updated. That call raises the grid's ColumnsMoved, which
 * copies Canvas.SQLText into the editor, as OnSQLChanged also does. Dropping a table records its
 * database and connection name, which Execute and ServerName then use. Server lookups and run
 * requests are passed on to whoever subscribes to OnSqlServer and OnMenuActionCommand.
 */
namespace Belverel.SQLTools.QueryDesigner
{
    using ActiproSoftware.SyntaxEditor;
    using Belverel.SQLTools.Common;
    using Belverel.SQLTools.Controls;
    using Belverel.SQLTools.Explorer;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Query designer window: table canvas on top, with a tab control below holding the criteria
    /// grid and the generated SQL. The SQL is read-only here and is rewritten only when the canvas
    /// or grid reports a change.
    /// </summary>
    public class Designer : ScriptWindow
    {
        /// <summary>
        /// Column widths kept by position across FormatGrid rebuilds; 0 means use that column's
        /// default. Widths follow position, not column name, and a table with more than 1000
        /// columns would run past the array.
        /// </summary>
        private int[] columWidths = new int[0x3e8];
        private TabControl tabControl1;
        private TabPage tabPage1;
        private Splitter splitter1;
        private Canvas canvas1;
        /// <summary>
        /// Criteria grid; its DataTable is the canvas's ColumnTable, bound in the constructor.
        /// </summary>
        private DataGrid2 Grid;
        private SyntaxEditor syntaxEditor;
        private TabPage tabDesign;
        private TabPage tabSQL;
        /// <summary>
        /// Starts as master and is replaced by each Canvas_OnDropTable; Execute looks the database
        /// up by this name.
        /// </summary>
        private string _databaseName;
        private string _serverName;
        private Container components;

        /// <summary>
        /// Used both when a table is dropped and when the canvas itself asks for a server; a null
        /// return is handled in both places.
        /// </summary>
        public event ServerEventHandler OnSqlServer;

        /// <summary>
        /// Raised with MenuActionCommand.Execute and this window's Title when the canvas asks to
        /// run the query.
        /// </summary>
        public event MenuActionEventHander OnMenuActionCommand;

        public Designer(string title) : base(title)
        {
            this._title = title;
            // Queries run against this database until a table is dropped from another one.
            this._databaseName = "master";
            this.InitializeComponent();
            // The generated SQL can only be viewed and copied; Copy is the only context-menu
            // entry.
            this.Editor.Document.ReadOnly = true;
            this.Editor.SplitType = SyntaxEditorSplitType.None;
            this.Editor.ContextMenu = new ContextMenu();
            this.Editor.ContextMenu.MenuItems.Add("Copy", new EventHandler(this.Edit_Copy));
            // Dispose removes each handler added here, so a new subscription needs a matching
            // removal there.
            this.Canvas.OnSQLChanged += new EventHandler(this.canvas1_OnSQLChanged);
            this.Canvas.OnCanvasObjectsChanged += new EventHandler(this.Canvas_OnCanvasObjectsChanged);
            this.Canvas.OnDropTable += new Canvas.DropTableEventHandler(this.Canvas_OnDropTable);
            this.Canvas.OnColumnsChanged += new EventHandler(this.Canvas_OnColumnsChanged);
            this.Canvas.OnExecute += new EventHandler(this.Canvas_OnExecute);
            this.Canvas.OnSqlServer += new ServerEventHandler(this.Canvas_OnSqlServer);
            this.splitter1.SplitterMoved += new SplitterEventHandler(this.splitter1_SplitterMoved);
            this.Editor.Document.SyntaxLanguageLoading += new SyntaxLanguageEventHandler(this.Editor_SyntaxLanguageLoading);
            // The SQL language definition is read from an XML resource embedded in this assembly
            // under the manifest name given.
            this.Editor.Document.LoadLanguageFromXml(base.GetType().Assembly.GetManifestResourceStream("Belverel.SQLTools.Explorer.Controls.SQL.xml"), SyntaxLanguageFileFormat.Xml);
            // Bound only after InitializeComponent, whose null assignment the setter ignores.
            this.Grid.DataTable = this.Canvas.ColumnTable;
            // Subscribed after binding, so the ColumnsMoved raised by that first DataTable
            // assignment reaches no handler; the editor is filled by the OnCanvasObjectsChanged
            // call below.
            this.Grid.ColumnsMoved += new EventHandler(this.Grid_ColumnsMoved);
            // The tab control height is set on Load, once the window's final height is known.
            this.Load += new EventHandler(this.Designer_Load);
            // Must follow InitializeComponent, which sets Courier New 10 first.
            this.syntaxEditor.Font = new Font(Global.ApplicationSettings.EditorFontFamily, (float) Global.ApplicationSettings.EditorFontSize);
            // Builds the grid's first table style before the window is shown.
            this.Canvas_OnCanvasObjectsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the current selection in the editor's selected view; this is the Copy entry of
        /// the editor's context menu.
        /// </summary>
        private void Edit_Copy(object sender, EventArgs e)
        {
            this.Editor.SelectedView.CopyToClipboard();
        }

        /// <summary>
        /// Picks the text to run, selection first, then passes it to the base Execute overload
        /// together with the database object named by _databaseName. For example, a selection of
        /// "SELECT 1" runs as "SELECT 1\n".
        /// </summary>
        public override void Execute(SqlServer server, ResultsWindow results)
        {
            string str = string.Empty;
            if (this.Editor.SelectedView.Selection != null)
            {
                str = this.Editor.SelectedView.SelectedText + "\n";
            }
            // An empty or whitespace-only selection falls back to the whole text, and nothing runs
            // if that is blank too. A newline is appended either way.
            if (str.Trim().Length == 0)
            {
                str = this.Editor.Text + "\n";
            }
            if (str.Trim().Length != 0)
            {
                // Uses the database of the last dropped table, or master.
                this.Execute(server.Databases[this._databaseName], results, str);
            }
        }

        private void Editor_SyntaxLanguageLoading(object sender, SyntaxLanguageEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        /// <summary>
        /// Undoes the constructor's wiring: unmaps the grid's column styles, then removes every
        /// event handler it added, before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Column styles are unmapped, as FormatGrid does, before the grid is torn down.
                if (this.Grid.DataGrid.TableStyles.Count > 0)
                {
                    foreach (DataGridColumnStyle style in this.Grid.DataGrid.TableStyles[0].GridColumnStyles)
                    {
                        style.MappingName = string.Empty;
                    }
                }
                this.Canvas.OnSQLChanged -= new EventHandler(this.canvas1_OnSQLChanged);
                this.Canvas.OnCanvasObjectsChanged -= new EventHandler(this.Canvas_OnCanvasObjectsChanged);
                this.Canvas.OnDropTable -= new Canvas.DropTableEventHandler(this.Canvas_OnDropTable);
                this.Canvas.OnColumnsChanged -= new EventHandler(this.Canvas_OnColumnsChanged);
                this.Canvas.OnExecute -= new EventHandler(this.Canvas_OnExecute);
                this.Canvas.OnSqlServer -= new ServerEventHandler(this.Canvas_OnSqlServer);
                this.splitter1.SplitterMoved -= new SplitterEventHandler(this.splitter1_SplitterMoved);
                this.Editor.Document.SyntaxLanguageLoading -= new SyntaxLanguageEventHandler(this.Editor_SyntaxLanguageLoading);
                this.Grid.ColumnsMoved -= new EventHandler(this.Grid_ColumnsMoved);
                this.Load -= new EventHandler(this.Designer_Load);
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The canvas is added first and the tab control last. Docking handles the last-added
        /// control first, so the tab control takes the bottom, the splitter sits just above it, and
        /// the canvas fills the rest. The 200 px tab height is replaced in Designer_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabDesign = new TabPage();
            this.Grid = new DataGrid2();
            this.tabSQL = new TabPage();
            this.syntaxEditor = new SyntaxEditor();
            this.tabPage1 = new TabPage();
            this.splitter1 = new Splitter();
            this.canvas1 = new Canvas();
            this.tabControl1.SuspendLayout();
            this.tabDesign.SuspendLayout();
            this.tabSQL.SuspendLayout();
            base.SuspendLayout();
            this.tabControl1.Appearance = TabAppearance.FlatButtons;
            this.tabControl1.Controls.Add(this.tabDesign);
            this.tabControl1.Controls.Add(this.tabSQL);
            this.tabControl1.Dock = DockStyle.Bottom;
            this.tabControl1.HotTrack = true;
            this.tabControl1.Location = new Point(0, 0xe0);
            this.tabControl1.Multiline = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(0x1e4, 200);
            this.tabControl1.TabIndex = 2;
            this.tabDesign.Controls.Add(this.Grid);
            this.tabDesign.Location = new Point(4, 0x19);
            this.tabDesign.Name = "tabDesign";
            this.tabDesign.Size = new Size(0x1dc, 0xab);
            this.tabDesign.TabIndex = 0;
            this.tabDesign.Text = "Design";
            this.Grid.DataTable = null;
            this.Grid.Dock = DockStyle.Fill;
            this.Grid.Location = new Point(0, 0);
            this.Grid.Name = "Grid";
            this.Grid.Size = new Size(0x1dc, 0xab);
            this.Grid.TabIndex = 0;
            this.tabSQL.Controls.Add(this.syntaxEditor);
            this.tabSQL.Location = new Point(4, 0x19);
            this.tabSQL.Name = "tabSQL";
            this.tabSQL.Size = new Size(0x1dc, 0xab);
            this.tabSQL.TabIndex = 1;
            this.tabSQL.Text = "SQL";
            this.syntaxEditor.Dock = DockStyle.Fill;
            this.syntaxEditor.Font = new Font("Courier New", 10f);
            this.syntaxEditor.Document.LineModificationMarkingEnabled = true;
            this.syntaxEditor.Location = new Point(0, 0);
            this.syntaxEditor.Name = "syntaxEditor";
            this.syntaxEditor.Size = new Size(0x1dc, 0xab);
            this.syntaxEditor.TabIndex = 0;
            this.tabPage1.Location = new Point(4, 0x16);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new Size(340, 0x4a);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.splitter1.BackColor = SystemColors.Control;
            this.splitter1.Dock = DockStyle.Bottom;
            this.splitter1.Location = new Point(0, 0xdd);
            this.splitter1.MinSize = 50;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new Size(0x1e4, 3);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            this.canvas1.AllowDrop = true;
            this.canvas1.BackColor = Color.White;
            this.canvas1.Dock = DockStyle.Fill;
            this.canvas1.Location = new Point(0, 0);
            this.canvas1.Name = "canvas1";
            this.canvas1.Size = new Size(0x1e4, 0xdd);
            this.canvas1.TabIndex = 0;
            this.Controls.Add(this.canvas1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.tabControl1);
            this.Name = "Designer";
            this.Size = new Size(0x1e4, 0x1a8);
            this.tabControl1.ResumeLayout(false);
            this.tabDesign.ResumeLayout(false);
            this.tabSQL.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Replaces the whole editor text with the canvas's SQL. Grid_ColumnsMoved uses it too, so
        /// the editor always shows the canvas's current SQL.
        /// </summary>
        private void canvas1_OnSQLChanged(object sender, EventArgs e)
        {
            this.Editor.Text = this.Canvas.SQLText;
        }

        /// <summary>
        /// Replaces the grid's only table style with one built from dt's columns. readOnly is set
        /// on the style and on the text-box columns; the combo and check-box columns do not take it
        /// individually.
        /// </summary>
        private void FormatGrid(DataTable dt, DataGrid dg, bool readOnly)
        {
            // Remember the widths the user set before the style is replaced, so a rebuild keeps
            // them.
            if (dg.TableStyles.Count > 0)
            {
                // Widths are saved by index, so after a column is added or removed the old widths
                // land on different columns.
                for (int i = 0; i < dg.TableStyles[0].GridColumnStyles.Count; i++)
                {
                    this.columWidths[i] = dg.TableStyles[0].GridColumnStyles[i].Width;
                }
            }
            // One column style per table column, chosen by column name. Default widths: Table 100,
            // Output 50, SortType and Or1–Or3 75, Column 150, all others 100.
            DataGridTableStyle style = new DataGridTableStyle();
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                DataGridComboBoxColumn column;
                DataGridTextBoxColumn gridColumnStyle;
                // Names are matched exactly and case-sensitively; any other name falls through to
                // the plain text column after the switch.
                switch (dt.Columns[j].ColumnName)
                {
                    case "Table":
                        // Being a DropDownList combo, its Commit writes the chosen item's text
                        // back as a string.
                        column = new DataGridComboBoxColumn(ComboBoxStyle.DropDownList);
                        column.MappingName = dt.Columns[j].ColumnName;
                        column.NullText = string.Empty;
                        column.HeaderText = dt.Columns[j].Caption;
                        // A stored width of 0 counts as never set, so the default of 100 is used.
                        if (this.columWidths[j] == 0)
                        {
                            column.Width = 100;
                        }
                        else
                        {
                            column.Width = this.columWidths[j];
                        }
                        // The Table drop-down lists the canvas tables as of this call; FormatGrid
                        // reruns whenever the canvas objects change.
                        foreach (TableObject current in this.Canvas.DatabaseObjects)
                        {
                            column.ComboBox.Items.Add(current.Table);
                        }
                        style.GridColumnStyles.Add(column);
                        // continue skips the default text-column code after the switch.
                        continue;

                    case "Output":
                        // Output is shown as a check box rather than text.
                        DataGridBoolColumn boolColumn = new DataGridBoolColumn();
                        boolColumn.MappingName = dt.Columns[j].ColumnName;
                        boolColumn.HeaderText = dt.Columns[j].Caption;
                        // Output is only checked or unchecked, never an indeterminate null state.
                        boolColumn.AllowNull = false;
                        if (this.columWidths[j] == 0)
                        {
                            boolColumn.Width = 50;
                        }
                        else
                        {
                            boolColumn.Width = this.columWidths[j];
                        }
                        style.GridColumnStyles.Add(boolColumn);
                        continue;

                    case "SortType":
                        column = new DataGridComboBoxColumn(ComboBoxStyle.DropDownList);
                        column.MappingName = dt.Columns[j].ColumnName;
                        column.NullText = string.Empty;
                        column.HeaderText = dt.Columns[j].Caption;
                        if (this.columWidths[j] == 0)
                        {
                            // 0x4b is 75 px, the default shared by SortType and the Or columns.
                            column.Width = 0x4b;
                        }
                        else
                        {
                            column.Width = this.columWidths[j];
                        }
                        // The empty entry lets the user clear the sort.
                        column.ComboBox.Items.Add("");
                        column.ComboBox.Items.Add("Ascending");
                        column.ComboBox.Items.Add("Descending");
                        style.GridColumnStyles.Add(column);
                        continue;

                    // All three Or columns share the header "Or..." instead of their captions, and
                    // are told apart only by position.
                    case "Or1":
                    case "Or2":
                    case "Or3":
                        gridColumnStyle = new DataGridTextBoxColumn();
                        gridColumnStyle.MappingName = dt.Columns[j].ColumnName;
                        gridColumnStyle.HeaderText = "Or...";
                        if (this.columWidths[j] == 0)
                        {
                            gridColumnStyle.Width = 0x4b;
                        }
                        else
                        {
                            gridColumnStyle.Width = this.columWidths[j];
                        }
                        gridColumnStyle.Alignment = HorizontalAlignment.Left;
                        gridColumnStyle.ReadOnly = readOnly;
                        gridColumnStyle.NullText = string.Empty;
                        style.GridColumnStyles.Add(gridColumnStyle);
                        continue;

                    case "Column":
                        gridColumnStyle = new DataGridTextBoxColumn();
                        gridColumnStyle.MappingName = dt.Columns[j].ColumnName;
                        gridColumnStyle.HeaderText = dt.Columns[j].Caption;
                        if (this.columWidths[j] == 0)
                        {
                            gridColumnStyle.Width = 150;
                        }
                        else
                        {
                            gridColumnStyle.Width = this.columWidths[j];
                        }
                        gridColumnStyle.Alignment = HorizontalAlignment.Left;
                        gridColumnStyle.ReadOnly = readOnly;
                        gridColumnStyle.NullText = string.Empty;
                        style.GridColumnStyles.Add(gridColumnStyle);
                        continue;
                }
                // Reached only when no case matched, for example a column named Criteria gets a
                // 100 px text column.
                gridColumnStyle = new DataGridTextBoxColumn();
                gridColumnStyle.MappingName = dt.Columns[j].ColumnName;
                gridColumnStyle.HeaderText = dt.Columns[j].Caption;
                if (this.columWidths[j] == 0)
                {
                    gridColumnStyle.Width = 100;
                }
                else
                {
                    gridColumnStyle.Width = this.columWidths[j];
                }
                gridColumnStyle.Alignment = HorizontalAlignment.Left;
                gridColumnStyle.ReadOnly = readOnly;
                gridColumnStyle.NullText = string.Empty;
                style.GridColumnStyles.Add(gridColumnStyle);
            }
            // DataGrid applies a table style only when its MappingName equals the bound table's
            // name.
            style.MappingName = dt.TableName;
            style.AllowSorting = false;
            style.ReadOnly = readOnly;
            // The old column styles are unmapped before the collection is cleared.
            if (dg.TableStyles.Count > 0)
            {
                foreach (DataGridColumnStyle style2 in dg.TableStyles[0].GridColumnStyles)
                {
                    style2.MappingName = string.Empty;
                }
            }
            // Clearing before adding keeps exactly one style, so TableStyles[0] is this style for
            // the next rebuild and for Dispose.
            dg.TableStyles.Clear();
            dg.TableStyles.Add(style);
        }

        /// <summary>
        /// A full rebuild, so the Table drop-down lists the canvas's current tables.
        /// DataTable_Updated then refreshes the move buttons and, through ColumnsMoved, reloads the
        /// editor text.
        /// </summary>
        private void Canvas_OnCanvasObjectsChanged(object sender, EventArgs e)
        {
            this.FormatGrid(this.Canvas.ColumnTable, this.Grid.DataGrid, false);
            this.Grid.DataTable_Updated();
        }

        /// <summary>
        /// Redraws the canvas after the splitter changes its size.
        /// </summary>
        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            this.Canvas.Invalidate();
        }

        /// <summary>
        /// Heights under 100 give a tab height of 0, since 99/100 is 0.
        /// </summary>
        private void Designer_Load(object sender, EventArgs e)
        {
            // Integer division rounds down to whole hundreds first: a height of 424 gives 424/100
            // = 4, then 4*50 = 200 px for the tabs.
            this.tabControl1.Height = (this.Height / 100) * 50;
        }

        /// <summary>
        /// Turns a dropped tree node into a Table holding the object's database, name and column
        /// names, after asking OnSqlServer for the server to search.
        /// </summary>
        private Table Canvas_OnDropTable(NodeInfo nInfo)
        {
            // Recorded before the server lookup, so Execute and ServerName switch to this database
            // even when null is returned.
            this._databaseName = nInfo.Database;
            this._serverName = nInfo.ConnectionName;
            if (this.OnSqlServer != null)
            {
                SqlServer server = this.OnSqlServer(this);
                if (server != null)
                {
                    // Looks the dropped object up in the database named by the node.
                    SqlObject obj2 = Global.GetSqlObjectFromName(server.Databases[nInfo.Database], nInfo);
                    if (obj2 != null)
                    {
                        // The column list is emptied first, so it ends up holding only the columns
                        // added below.
                        Table item = new Table(obj2.Database.Name, obj2.Name);
                        item.ColumnList.Items.Clear();
                        // Only tables and views contribute columns; any other object yields a
                        // Table with an empty column list.
                        if (obj2 is SqlTable)
                        {
                            foreach (SqlColumn column in ((SqlTable) obj2).Columns)
                            {
                                item.ColumnList.Items.Add(column.Name);
                            }
                        }
                        if (obj2 is SqlView)
                        {
                            foreach (SqlColumn column2 in ((SqlView) obj2).Columns)
                            {
                                item.ColumnList.Items.Add(column2.Name);
                            }
                        }
                        return item;
                    }
                }
            }
            // Null when nothing handles OnSqlServer, no server comes back, or the object is not
            // found.
            return null;
        }

        /// <summary>
        /// Unlike an object change, this keeps the current table style, so column widths and Table
        /// items stay as they are. It only refreshes the buttons and reloads the SQL.
        /// </summary>
        private void Canvas_OnColumnsChanged(object sender, EventArgs e)
        {
            this.Grid.DataTable_Updated();
        }

        /// <summary>
        /// The original sender and args are passed through unchanged.
        /// </summary>
        private void Grid_ColumnsMoved(object sender, EventArgs e)
        {
            // Reloads the editor from Canvas.SQLText on every current-cell change in the grid,
            // since ColumnsMoved fires for those too.
            this.canvas1_OnSQLChanged(sender, e);
        }

        /// <summary>
        /// Does nothing when no one subscribes to OnMenuActionCommand.
        /// </summary>
        private void Canvas_OnExecute(object sender, EventArgs e)
        {
            if (this.OnMenuActionCommand != null)
            {
                this.OnMenuActionCommand(this, MenuActionCommand.Execute, this.Title);
            }
        }

        /// <summary>
        /// Passes the canvas's server request on to this window's subscribers with the canvas's own
        /// sender.
        /// </summary>
        private SqlServer Canvas_OnSqlServer(object sender)
        {
            if (this.OnSqlServer != null)
            {
                return this.OnSqlServer(sender);
            }
            // Null when nothing subscribes to OnSqlServer.
            return null;
        }

        /// <summary>
        /// The designer's SQL editor, used by Execute, the Copy menu and the SQL tab.
        /// </summary>
        public override SyntaxEditor Editor
        {
            get
            {
                return this.syntaxEditor;
            }
        }

        /// <summary>
        /// Set from the connection name of the last dropped table's node.
        /// </summary>
        public override string ServerName
        {
            get
            {
                // Null until a table has been dropped.
                return this._serverName;
            }
        }

        /// <summary>
        /// The constructor, Dispose and all handlers reach the canvas through this property.
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                return this.canvas1;
            }
        }

        /// <summary>
        /// Signature of OnMenuActionCommand; name carries the window title when raised from
        /// Canvas_OnExecute.
        /// </summary>
        public delegate void MenuActionEventHander(object sender, MenuActionCommand command, string name);
    }
}
