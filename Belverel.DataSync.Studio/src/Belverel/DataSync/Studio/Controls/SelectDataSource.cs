/*
 * Hosts the data-source panel for one side of a sync project. Until a reader is open it shows a
 * clickable "Connect Data Source" placeholder; once one is open it shows a tree of the reader's
 * schema columns above a property grid for the reader's settings. Readers arrive from the connect
 * dialog, from a dropped connection item or supported file, or from callers through
 * OpenDataSource, which stores the reader, lookups, calculated columns and schema and then calls
 * UpdateView to rebuild the tree. On side A, toolbar and context-menu commands edit lookups and
 * calculated columns by changing the stored collections in place and then reopening the same
 * reader. Checking tree nodes raises AddItemToMap and RemoveItemFromMap, while the one-argument
 * SynchroniseMap pushes an outside mapping back into the check boxes with the AfterCheck handler
 * detached.
 */
using ActiproSoftware.ComponentModel;
using ActiproSoftware.Docking;
using ActiproSoftware.Shared.TextMarkers;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.UIStudio.Bar;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Properties;
using Belverel.DataSync.Studio.ServerExplorer;
using Belverel.DataSync.TokenStore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Controls
{
    internal partial class SelectDataSource : UserControl
    {
        /// <summary>
        /// Win32 call that reads a scroll bar's thumb position. It is called only through
        /// TryGetScrollPos, which UpdateView uses to note where the tree was scrolled before its
        /// nodes are cleared.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetScrollPos(int hWnd, int nBar);

        /// <summary>
        /// Win32 call that moves a scroll bar's thumb. UpdateView's finally block calls it through
        /// TrySetScrollPos to put the tree back at its earlier vertical offset after a rebuild.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

        // user32 is missing under Mono on Linux: the scroll position is then neither read nor restored.
        private static int TryGetScrollPos(IntPtr hWnd, int nBar)
        {
            // Returns 0 on failure. The matching set call then fails in the same way, so the tree
            // simply stays wherever the rebuild leaves it.
            try { return GetScrollPos((int)hWnd, nBar); }
            catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException) { return 0; }
        }

        /// <summary>
        /// Only the two loader exceptions are swallowed; any other exception from the call
        /// propagates out of UpdateView's finally block.
        /// </summary>
        private static void TrySetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw)
        {
            try { SetScrollPos(hWnd, nBar, nPos, bRedraw); }
            catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException) { }
        }

        /// <summary>
        /// Values passed as nBar: 0 selects the horizontal bar and 1 the vertical bar. UpdateView
        /// reads both but writes back only the vertical one.
        /// </summary>
        private const int SB_HORZ = 0x0;
        private const int SB_VERT = 0x1;

        /// <summary>
        /// Datasource Side
        /// </summary>
        public DataSchemaSide Side { get; set; }

        /// <summary>
        /// Positions into imageList in the order InitializeComponent registers its images, so each
        /// value must stay in step with that order. Besides choosing icons, AfterCheck and
        /// SynchroniseMap compare a node's ImageIndex with Folder, TableFunction and
        /// DynamicFunction to tell group nodes from column nodes. Changing a node's icon therefore
        /// also changes how its check box behaves.
        /// </summary>
        enum ImageIndex
        {
            Folder = 0,
            TableFunction = 1,
            DynamicFunction = 2,
            Column = 3,
            Lookup = 4,
            Dynamic = 5,
            Computed = 6,
            KeyColumn = 7,
            LookupKeyColumn = 8
        };

        #region Events

        /// <summary>
        /// Raised by treeView1_NodeMouseDoubleClick for schema-column and lookup-column nodes.
        /// Group nodes and lookup key columns have a null Tag and raise nothing.
        /// </summary>
        public event EventHandler<DataSchemaItemEventArgs> ItemDoubleClick;
        /// <summary>
        /// Raised from OpenDataSource after UpdateView, when both DataSource and Schema are
        /// non-null. If the schema load fails and no map was passed in, Schema stays null and
        /// nothing is raised.
        /// </summary>
        public event EventHandler DataSourceLoaded;
        /// <summary>
        /// Raised by the Data.Preview toolbar command and by the Preview Data context-menu item.
        /// The control does not show any data itself.
        /// </summary>
        public event EventHandler PreviewData;
        /// <summary>
        /// Raised after every value edit in the property grid. Typing in the grid's filter text box
        /// writes to DataSource.FilterExpression directly and does not raise it.
        /// </summary>
        public event EventHandler PropertyChanged;
        /// <summary>
        /// Raised by the Data.Refresh command when a reader is open, and by the Refresh Schema menu
        /// item, which appears only after TreeView_MouseUp has found a reader. The control reloads
        /// nothing itself in response.
        /// </summary>
        public event EventHandler UserRefreshDataSource;

        /// <summary>
        /// Raised through AddToMap and RemoveFromMap when the user checks or unchecks column nodes.
        /// The one-argument SynchroniseMap detaches the AfterCheck handler while it sets check
        /// boxes, so pushing a map in that way raises neither event.
        /// </summary>
        public event EventHandler<DataSchemaItemEventArgs> AddItemToMap;
        public event EventHandler<DataSchemaItemEventArgs> RemoveItemFromMap;

        #endregion

        /// <summary>
        /// Dynamic Expression Source
        /// </summary>
        private Func<string> GetDynamicSource;

        /// <summary>
        /// Compiler Message Callback
        /// </summary>
        private Action<string> CompilerMessage;

        /// <summary>
        /// Data Source object
        /// </summary>
        public IDataSourceReader DataSource { get; private set; }

        /// <summary>
        /// Lookups shown as children of their source columns. OpenDataSource stores the collection
        /// object it is given, and the add, edit and delete paths here change that same object in
        /// place before reopening the reader.
        /// </summary>
        public ICollection<DataLookup> Lookups { get; private set; }

        /// <summary>
        /// Calculated columns listed under the Calculated Columns group on side A. OpenDataSource
        /// stores the collection as given; the add, edit and delete paths change it in place and
        /// then reopen the reader so the tree is rebuilt.
        /// </summary>
        public ICollection<DataCalculatedColumn> CalculatedColumns { get; private set; }

        /// <summary>
        /// Schema currently shown. OpenDataSource first sets it to its map argument. UpdateView
        /// then keeps it, swaps in a precompiled schema, runs it through the side-A transform, or
        /// loads the reader's default schema when it is null.
        /// </summary>
        public DataSchema Schema { get; private set; }

        /// <summary>
        /// Sets up side A with no dynamic-source callback and no compiler callback, so UpdateView
        /// on this instance skips the schema transform and uses the reader's schema as it is.
        /// </summary>
        public SelectDataSource()
		{
			InitializeComponent();

            SetUp(null, null, DataSchemaSide.DataSourceA);
		}

        /// <summary>
        /// getDynamicSource supplies the transform code that is passed to DataTransform and to the
        /// calculated-column dialog. side decides whether the lookup and calculated-column commands
        /// are built at all.
        /// </summary>
        public SelectDataSource(Func<string> getDynamicSource, Action<string> compilerMessage, DataSchemaSide side)
        {
            InitializeComponent();

            SetUp(getDynamicSource, compilerMessage, side);
        }

        /// <summary>
        /// These commands and their links are created only on side A. On every other side all eight
        /// fields stay null, which is why UpdateLookupStates and Dispose test them before use.
        /// </summary>
        private ActiproSoftware.UIStudio.Bar.BarButtonCommand AddCalculatedColumnCommand;
        private ActiproSoftware.UIStudio.Bar.BarButtonCommand DeleteCalculatedColumnCommand;

        /// <summary>
        /// Only the links are placed on the toolbar and disposed. UpdateLookupStates switches
        /// Enabled on the links, not on the commands.
        /// </summary>
        private ActiproSoftware.UIStudio.Bar.BarButtonLink AddCalculatedColumnCommandLink;
        private ActiproSoftware.UIStudio.Bar.BarButtonLink DeleteCalculatedColumnCommandLink;

        /// <summary>
        /// Add Lookup also serves as Edit Lookup: ToolBar_CommandClick edits the existing lookup
        /// when the selected column already carries a LookupName.
        /// </summary>
        private ActiproSoftware.UIStudio.Bar.BarButtonCommand AddLookupCommand;
        private ActiproSoftware.UIStudio.Bar.BarButtonCommand DeleteLookupCommand;

        private ActiproSoftware.UIStudio.Bar.BarButtonLink AddLookupCommandLink;
        private ActiproSoftware.UIStudio.Bar.BarButtonLink DeleteLookupCommandLink;

        /// <summary>
        /// Shared by both constructors. It must run after InitializeComponent because it wires
        /// handlers onto the designer-created controls. It leaves the control in its empty state,
        /// with the loading, error and info labels hidden.
        /// </summary>
        private void SetUp(Func<string> getDynamicSource, Action<string> compilerMessage, DataSchemaSide side)
        {
            this.SetFont();

            // Side is stored first because the side-A toolbar block and the filter box visibility
            // below both read it.
            Side = side;

            GetDynamicSource = getDynamicSource;
            CompilerMessage = compilerMessage;
            // Puts the loading label above the tree and the error label in the split container's
            // upper panel, so it is not covered when Loading() shows it.
            labelLoading.BringToFront();
            labelLoading.Visible = false;
            labelError.Visible = false;
            labelInfo.Text = string.Empty;
            labelInfo.Visible = false;
            // Nodes carry only integer image indexes (see ImageIndex), so they can only resolve to
            // icons if the tree uses this list.
            treeWithMenu1.TreeView.ImageList = imageList;

            // MouseDown selects the node under the cursor so that MouseMove can start a drag with
            // it. MouseUp opens the context menu.
            treeWithMenu1.TreeView.MouseDown += this.treeView1_MouseDown;
            treeWithMenu1.TreeView.MouseUp += TreeView_MouseUp;
            treeWithMenu1.TreeView.MouseMove += treeView1_MouseMove;
            treeWithMenu1.TreeView.NodeMouseDoubleClick += this.treeView1_NodeMouseDoubleClick;
            treeWithMenu1.TreeView.AfterSelect += this.TreeView_AfterSelect;
            // This is the handler that SynchroniseMap, and the handler itself, detach while they
            // set check boxes.
            treeWithMenu1.TreeView.AfterCheck += this.TreeView_AfterCheck;

            // The same drag handlers are attached to the inner tree, its wrapper and the error
            // label, so a drop is accepted whichever of them is visible. After an error, the tree
            // is hidden and labelError covers the area.
            treeWithMenu1.TreeView.AllowDrop = true;
            treeWithMenu1.TreeView.DragOver += TreeView_DragOver;
            treeWithMenu1.TreeView.DragDrop += TreeView_DragDrop;

            treeWithMenu1.AllowDrop = true;
            treeWithMenu1.DragOver += TreeView_DragOver;
            treeWithMenu1.DragDrop += TreeView_DragDrop;

            // Typing here only recolours nodes (see FilterNodes); no node is removed from the
            // tree.
            treeWithMenu1.TextBox.Cue = "< Filter Columns >";
            treeWithMenu1.TextBox.TextChanged += this.TextBox_TextChanged;

            labelError.AllowDrop = true;
            labelError.DragOver += TreeView_DragOver;
            labelError.DragDrop += TreeView_DragDrop;

            // Every toolbar button, including the side-A buttons created below, arrives here and
            // is dispatched by its Category.Name string.
            treeWithMenu1.CommandBarCommand += this.ToolBar_CommandClick;

            // Lookups and calculated columns are side-A features, so no other side gets buttons
            // for them.
            if (Side == DataSchemaSide.DataSourceA)
            {
                // Each command starts disabled; UpdateLookupStates later decides what is enabled
                // for the selected node.
                AddCalculatedColumnCommand = new BarButtonCommand("Data", "Add Calculated Column", "Add Calculated Column")
                {
                    Image = Resources.toolbar_function_icon,
                    Enabled = false
                };

                // BeginAGroup starts a new group on the toolbar for the calculated-column pair.
                // The lookup pair below starts another group.
                AddCalculatedColumnCommandLink = new BarButtonLink(AddCalculatedColumnCommand)
                {
                    BeginAGroup = true,
                    DisplayStyle = BarCommandLinkDisplayStyle.TextOnlyInMenus
                };

                DeleteCalculatedColumnCommand = new BarButtonCommand("Data", "Delete Calculated Column", "Delete Calculated Column")
                {
                    Image = Resources.toolbar_function_delete_icon,
                    Enabled = false
                };

                DeleteCalculatedColumnCommandLink = new BarButtonLink(DeleteCalculatedColumnCommand)
                {
                    DisplayStyle = BarCommandLinkDisplayStyle.TextOnlyInMenus
                };

                AddLookupCommand = new BarButtonCommand("Data", "Add Lookup", "Add Lookup")
                {
                    Image = Resources.toolbar_lookup_icon,
                    Enabled = false
                };

                AddLookupCommandLink = new BarButtonLink(AddLookupCommand)
                {
                    BeginAGroup = true,
                    DisplayStyle = BarCommandLinkDisplayStyle.TextOnlyInMenus
                };

                DeleteLookupCommand = new BarButtonCommand("Data", "Delete Lookup", "Delete Lookup")
                {
                    Image = Resources.toolbar_lookup_delete_icon,
                    Enabled = false
                };

                DeleteLookupCommandLink = new BarButtonLink(DeleteLookupCommand)
                {
                    DisplayStyle = BarCommandLinkDisplayStyle.TextOnlyInMenus
                };

                // The links go onto the first docked toolbar of the tree wrapper.
                // ToolBar_CommandClick matches them as Data.<name>, so renaming a command also
                // means renaming its case label.
                treeWithMenu1.BarManager.DockableToolBars[0].CommandLinks.Add(AddCalculatedColumnCommandLink);
                treeWithMenu1.BarManager.DockableToolBars[0].CommandLinks.Add(DeleteCalculatedColumnCommandLink);
                treeWithMenu1.BarManager.DockableToolBars[0].CommandLinks.Add(AddLookupCommandLink);
                treeWithMenu1.BarManager.DockableToolBars[0].CommandLinks.Add(DeleteLookupCommandLink);
            }

            // The grid edits its selected object directly; this handler only passes the change on
            // as PropertyChanged.
            propertyGrid1.PropertyGrid.PropertyValueChanged += this.propertyGrid1_PropertyValueChanged;
            propertyGrid1.TextBox.Cue = "< Data Source Client Side Filter Expression >";
            // The client-side filter box is shown only on side A, although its handler works on
            // any side.
            propertyGrid1.TextBoxVisible = side == DataSchemaSide.DataSourceA;
            // Every keystroke is written straight into the open reader's FilterExpression. With no
            // reader open, the text stays only in the box, and UpdateView later overwrites the box
            // from the reader when it rebuilds.
            propertyGrid1.TextBox.TextChanged += (args, e) =>
            {
                if (DataSource != null)
                    DataSource.FilterExpression = propertyGrid1.TextBox.Text;
            };

            // Keeps the grid above any other control in the split container's lower panel.
            propertyGrid1.BringToFront();

            // The placeholder panel works as a large connect button and as a drop target for
            // connections and files.
            panel1.Paint += this.panel1_Paint;
            panel1.Click += this.panel1_Click;
            panel1.DragOver += this.Panel1_DragOver;
            panel1.DragDrop += this.Panel1_DragDrop;
            panel1.AllowDrop = true;

            // Repaints the placeholder whenever the splitter moves, so its centred drawing is
            // redone.
            splitContainer1.SplitterMoved += this.splitContainer1_SplitterMoved;

            // With no node selected and no Schema loaded yet, this leaves every side-A command
            // disabled.
            UpdateLookupStates(null);
        }

        /// <summary>
        /// The text is lowercased once here, so FilterNodes compares lowercase text at every level.
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            var searchText = treeWithMenu1.TextBox.Text.ToLower();
            FilterNodes(searchText, treeWithMenu1.TreeView.Nodes);
        }

        /// <summary>
        /// Recolours nodes instead of hiding them: matching nodes keep ControlText and the rest
        /// turn LightGray. The match is a case-insensitive substring test on the node's whole
        /// label, which includes the bracketed type part, so a filter of "string" marks every
        /// string column. Top-level group nodes are never recoloured. Example: the filter "id"
        /// keeps "CustomerID [String, NULL]" dark and greys "Name [String, NULL]".
        /// </summary>
        private void FilterNodes(string text, TreeNodeCollection nodes)
        {
            if (nodes == null) return;

            foreach (TreeNode node in nodes)
            {
                // Children are handled first, so a nested lookup column is recoloured on its own
                // text even when its parent column does not match.
                if (node.Nodes != null)
                    FilterNodes(text, node.Nodes);

                if (node != null && node.Parent != null)
                {
                    // An empty filter sets every non-root node back to ControlText.
                    node.ForeColor = text.Length == 0 || node.Text.ToLower().Contains(text) ? SystemColors.ControlText : Color.LightGray;
                }
            }
        }

        /// <summary>
        /// Drop handler for the placeholder panel. Unlike TreeView_DragDrop, it never builds a
        /// lookup; every accepted drop replaces the data source. Only the first dropped file is
        /// used, and only if it exists and has one of the listed extensions; anything else is
        /// ignored.
        /// </summary>
        private void Panel1_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // The wait cursor covers creating the reader and loading its schema in
                // OpenDataSource; the finally block restores it even if either step throws.
                Cursor = Cursors.WaitCursor;

                if (e.Data.GetDataPresent(typeof(ConnectionWrapper)))
                {
                    var value = (ConnectionWrapper)e.Data.GetData(typeof(ConnectionWrapper));
                    // GetReader builds the reader from the dropped connection item using the
                    // project's current services. fromCache is false here, as for every newly
                    // opened reader, while rebuilds after edits pass true.
                    OpenDataSource(value.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Sync Supported File Types 
                    // .txt, .csv, .xml, .xlsx, .xls

                    var data = (Array)e.Data.GetData(DataFormats.FileDrop);
                    if (data != null)
                    {
                        if (data.Length > 0)
                        {
                            // Only element 0 is read; any further files in the same drop are
                            // ignored.
                            string fileName = data.GetValue(0).ToString();
                            if (!string.IsNullOrWhiteSpace(fileName) && System.IO.File.Exists(fileName))
                            {
                                // Lowercased so that the extension matches the switch regardless
                                // of case; for example, DATA.CSV goes to the CSV reader.
                                string extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();

                                switch (extension)
                                {
                                    case ".txt":
                                    case ".csv":
                                        {
                                            // Each case names its provider type by
                                            // assembly-qualified name and passes the path as a
                                            // parameter. The .xls provider takes it under the key
                                            // ExcelFileName; every other provider takes it under
                                            // FileName.
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);

                                            // The separator is passed as its brace-wrapped key,
                                            // for example {SemiColon}, not as the character
                                            // itself.
                                            var detectedSeperator = AutoDetectCsvSeperator(fileName);
                                            if (!string.IsNullOrEmpty(detectedSeperator))
                                                cw.Parameters.Add("CsvSeperator", detectedSeperator);

                                            OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                        }
                                        break;
                                    case ".xml":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.XmlDataSet.XmlDataSetSourceReader, Belverel.DataSync.Providers"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);
                                            OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                        }
                                        break;
                                    case ".xlsx":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.OpenXML.OpenXMLDataSourceReader, Belverel.DataSync.Providers.OpenXML"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);
                                            OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                        }
                                        break;
                                    case ".xls":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Sample.ExcelDataSourceReader, Belverel.DataSync.Sample"
                                                }
                                            };
                                            cw.Parameters.Add("ExcelFileName", fileName);
                                            OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                        }
                                        break;
                                    case ".dsprj":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.DataSyncProject.DataSyncProjectDataSourceReader, Belverel.DataSync.Providers"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);
                                            OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                        }
                                        break;
                                    default:
                                        // Do Nothing
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Applies the same acceptance rules as TreeView_DragOver, but to the placeholder panel.
        /// When the effect is left as None, the drop is not delivered to Panel1_DragDrop.
        /// </summary>
        private void Panel1_DragOver(object sender, DragEventArgs e)
        {
            if (!this.Focused)
            {
                this.Focus();
            }

            // A connection item is always accepted while no reader is open, since it would become
            // the data source.
            if (e.Data.GetDataPresent(typeof(ConnectionWrapper)))
            {
                if (DataSource == null)
                {
                    e.Effect = DragDropEffects.Link;
                    return;
                }

                // While a reader is open, the node under the cursor is selected as the drag moves,
                // so the column a lookup would attach to is highlighted.
                var pt = treeWithMenu1.TreeView.PointToClient(new Point(e.X, e.Y));
                var treeNode = treeWithMenu1.TreeView.GetNodeAt(pt);
                if (treeNode != null)
                {
                    if (treeWithMenu1.TreeView.SelectedNode != treeNode)
                    {
                        treeWithMenu1.TreeView.SelectedNode = treeNode;
                    }

                    // Group nodes have no parent. A drop there replaces the whole data source, so
                    // it is allowed.
                    if (treeNode.Parent == null)
                    {
                        e.Effect = DragDropEffects.Link;
                        return;
                    }

                    // Over a column, only a plain one qualifies; dynamic columns and columns that
                    // already have a lookup refuse the drop. Lookup child nodes carry a
                    // DataLookupColumn or null, so they refuse it too.
                    var dsi = treeNode != null ? treeNode.Tag as DataSchemaItem : null;
                    if (dsi != null && !dsi.Dynamic && string.IsNullOrEmpty(dsi.LookupName))
                    {
                        e.Effect = DragDropEffects.Link;
                        return;
                    }
                }
            }

            // Files are tested against columns in the same way, but over a group node or empty
            // space they are accepted only while no reader is open.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var pt = treeWithMenu1.TreeView.PointToClient(new Point(e.X, e.Y));
                var treeViewHitTestInfo = treeWithMenu1.TreeView.HitTest(pt);

                if (treeViewHitTestInfo != null && treeViewHitTestInfo.Node != null)
                {
                    treeWithMenu1.TreeView.SelectedNode = treeViewHitTestInfo.Node;

                    var dsi = treeViewHitTestInfo.Node != null ? treeViewHitTestInfo.Node.Tag as DataSchemaItem : null;
                    if (dsi != null && !dsi.Dynamic && string.IsNullOrEmpty(dsi.LookupName))
                    {
                        e.Effect = DragDropEffects.Link;
                        return;
                    }
                }

                if (DataSource == null)
                {
                    e.Effect = DragDropEffects.Link;
                    return;
                }
            }

            // Everything else is refused, including a connection item dragged over empty space
            // while a reader is open.
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// A drop onto a plain column on side A becomes a lookup on that column through
        /// ApplyLookup; any other drop replaces the data source through OpenDataSource. Connection
        /// items and dropped files follow the same two routes, with files first wrapped in a
        /// ConnectionWrapper for their provider.
        /// </summary>
        private void TreeView_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                var pt = treeWithMenu1.TreeView.PointToClient(new Point(e.X, e.Y));
                var treeViewHitTestInfo = treeWithMenu1.TreeView.HitTest(pt);
                // The node under the drop point also becomes the selected node, which the toolbar
                // and context-menu paths read later.
                var treeNode = treeWithMenu1.TreeView.SelectedNode = treeViewHitTestInfo.Node;
                var dsi = treeNode != null ? treeNode.Tag as DataSchemaItem : null;
                // hit is true only for a schema-column node under the drop point on side A. It
                // does not look at LookupName; the drag-over rules are what keep columns that
                // already have a lookup from reaching this point.
                var hit = treeNode != null && treeNode.Tag != null && treeNode.Tag is DataSchemaItem && treeViewHitTestInfo != null && treeViewHitTestInfo.Node == treeNode && Side == DataSchemaSide.DataSourceA;

                if (e.Data.GetDataPresent(typeof(ConnectionWrapper)))
                {
                    // Open Connection Item
                    var value = (ConnectionWrapper)e.Data.GetData(typeof(ConnectionWrapper));

                    // A connection dropped onto a dynamic column ends here without any change.
                    if (dsi != null)
                    {
                        if (dsi.Dynamic)
                            return;
                    }

                    if (hit)
                    {
                        var reader = value.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties);
                        // A null reader leaves the tree as it was.
                        if (reader != null)
                        {
                            ApplyLookup(dsi, reader);
                        }
                    }
                    else
                    {
                        // Replaces the current reader; the two-argument OpenDataSource reattaches
                        // the project's lookups and calculated columns to the new one.
                        OpenDataSource(value.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Open File Item
                    // Sync Supported File Types 
                    // .txt, .csv, .xml, .xlsx, .xls
                    
                    var data = (Array)e.Data.GetData(DataFormats.FileDrop);
                    if (data != null)
                    {
                        if (data.Length > 0)
                        {
                            // As on the panel, only the first dropped file counts.
                            string fileName = data.GetValue(0).ToString();
                            if (!string.IsNullOrWhiteSpace(fileName) && System.IO.File.Exists(fileName))
                            {
                                string extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();

                                switch (extension)
                                {
                                    case ".txt":
                                    case ".csv":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);

                                            var detectedSeperator = AutoDetectCsvSeperator(fileName);
                                            if (!string.IsNullOrEmpty(detectedSeperator))
                                                cw.Parameters.Add("CsvSeperator", detectedSeperator);

                                            // On a side-A column, the file's reader becomes the
                                            // source of a new lookup instead of the main data
                                            // source.
                                            if (hit)
                                            {
                                                var reader = cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties);
                                                if (reader != null)
                                                {
                                                    ApplyLookup(dsi, reader);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                            }
                                        }
                                        break;
                                    case ".xml":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.XmlDataSet.XmlDataSetSourceReader, Belverel.DataSync.Providers"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);
                                            if (hit)
                                            {
                                                var reader = cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties);
                                                if (reader != null)
                                                {
                                                    ApplyLookup(dsi, reader);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                            }
                                        }
                                        break;
                                    case ".xlsx":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.OpenXML.OpenXMLDataSourceReader, Belverel.DataSync.Providers.OpenXML"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);
                                            if (hit)
                                            {
                                                var reader = cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties);
                                                if (reader != null)
                                                {
                                                    ApplyLookup(dsi, reader);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                            }
                                        }
                                        break;
                                    case ".xls":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Sample.ExcelDataSourceReader, Belverel.DataSync.Sample"
                                                }
                                            };
                                            cw.Parameters.Add("ExcelFileName", fileName);
                                            if (hit)
                                            {
                                                var reader = cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties);
                                                if (reader != null)
                                                {
                                                    ApplyLookup(dsi, reader);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                            }
                                        }
                                        break;
                                    case ".dsprj":
                                        {
                                            var cw = new ConnectionWrapper
                                            {
                                                Item = new ConnectionRegistryItem
                                                {
                                                    DataType = "Belverel.DataSync.Providers.DataSyncProject.DataSyncProjectDataSourceReader, Belverel.DataSync.Providers"
                                                }
                                            };
                                            cw.Parameters.Add("FileName", fileName);
                                            if (hit)
                                            {
                                                var reader = cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties);
                                                if (reader != null)
                                                {
                                                    ApplyLookup(dsi, reader);
                                                }
                                            }
                                            else
                                            {
                                                OpenDataSource(cw.GetReader(TokenStoreService, SecurityService, ConnectionRegistry, ValueStoreService, ProjectProperties), false);
                                            }
                                        }
                                        break;
                                    default:
                                        // Do Nothing
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Decides the drag effect over the tree, its wrapper and the error label. Link is the only
        /// effect ever granted; when None is left, DragDrop is not raised.
        /// </summary>
        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            if (!this.Focused)
            {
                this.Focus();
            }

            // A node dragged out of this tree carries a DataSchemaItem or DataLookupColumn. It
            // matches neither format tested here, so it is refused.
            if (e.Data.GetDataPresent(typeof(ConnectionWrapper)))
            {
                if (DataSource == null)
                {
                    e.Effect = DragDropEffects.Link;
                    return;
                }

                // With a reader open, the outcome depends on the node under the cursor, found by
                // position in tree coordinates.
                var pt = treeWithMenu1.TreeView.PointToClient(new Point(e.X, e.Y));
                var treeNode = treeWithMenu1.TreeView.GetNodeAt(pt);
                if (treeNode != null)
                {
                    if (treeWithMenu1.TreeView.SelectedNode != treeNode)
                    {
                        treeWithMenu1.TreeView.SelectedNode = treeNode;
                    }

                    // Group nodes accept a connection, which would replace the whole source.
                    if (treeNode.Parent == null)
                    {
                        e.Effect = DragDropEffects.Link;
                        return;
                    }

                    var dsi = treeNode != null ? treeNode.Tag as DataSchemaItem : null;
                    if (dsi != null && !dsi.Dynamic && string.IsNullOrEmpty(dsi.LookupName))
                    {
                        e.Effect = DragDropEffects.Link;
                        return;
                    }
                }
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var pt = treeWithMenu1.TreeView.PointToClient(new Point(e.X, e.Y));
                var treeViewHitTestInfo = treeWithMenu1.TreeView.HitTest(pt);

                if (treeViewHitTestInfo != null && treeViewHitTestInfo.Node != null)
                {
                    treeWithMenu1.TreeView.SelectedNode = treeViewHitTestInfo.Node;

                    var dsi = treeViewHitTestInfo.Node != null ? treeViewHitTestInfo.Node.Tag as DataSchemaItem : null;
                    // Files dropped on a qualifying column become a lookup source on drop.
                    if (dsi != null && !dsi.Dynamic && string.IsNullOrEmpty(dsi.LookupName))
                    {
                        e.Effect = DragDropEffects.Link;
                        return;
                    }
                }

                // Over group nodes or empty space, a file is only accepted as a new main source
                // while nothing is open.
                if (DataSource == null)
                {
                    e.Effect = DragDropEffects.Link;
                    return;
                }
            }

            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Detaches itself first, because it sets Checked on other nodes and would otherwise be
        /// re-entered once for each change; the finally block reattaches it even if a map listener
        /// throws. Group nodes, recognised by image index, only push checks downwards: checking one
        /// checks and maps each unchecked child, and unchecking one leaves its children as they
        /// are. A column node sets its group's check to whether all its siblings are checked, then
        /// raises AddItemToMap or RemoveItemFromMap.
        /// </summary>
        private void TreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeWithMenu1.TreeView.AfterCheck -= this.TreeView_AfterCheck;

            try
            {
                if (e.Node != null)
                {
                    // Whether a node is a group is decided by its icon, not its depth. Lookup
                    // column children sit under a column node and are treated as columns.
                    if (e.Node.ImageIndex == (int)ImageIndex.Folder || e.Node.ImageIndex == (int)ImageIndex.TableFunction || e.Node.ImageIndex == (int)ImageIndex.DynamicFunction)
                    {
                        // Check or UnCheck all children
                        foreach (TreeNode n in e.Node.Nodes)
                        {
                            // Children that are already checked are skipped, so AddItemToMap is
                            // not raised twice for the same column.
                            if (e.Node.Checked && !n.Checked)
                            {
                                n.Checked = e.Node.Checked;
                                AddToMap(n);
                            }
                        }
                    }
                    else
                    {
                        bool foundAll = true;

                        // Example: in a group of three columns with two already checked, checking
                        // the third makes foundAll true and checks the group; unchecking any of
                        // the three clears it.
                        if (e.Node.Parent != null)
                        {
                            // Check if all children are checked
                            foreach (var n in e.Node.Parent.Nodes)
                            {
                                if (!((TreeNode)n).Checked)
                                {
                                    foundAll = false;
                                    break;
                                }
                            }

                            // Only a group parent is updated. A column parent of lookup children
                            // keeps its own check state.
                            if (e.Node.Parent.ImageIndex == (int)ImageIndex.Folder || e.Node.Parent.ImageIndex == (int)ImageIndex.TableFunction || e.Node.Parent.ImageIndex == (int)ImageIndex.DynamicFunction)
                            {
                                e.Node.Parent.Checked = foundAll;
                            }
                        }

                        // Raised after the group check has been adjusted. That group change raises
                        // nothing itself, because this handler is detached.
                        if (e.Node.Checked)
                        {
                            AddToMap(e.Node);
                        }
                        else
                        {
                            RemoveFromMap(e.Node);
                        }
                    }
                }
            }
            finally
            {
                treeWithMenu1.TreeView.AfterCheck += this.TreeView_AfterCheck;
            }
        }

        /// <summary>
        /// Lookup column nodes carry a DataLookupColumn, which is converted with ToDataSchemaItem
        /// so listeners always receive a DataSchemaItem. Lookup key columns and group nodes have a
        /// null Tag and raise nothing.
        /// </summary>
        private void AddToMap(TreeNode node)
        {
            if (node != null)
            {
                var data = node.Tag as DataSchemaItem;
                if (data != null)
                {
                    AddItemToMap?.Invoke(this, new DataSchemaItemEventArgs(data));
                }
                else
                {
                    var lookupData = node.Tag as DataLookupColumn;
                    if (lookupData != null)
                    {
                        AddItemToMap?.Invoke(this, new DataSchemaItemEventArgs(lookupData.ToDataSchemaItem()));
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of AddToMap for unchecked nodes, with the same conversion for lookup columns.
        /// </summary>
        private void RemoveFromMap(TreeNode node)
        {
            if (node != null)
            {
                var data = node.Tag as DataSchemaItem;
                if (data != null)
                {
                    RemoveItemFromMap?.Invoke(this, new DataSchemaItemEventArgs(data));
                }
                else
                {
                    var lookupData = node.Tag as DataLookupColumn;
                    if (lookupData != null)
                    {
                        RemoveItemFromMap?.Invoke(this, new DataSchemaItemEventArgs(lookupData.ToDataSchemaItem()));
                    }
                }
            }
        }

        /// <summary>
        /// Check the current schema with the items in the treeview
        /// </summary>
        /// <param name="map"></param>
        public void SynchroniseMap(DataSchema map)
        {
            // Stays detached for the whole update, so setting check boxes from the map raises no
            // AddItemToMap or RemoveItemFromMap back to the caller.
            treeWithMenu1.TreeView.AfterCheck -= this.TreeView_AfterCheck;

            try
            {
                // A null map changes nothing, and the current checks stay as they are.
                if (map != null)
                {
                    // Column check states are set first; the Columns group is then checked only if
                    // every child ended up checked.
                    SynchroniseMap(map, treeWithMenu1.TreeView.Nodes);

                    foreach (TreeNode node in treeWithMenu1.TreeView.Nodes)
                    {
                        // Only Folder-icon roots, that is the Columns group, are recomputed here.
                        // The other groups are not recomputed by this loop.
                        if (node.ImageIndex == (int)ImageIndex.Folder)
                        {
                            var foundAll = true;

                            foreach (var n in node.Nodes)
                            {
                                if (!((TreeNode)n).Checked)
                                {
                                    foundAll = false;
                                    break;
                                }
                            }

                            node.Checked = foundAll;
                        }
                    }
                }
            }
            finally
            {
                treeWithMenu1.TreeView.AfterCheck += this.TreeView_AfterCheck;
            }
        }

        /// <summary>
        /// Public recursive worker. When called directly it does not detach AfterCheck, so the
        /// check boxes it sets raise that handler. A node is checked when some map entry's column
        /// name for this control's side equals the node's Name, which UpdateView sets to the column
        /// name. Example: on side B, a node named Email is checked if any entry has ColumnNameB
        /// equal to Email.
        /// </summary>
        public void SynchroniseMap(DataSchema map, TreeNodeCollection nodes)
        {
            if (map != null)
            {
                if (nodes != null)
                {
                    foreach (TreeNode node in nodes)
                    {
                        if (node.ImageIndex != (int)ImageIndex.Folder
                        )
                        {
                            if (Side == DataSchemaSide.DataSourceA)
                            {
                                node.Checked = map.Map.Exists(dsi => dsi.ColumnNameA == node.Name);
                            }
                            else
                            {
                                node.Checked = map.Map.Exists(dsi => dsi.ColumnNameB == node.Name);
                            }
                        }

                        if (node.Nodes.Count > 0)
                            SynchroniseMap(map, node.Nodes);
                    }
                }
            }
        }

        /// <summary>
        /// The placeholder's drawing is centred on the panel's current size each time it is
        /// painted; invalidating forces that redraw.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            panel1.Invalidate();
        }

        /// <summary>
        /// A click anywhere on the placeholder opens the connect dialog.
        /// </summary>
        private void panel1_Click(object sender, EventArgs e)
        {
            linkSelectDataSource_LinkClicked(sender, null);
        }

        /// <summary>
        /// Draws the placeholder by hand: underlined blue text centred in the panel, a silver line
        /// along the top and bottom edges, and an image 46 pixels above the text. Example: in a 246
        /// by 623 panel with text measuring 120 by 15, x = 123 - 60 = 63 and y = 311 - 7.5 = 303.5,
        /// because the panel halves use integer division; the image goes at (107, 257.5).
        /// </summary>
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            // The font is created on every paint and disposed at the end of the method by the
            // using declaration.
            using var font = new Font(UIFontHelper.Font, FontStyle.Underline);

            var text = "Connect Data Source";
            Size size = panel1.ClientRectangle.Size;

            SizeF stringSize = e.Graphics.MeasureString(text, font);

            float x = (size.Width / 2) - (stringSize.Width / 2);
            float y = (size.Height / 2) - (stringSize.Height / 2);

            e.Graphics.DrawString(text, font, Brushes.Blue, x, y);

            // Border Draw
            e.Graphics.DrawLine(Pens.Silver, 0, 0, size.Width, 0);
            e.Graphics.DrawLine(Pens.Silver, 0, size.Height - 1, size.Width, size.Height - 1);

            // This also uses integer division; the image's left edge sits 16 pixels left of the
            // panel's centre.
            int centeredX = (panel1.Width / 2) - 16;
            var imagePos = y - 46;

            e.Graphics.DrawImage(Resources.data_table, new PointF(centeredX, imagePos));
        }

        #region TreeView Events

        /// <summary>
        /// Every change of selection recomputes which lookup and calculated-column buttons apply.
        /// </summary>
        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateLookupStates(e.Node);
        }

        /// <summary>
        /// Enables the side-A buttons from the selected node. Add Lookup is enabled for any
        /// non-dynamic schema column; Delete Lookup only when that column also has children (its
        /// lookup columns); Delete Calculated Column for a dynamic node named in CalculatedColumns;
        /// and Add Calculated Column whenever a Schema is loaded. A null node disables all except
        /// the last. On sides without these links, every step is skipped.
        /// </summary>
        private void UpdateLookupStates(TreeNode e)
        {
            bool enabled = e != null && e.Tag != null && e.Tag is DataSchemaItem dsi && !dsi.Dynamic;

            if (AddLookupCommandLink != null)
                AddLookupCommandLink.Enabled = enabled ? DefaultableBoolean.True : DefaultableBoolean.False;

            if (DeleteLookupCommandLink != null)
                DeleteLookupCommandLink.Enabled = enabled && e.Nodes.Count > 0 ? DefaultableBoolean.True : DefaultableBoolean.False;

            // Dynamic nodes whose name is not in CalculatedColumns, such as those under Dynamic
            // Columns, leave Delete Calculated Column disabled.
            bool isCalculated = e != null && e.Tag != null && e.Tag is DataSchemaItem dsi2 && dsi2.Dynamic && Exists(CalculatedColumns, dsi2.ColumnName);

            if (AddCalculatedColumnCommandLink != null)
                AddCalculatedColumnCommandLink.Enabled = Schema != null ? DefaultableBoolean.True : DefaultableBoolean.False;

            if (DeleteCalculatedColumnCommandLink != null)
                DeleteCalculatedColumnCommandLink.Enabled = isCalculated ? DefaultableBoolean.True : DefaultableBoolean.False;
        }

        #endregion

        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Selet DataSource Panel and TreeNode Events

        /// <summary>
        /// Central dispatcher for the toolbar commands and, through synthetic
        /// BarCommandLinkEventArgs, for the context-menu items. Each case is keyed by Category.Name
        /// and acts on the currently selected node. Edits change Lookups or CalculatedColumns in
        /// place and then reopen the same reader with fromCache true. They pass the current Schema,
        /// except where ApplyLookup passes null.
        /// </summary>
        private void ToolBar_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            switch (e.Command.FullName)
            {
                case "Data.Preview":
                    PreviewData?.Invoke(this, EventArgs.Empty);
                    break;
                case "Data.Connect":
                    // Takes the same path as clicking the placeholder; the event args are not read
                    // there.
                    linkSelectDataSource_LinkClicked(this, new LinkLabelLinkClickedEventArgs(null));
                    break;
                case "Data.Refresh":
                    // With no reader there is nothing to refresh, so no event is raised.
                    if (DataSource != null)
                        UserRefreshDataSource?.Invoke(this, EventArgs.Empty);
                    break;
                case "Data.Delete Calculated Column":
                    var calcNode = treeWithMenu1.TreeView.SelectedNode;
                    // Acts on the selected node. Only a Yes in the confirmation removes the first
                    // calculated column with that name.
                    if (calcNode != null && calcNode.Tag != null)
                    {
                        var dsi = calcNode.Tag as DataSchemaItem;
                        if (dsi != null && MessageBox.Show(this, $"Are you sure you want to remove the calculated column [{dsi.ColumnName}] from this project?", Resources.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            foreach (var i in CalculatedColumns)
                            {
                                if (i.Name == dsi.ColumnName)
                                {
                                    // Breaking out straight after Remove keeps the foreach from
                                    // continuing over the collection it has just changed.
                                    CalculatedColumns.Remove(i);
                                    break;
                                }
                            }

                            // Reopening rebuilds the tree, so the Calculated Columns group no
                            // longer lists the removed column.
                            OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                        }
                    }
                    break;
                case "Data.Delete Lookup":
                    var lookupNode = treeWithMenu1.TreeView.SelectedNode;
                    // The lookup is found by the column's LookupName, which UpdateView set when it
                    // attached the lookup's children.
                    if (lookupNode != null && lookupNode.Tag != null)
                    {
                        var dsi = lookupNode.Tag as DataSchemaItem;
                        if (dsi != null && MessageBox.Show(this, $"Are you sure you want to remove the lookup configuration [{dsi.LookupName}] from this project?", Resources.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            foreach (var lookup in Lookups)
                            {
                                if (lookup.Name == dsi.LookupName)
                                {
                                    // UpdateView only ever sets LookupName and never clears it,
                                    // and the reopen below reuses the same Schema items. Without
                                    // clearing it here, the column would still report a lookup.
                                    dsi.LookupName = null;
                                    Lookups.Remove(lookup);
                                    break;
                                }
                            }

                            OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                        }
                    }
                    break;
                case "Data.Add Calculated Column":
                    var node = treeWithMenu1.TreeView.SelectedNode;
                    // With a schema-column node selected, this edits the calculated column of the
                    // same name, or adds a new one if there is none. With no selection or a group
                    // node selected, it adds a new one. A selected lookup column, whose Tag is not
                    // a DataSchemaItem, does nothing.
                    if (node != null && node.Tag != null)
                    {
                        //Edit existing
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            var item = node.Tag as DataSchemaItem;
                            if (item != null)
                            {
                                // Calculated columns are matched to nodes by name, so a rename in
                                // the dialog changes the entry the rebuilt tree will list under
                                // the new name.
                                var existingCalculatedColumn = CalculatedColumns.FirstOrDefault(l => l.Name == item.ColumnName);
                                if (existingCalculatedColumn != null)
                                {
                                    using (var phCalc = new FCalculatedColumn())
                                    {
                                        phCalc.CalculatedColumnName = existingCalculatedColumn.Name;
                                        phCalc.CalculatedColumnDataType = existingCalculatedColumn.DataType;
                                        phCalc.CalculatedColumnExpression = existingCalculatedColumn.Expression;
                                        // The dialog receives every schema column name except this
                                        // column's own, so keeping the current name does not
                                        // appear in the list as taken.
                                        phCalc.ExistingCalculatedColumnNames = Schema.Map.Where(p => p.ColumnName != existingCalculatedColumn.Name).Select(p => p.ColumnName).ToList();
                                        // The transform code is read when the dialog opens, so the
                                        // dialog works with the current dynamic source.
                                        phCalc.TransformCode = GetDynamicSource.Invoke();
                                        phCalc.Schema = Schema;
                                        if (phCalc.ShowDialog(this) == DialogResult.OK)
                                        {
                                            existingCalculatedColumn.Name = phCalc.CalculatedColumnName;
                                            existingCalculatedColumn.DataType = phCalc.CalculatedColumnDataType;
                                            existingCalculatedColumn.Expression = phCalc.CalculatedColumnExpression;
                                            OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                                        }
                                    }

                                    // Returns so that the add-new dialog below is not opened after
                                    // an edit, whether or not the user confirmed.
                                    return;
                                }

                                using (var phCalc = new FCalculatedColumn())
                                {
                                    // For a new column, every existing schema column name is
                                    // passed.
                                    phCalc.ExistingCalculatedColumnNames = Schema.Map.Select(p => p.ColumnName).ToList();
                                    phCalc.TransformCode = GetDynamicSource.Invoke();
                                    phCalc.Schema = Schema;
                                    if (phCalc.ShowDialog(this) == DialogResult.OK)
                                    {
                                        CalculatedColumns.Add(new DataCalculatedColumn
                                        {
                                            Name = phCalc.CalculatedColumnName,
                                            DataType = phCalc.CalculatedColumnDataType,
                                            Expression = phCalc.CalculatedColumnExpression
                                        });

                                        OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Cursor = Cursors.Default;
                        }
                    }
                    else
                    {
                        //Add new
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            using (var phCalc = new FCalculatedColumn())
                            {
                                phCalc.ExistingCalculatedColumnNames = Schema.Map.Select(p => p.ColumnName).ToList();
                                phCalc.TransformCode = GetDynamicSource.Invoke();
                                phCalc.Schema = Schema;
                                if (phCalc.ShowDialog(this) == DialogResult.OK)
                                {
                                    CalculatedColumns.Add(new DataCalculatedColumn
                                    {
                                        Name = phCalc.CalculatedColumnName,
                                        DataType = phCalc.CalculatedColumnDataType,
                                        Expression = phCalc.CalculatedColumnExpression
                                    });

                                    OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                                }
                            }
                        }
                        finally
                        {
                            Cursor = Cursors.Default;
                        }
                    }
                    break;
                case "Data.Add Lookup":
                    var lookupAddNode = treeWithMenu1.TreeView.SelectedNode;
                    // Edits the lookup already attached to the selected column. When the column
                    // has none, it asks for a lookup source with the connect dialog and hands the
                    // reader to ApplyLookup.
                    if (lookupAddNode != null && lookupAddNode.Tag != null)
                    {
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            var item = lookupAddNode.Tag as DataSchemaItem;
                            if (item != null)
                            {
                                var existingLookup = Lookups.FirstOrDefault(l => l.Name == item.LookupName);
                                if (existingLookup != null)
                                {
                                    var dataSource = existingLookup.DataSource;
                                    // A lookup with no stored reader cannot be edited; the command
                                    // then does nothing.
                                    if (dataSource != null)
                                    {
                                        // The lookup source's schema is loaded (passing true) to
                                        // list its target columns in the dialog.
                                        var lookupSchema = dataSource.GetDefaultDataSchema(true);
                                        using (var frm = new FLookup())
                                        {
                                            frm.DatasourceObject = dataSource;
                                            frm.LookupName = existingLookup.Name;
                                            frm.LookupSourceColumn = existingLookup.FromColumn;
                                            // The dialog handles the type as its full name in
                                            // text; DataTypeConverter.GetType turns the chosen
                                            // name back into a Type.
                                            frm.LookupDataType = existingLookup.DataType.FullName;
                                            frm.LoadTargetColumns(lookupSchema.Map.Select(c => c.ColumnDisplayNameA).ToList());
                                            frm.LookupTargetColumn = existingLookup.ToColumnDisplayName;
                                            frm.ExistingLookupNames = Lookups.Where(p => p.Name != existingLookup.Name).Select(p => p.Name).ToList();
                                            if (frm.ShowDialog(this) == DialogResult.OK)
                                            {
                                                existingLookup.DataType = DataTypeConverter.GetType(frm.LookupDataType);
                                                // The from and to columns are each stored twice, as
                                                // display name and as actual name. The actual target
                                                // name is found by matching the chosen display name
                                                // in the lookup schema.
                                                existingLookup.FromColumnDisplayName = item.ColumnDisplayNameA;
                                                existingLookup.FromColumn = item.ColumnNameA;
                                                existingLookup.ToColumnDisplayName = frm.LookupTargetColumn;
                                                existingLookup.ToColumn = lookupSchema.Map.First(c => c.ColumnDisplayNameA == frm.LookupTargetColumn).ColumnNameA;
                                                existingLookup.Name = frm.LookupName;
                                                // The column list is rebuilt from scratch so that it
                                                // follows the lookup source's current schema.
                                                existingLookup.Columns.Clear();

                                                foreach (var d in lookupSchema.Map)
                                                {
                                                    existingLookup.Columns.Add(new DataLookupColumn(existingLookup.Name, d.ColumnName, d.ColumnDisplayNameA, d.Unique, d.AllowNull, d.Length) { DataType = d.DataType, AllowNull = d.AllowNull });
                                                }

                                                OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                                            }

                                        }
                                        return;
                                    }
                                }
                                else
                                {
                                    // The same connect dialog used for the main source, used here
                                    // only to obtain a reader for the lookup.
                                    using (var lkup = new FConnect2())
                                    {
                                        if (lkup.ShowDialog(this) == DialogResult.OK)
                                        {
                                            var selectedLookup = lkup.GetDataSourceReader();
                                            if (selectedLookup != null)
                                            {
                                                ApplyLookup(item, selectedLookup);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Cursor = Cursors.Default;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Public entry to the add-new calculated-column dialog. It matches the toolbar's add path
        /// but has no wait cursor and no selection check. It requires a loaded Schema and a
        /// GetDynamicSource callback.
        /// </summary>
        public void AddNewCalculatedColumn()
        {
            using (var phCalc = new FCalculatedColumn())
            {
                phCalc.ExistingCalculatedColumnNames = Schema.Map.Select(p => p.ColumnName).ToList();
                phCalc.TransformCode = GetDynamicSource.Invoke();
                phCalc.Schema = Schema;
                if (phCalc.ShowDialog(this) == DialogResult.OK)
                {
                    CalculatedColumns.Add(new DataCalculatedColumn
                    {
                        Name = phCalc.CalculatedColumnName,
                        DataType = phCalc.CalculatedColumnDataType,
                        Expression = phCalc.CalculatedColumnExpression
                    });

                    OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                }
            }
        }

        /// <summary>
        /// Starts a drag of the selected node's Tag while the left button is held; MouseDown has
        /// already selected the node under the cursor. The first root (Columns) and the untagged
        /// group and key-column nodes are never dragged. The data is a DataSchemaItem or
        /// DataLookupColumn offered as Copy, which this control's own drop handlers refuse.
        /// </summary>
        private void treeView1_MouseMove(object sender, MouseEventArgs e)
        {
            TreeNode nodeMouseHover = treeWithMenu1.TreeView.SelectedNode;

            if (e.Button == MouseButtons.Left)
            {
                if (nodeMouseHover != null && nodeMouseHover.Tag != null && nodeMouseHover != treeWithMenu1.TreeView.Nodes[0])
                {
                    treeWithMenu1.TreeView.DoDragDrop(nodeMouseHover.Tag, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Selection happens on the button press, before MouseMove can begin a drag, so the drag
        /// always carries the node that was clicked.
        /// </summary>
        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var nodeAt = treeWithMenu1.TreeView.HitTest(e.X, e.Y);
                if (nodeAt.Node != null)
                {
                    treeWithMenu1.TreeView.SelectedNode = nodeAt.Node;
                }
            }
        }

        /// <summary>
        /// Context menus are offered only after a reader is open. The node under the cursor is
        /// selected first, because the menu actions run ToolBar_CommandClick, which acts on the
        /// selected node.
        /// </summary>
        private void TreeView_MouseUp(object sender, MouseEventArgs e)
        {
            if (DataSource == null)
                return;

            var nodeAt = treeWithMenu1.TreeView.HitTest(e.X, e.Y);
            if (nodeAt.Node != null)
            {
                treeWithMenu1.TreeView.SelectedNode = nodeAt.Node;

                if (e.Button == MouseButtons.Right)
                {
                    // The menu is built fresh on every right-click and shown only if it ends up
                    // with items.
                    var contextMenu = new ContextMenuStrip { Font = UIFontHelper.Font };

                    var tag = nodeAt.Node?.Tag;
                    if (tag is DataSchemaItem dsi)
                    {
                        // Side is read from the reader, which OpenDataSource set to this control's
                        // Side.
                        if (DataSource.Side == DataSchemaSide.DataSourceA)
                        {
                            if (dsi.Dynamic)
                            {
                                // Only calculated columns get Edit and Delete; other dynamic
                                // columns get no menu.
                                if (CalculatedColumns.Any(c => string.Equals(c.Name, dsi.ColumnName)))
                                {
                                    // Edit reuses the Add Calculated Column command, whose handler
                                    // edits when the selected node matches an existing calculated
                                    // column.
                                    contextMenu.Items.Add(new ToolStripMenuItem("Edit Calculated Column", null, (obj, args) =>
                                    {
                                        ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, AddCalculatedColumnCommand));
                                    }));

                                    contextMenu.Items.Add(new ToolStripSeparator());

                                    contextMenu.Items.Add(new ToolStripMenuItem("Delete Calculated Column", null, (obj, args) =>
                                    {
                                        ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, DeleteCalculatedColumnCommand));
                                    }));
                                }
                            }
                            else if (!string.IsNullOrEmpty(dsi.LookupName))
                            {
                                // Edit Lookup likewise reuses the Add Lookup command, which edits
                                // the lookup named by the column's LookupName.
                                contextMenu.Items.Add(new ToolStripMenuItem("Edit Lookup", null, (obj, args) =>
                                {
                                    ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, AddLookupCommand));
                                }));

                                contextMenu.Items.Add(new ToolStripSeparator());

                                contextMenu.Items.Add(new ToolStripMenuItem("Delete Lookup", null, (obj, args) =>
                                {
                                    ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, DeleteLookupCommand));
                                }));
                            }
                            else
                            {
                                // A plain column only gets Add Lookup.
                                contextMenu.Items.Add(new ToolStripMenuItem("Add Lookup", null, (obj, args) =>
                                {
                                    ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, AddLookupCommand));
                                }));
                            }
                        }

                    }
                    else if(nodeAt.Node?.Tag == null)
                    {
                        // Untagged nodes are recognised by their text, so these strings must match
                        // the group labels UpdateView creates. Lookup key columns are also
                        // untagged but match neither label, so they get no menu.
                        if (string.Equals("Columns", nodeAt.Node.Text))
                        {
                            contextMenu.Items.Add(new ToolStripMenuItem("Connect Datasource", null, (obj, args) =>
                            {
                                linkSelectDataSource_LinkClicked(this, new LinkLabelLinkClickedEventArgs(null));
                            }));

                            contextMenu.Items.Add(new ToolStripSeparator());

                            contextMenu.Items.Add(new ToolStripMenuItem("Refresh Schema", null, (obj, args) =>
                            {
                                UserRefreshDataSource?.Invoke(this, EventArgs.Empty);
                            }));

                            contextMenu.Items.Add(new ToolStripMenuItem("Preview Data", null, (obj, args) =>
                            {
                                PreviewData?.Invoke(this, EventArgs.Empty);
                            }));

                            // Only side A can add calculated columns.
                            if (DataSource.Side == DataSchemaSide.DataSourceA)
                            {
                                contextMenu.Items.Add(new ToolStripSeparator());
                                contextMenu.Items.Add(new ToolStripMenuItem("Add Calculated Column", null, (obj, args) =>
                                {
                                    ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, AddCalculatedColumnCommand));
                                }));
                            }
                        }
                        else if (string.Equals("Calculated Columns", nodeAt.Node.Text))
                        {
                            if (DataSource.Side == DataSchemaSide.DataSourceA)
                            {
                                contextMenu.Items.Add(new ToolStripMenuItem("Add Calculated Column", null, (obj, args) =>
                                {
                                    ToolBar_CommandClick(e, new BarCommandLinkEventArgs(treeWithMenu1.BarManager, AddCalculatedColumnCommand));
                                }));
                            }
                        }
                    }

                    if (contextMenu.Items.Count > 0)
                    {
                        contextMenu.Show(treeWithMenu1.TreeView, new Point(e.X, e.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Schema columns are forwarded as they are; lookup columns are converted to DataSchemaItem
        /// first.
        /// </summary>
        private void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null)
            {
                var data = e.Node.Tag as DataSchemaItem;
                if (data != null)
                {
                    ItemDoubleClick?.Invoke(this, new DataSchemaItemEventArgs(data));
                }
                else
                {
                    var lookupData = e.Node.Tag as DataLookupColumn;
                    if (lookupData != null)
                    {
                        ItemDoubleClick?.Invoke(this, new DataSchemaItemEventArgs(lookupData.ToDataSchemaItem()));
                    }
                }
            }
        }

        #endregion

        #region Load the Data Source Schema System

        /// <summary>
        /// Runs the connect dialog and opens the chosen reader, optionally saving it to the
        /// connection library first. Neither argument is read, so callers pass null freely.
        /// </summary>
        private void linkSelectDataSource_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                using (var conn = new FConnect2())
                {
                    if (conn.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        var ds = conn.GetDataSourceReader();

                        // A registry-capable reader with no key is saved as a new library entry
                        // with the title the user enters. If that save dialog is cancelled, the
                        // reader is still opened, just not saved.
                        if (ds is IDataSourceRegistry registry && conn.SaveConnectionLibraryConnection && string.IsNullOrEmpty(registry.RegistryKey))
                        {
                            using var frm = new FRegistrySave(ds.GetType());
                            if (frm.ShowDialog(this) == DialogResult.OK)
                            {
                                registry.RegistryKey = frm.Title;
                                var connection = ConnectionRegistryItem.FromDataProvider(frm.Title, frm.Description, registry);
                                ConnectionRegistry.Save(connection);
                            }
                        }
                        else if (ds is IDataSourceRegistry registry2 && conn.SaveConnectionLibraryConnection && !string.IsNullOrEmpty(registry2.RegistryKey))
                        {
                            // Update the existing connection library item
                            var connection = ConnectionRegistry.Get(registry2.RegistryKey);

                            // An entry whose key is no longer in the library is not recreated. The
                            // update keeps only the type, description and key from the stored
                            // entry and takes fresh parameters from the reader.
                            if (connection != null)
                            {
                                ConnectionRegistry.Update(registry2.RegistryKey, new ConnectionRegistryItem
                                {
                                    DataType = connection.DataType,
                                    Description = connection.Description,
                                    Key = connection.Key,
                                    Parameters = registry2.GetRegistryInitializationParameters()
                                });
                            }
                        }

                        // The reader is opened whatever happened with the library, with fromCache
                        // false; a null reader leaves the placeholder showing.
                        OpenDataSource(ds, false);
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the tree from the current reader, collections and Schema. UpdateView keeps a
        /// non-null Schema, so this does not ask the reader for a new schema.
        /// </summary>
        public void RefreshDataSource()
        {
            UpdateView(CalculatedColumns, Lookups, null, null, true);
        }

        /// <summary>
        /// Opens a reader with the current project's calculated columns and lookups and no schema,
        /// so UpdateView loads the reader's default schema.
        /// </summary>
        public void OpenDataSource(IDataSourceReader datasource, bool fromCache)
        {
            OpenDataSource(datasource, Project.Current.CalculatedColumns, Project.Current.Lookups, null, fromCache);
        }

        /// <summary>
        /// Passes no precompiled schema, so UpdateView derives Schema from the map or from the
        /// reader.
        /// </summary>
        public void OpenDataSource(IDataSourceReader datasource, ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, DataSchema map, bool fromCache)
        {
            OpenDataSource(datasource, calculatedColumns, lookups, map, null, fromCache);
        }

        /// <summary>
        /// Replaces the source, collections and schema in one step, then rebuilds the view.
        /// DataSourceLoaded fires only when a non-null source was passed and a schema is set.
        /// </summary>
        public void OpenDataSource(IDataSourceReader datasource, ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, DataSchema map, DataSchema preCompiledSchema, bool fromCache)
        {
            if (datasource != null)
            {
                // The reader is told which side it serves before anything else reads from it.
                datasource.Side = Side;

                // Get the Name of the Data Provider
                var attributes = (ProviderInfoAttribute[])datasource.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false);
                // The header shows the provider's ProviderInfo name when the type carries exactly
                // one such attribute, and otherwise its class name.
                if (attributes != null && attributes.Length == 1)
                {
                    labelInfo.Text = attributes[0].Name;
                }
                else
                {
                    labelInfo.Text = datasource.GetType().Name;
                }
            }
            else
            {
                // With a null reader the header is cleared, and UpdateView then shows the
                // placeholder panel.
                labelInfo.Text = string.Empty;
            }

            // All four values are replaced together, nulls included, before UpdateView reads them.
            DataSource = datasource;
            Lookups = lookups;
            CalculatedColumns = calculatedColumns;
            Schema = map;

            // Update the property Grid
            if (datasource is IDataSourceRegistry registry)
            {
                //Client Registry Items
                propertyGrid1.PropertyGrid.SelectedObject = registry.GetRegistryInterface();
            }
            else
            {
                //Legacy
                propertyGrid1.PropertyGrid.SelectedObject = datasource;
            }

            // Update the View
            UpdateView(calculatedColumns, lookups, map, preCompiledSchema, fromCache);

            //Fire Event
            if (DataSource != null && Schema != null)
            {
                // Raised only after UpdateView, so listeners see the rebuilt tree and the final
                // Schema.
                OnDataSourceLoaded(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Update the view
        /// </summary>
        public void UpdateView()
        {
            // Same as RefreshDataSource.
            UpdateView(CalculatedColumns, Lookups, null, null, true);
        }

        /// <summary>
        /// Rebuilds the whole tree, or shows the placeholder when no reader is open. Schema is
        /// chosen in this order: a precompiled schema on side A; otherwise the existing Schema, or
        /// the reader's default schema if Schema is null. On side A with a dynamic source, that
        /// base is then run through DataTransform. Any SystemException while loading or building
        /// goes to SetErrorDisplay instead of propagating.
        /// </summary>
        public void UpdateView(ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, DataSchema map, DataSchema preCompiledSchema, bool fromCache)
        {
            // The scroll position is read before the nodes are cleared. Only the vertical part is
            // restored in the finally block.
            // Reading Handle would create the tree's window before its parents' (Mono then leaves it
            // outside the form, unpainted), so the position is read only from an existing window.
            Point itemPosition = treeWithMenu1.TreeView.IsHandleCreated ? new Point(TryGetScrollPos(treeWithMenu1.TreeView.Handle, SB_HORZ), TryGetScrollPos(treeWithMenu1.TreeView.Handle, SB_VERT)) : Point.Empty;

            try
            {
                // Setting the form's cursor and calling Update straight away makes the wait cursor
                // visible before a possibly long schema load on the UI thread.
                FindForm().Cursor = Cursors.WaitCursor;
                FindForm().Update();

                // Setting this text raises the filter box's TextChanged handler, which writes the
                // same value back to the reader.
                propertyGrid1.TextBox.Text = DataSource != null ? DataSource.FilterExpression : string.Empty;

                if (DataSource != null)
                {
                    //Hide the Panel
                    panel1.Visible = false;
                    labelInfo.Visible = true;
                    labelLoading.Visible = false;
                    labelError.Visible = false;
                    treeWithMenu1.TreeView.Visible = true;

                    // The nodes are cleared and the column filter reset, so the new tree starts
                    // unfiltered.
                    treeWithMenu1.TreeView.Nodes.Clear();
                    treeWithMenu1.TextBox.Text = string.Empty;

                    // Preview is enabled, looked up by its link name, once a reader is open.
                    treeWithMenu1.BarManager.DockableToolBars[0].CommandLinks["Data.Preview"].Enabled = DefaultableBoolean.True;

                    // Fill the Tree
                    var rootMap = treeWithMenu1.TreeView.Nodes.Add("___ROOT", "Columns", (int)ImageIndex.Folder);
                    // The Dynamic Columns and Calculated Columns groups are built detached and
                    // added only if they get children. They end up after Columns, with Calculated
                    // Columns first.
                    var rootFunMap = new TreeNode("Dynamic Columns", (int)ImageIndex.DynamicFunction, (int)ImageIndex.DynamicFunction);
                    var rootFunction = new TreeNode("Calculated Columns", (int)ImageIndex.TableFunction, (int)ImageIndex.TableFunction);

                    if (DataSource != null)
                    {
                        // The transform runs only on side A with a dynamic source; on other sides
                        // the reader's schema is used as it is.
                        if (Side == DataSchemaSide.DataSourceA && GetDynamicSource != null)
                        {
                            if (preCompiledSchema != null)
                            {
                                // A precompiled schema is taken without running the transform
                                // again.
                                Schema = preCompiledSchema;
                            }
                            else
                            {
                                // A Schema that is already set becomes the transform's base
                                // instead of reloading from the reader; fromCache matters only
                                // when Schema is null.
                                var defaultDataSchema = Schema ?? DataSource.GetDefaultDataSchema(fromCache);

                                // The transform receives the project's properties, both project
                                // readers, and this control's calculated columns and lookups, and
                                // writes its trace to a new ProjectTraceWriter.
                                Schema = DataTransform.TransformSchema(new DataTransform.TransformSchemaOptions { Properties = Project.Current.Properties, SourceSchema = defaultDataSchema.ToNonLookupDynamicMap(), CalculatedColumns = CalculatedColumns, Lookups = Lookups, ReaderA = Project.Current.SourceData, ReaderB = Project.Current.DestData, TransformCode = GetDynamicSource.Invoke(), Trace = new ProjectTraceWriter() });
                            }
                        }
                        else
                        {
                            Schema = Schema ?? DataSource.GetDefaultDataSchema(fromCache);
                        }
                    }
                    else
                    {
                        Schema = map;
                    }

                    // Each schema item lands in at most one place. Side-A dynamic items go under
                    // Dynamic Columns unless a calculated column has the same name, since those
                    // are listed from CalculatedColumns below. Lookup items get no top-level node,
                    // and every other item goes under Columns.
                    foreach (var item in Schema.Map)
                    {
                        if (DataSource.Side == DataSchemaSide.DataSourceA && item.Dynamic)
                        {
                            if (!Exists(calculatedColumns, item.ColumnName))
                            {
                                // Node keys are the column names; SynchroniseMap compares against
                                // these keys through TreeNode.Name.
                                var node = rootFunMap.Nodes.Add(item.ColumnName, GetFormattedName(item));
                                node.Tag = item;
                                node.ImageIndex = (int)ImageIndex.Dynamic;
                                node.SelectedImageIndex = (int)ImageIndex.Dynamic;
                            }
                        }
                        else if (!item.Lookup)
                        {
                            var node = rootMap.Nodes.Add(item.ColumnName, GetFormattedName(item));
                            node.Tag = item;
                            // Unique columns get the key icon and a bold font.
                            node.ImageIndex = item.Unique ? (int)ImageIndex.KeyColumn : (int)ImageIndex.Column;
                            node.SelectedImageIndex = item.Unique ? (int)ImageIndex.KeyColumn : (int)ImageIndex.Column;

                            if (item.Unique) //Bold if Unique
                            {
                                node.NodeFont = new Font(UIFontHelper.Font, FontStyle.Bold);
                            }

                            // On side A, every lookup whose FromColumn is this column turns the
                            // node into a lookup node, with the lookup's columns as its children.
                            if (DataSource.Side == DataSchemaSide.DataSourceA && lookups != null)
                            {
                                foreach (var lookup in lookups)
                                {
                                    if (lookup.FromColumn == item.ColumnName)
                                    {
                                        node.ImageIndex = (int)ImageIndex.Lookup;
                                        node.SelectedImageIndex = (int)ImageIndex.Lookup;

                                        // The schema item is stamped with the lookup's name here.
                                        // The delete and edit lookup paths and the drag rules rely
                                        // on it.
                                        item.LookupName = lookup.Name;

                                        foreach (var col in lookup.Columns)
                                        {
                                            var imageIndex = (int)ImageIndex.Column;
                                            // The column whose LookupColumnName equals the
                                            // lookup's ToColumn gets the key-column icon and a
                                            // null Tag, so it cannot be dragged, mapped or
                                            // double-clicked; the other columns carry their
                                            // DataLookupColumn. Example label: a non-null string
                                            // column Region reads "Region [System.String NOT
                                            // NULL]", because the Type prints its full name.
                                            if (col.LookupColumnName == lookup.ToColumn)
                                            {
                                                imageIndex = (int)ImageIndex.LookupKeyColumn;
                                            }
                                            node.Nodes.Add(new TreeNode(string.Format("{0} [{1} {2}]", col.Name, col.DataType, col.AllowNull ? "NULL" : "NOT NULL"), imageIndex, imageIndex) { Name = col.Name, Tag = col.LookupColumnName != lookup.ToColumn ? col : null });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Bit of Dynamic Magic .. Calculated for the View here
                    if (DataSource.Side == DataSchemaSide.DataSourceA && CalculatedColumns != null)
                    {
                        // Listed from the CalculatedColumns property, so each calculated column
                        // appears whether or not Schema contains it.
                        foreach (var item in CalculatedColumns)
                        {
                            // Each gets a new DataSchemaItem marked Dynamic and built from the
                            // stored type name; these items are not part of Schema.
                            var dataSchemaItem = new DataSchemaItem(item.Name, item.Name, DataTypeConverter.GetType(item.DataType), false, false, true, -1) { Dynamic = true };

                            var node = rootFunction.Nodes.Add(dataSchemaItem.ColumnName, GetFormattedName(dataSchemaItem));
                            node.Tag = dataSchemaItem;
                            node.ImageIndex = (int)ImageIndex.Computed;
                            node.SelectedImageIndex = (int)ImageIndex.Computed;
                        }
                    }

                    if (rootFunction.Nodes.Count > 0)
                    {
                        treeWithMenu1.TreeView.Nodes.Add(rootFunction);
                        rootFunction.Expand();
                    }

                    if (rootFunMap.Nodes.Count > 0)
                    {
                        treeWithMenu1.TreeView.Nodes.Add(rootFunMap);
                        rootFunMap.Expand();
                    }

                    rootMap.Expand();
                }
                else
                {
                    //Show the Panel - Allow users to connect a Data Source here.
                    panel1.Visible = true;

                    // Without a reader, the header text is cleared as well, since no provider is
                    // open.
                    labelInfo.Text = string.Empty;
                    labelInfo.Visible = false;
                    labelLoading.Visible = false;
                    labelError.Visible = false;
                    treeWithMenu1.TreeView.Visible = false;

                    treeWithMenu1.TreeView.Nodes.Clear();
                }
            }
            catch (SystemException ex)
            {
                // Schema loading was cancelled or failed
                SetErrorDisplay(null, ex.Message);
            }
            finally
            {
                // Restore the scroll position
                if (treeWithMenu1.TreeView.IsHandleCreated)
                    TrySetScrollPos(treeWithMenu1.TreeView.Handle, SB_VERT, itemPosition.Y, true);

                // The cursor is reset on the form, where the try block set it.
                var mainForm = FindForm();
                if (mainForm != null)
                {
                    mainForm.Cursor = Cursors.Default;
                }
            }

            // The rebuilt tree has nothing selected, so the commands are reset; Add Calculated
            // Column follows whether Schema ended up non-null.
            UpdateLookupStates(null);
        }

        /// <summary>
        /// Builds a node label: the display name, the real name in parentheses when it differs,
        /// then a bracket with KEY for unique columns, the type's short name (with a length for
        /// strings whose Length is above -1), and NULL or NOT NULL. Example: display Customer ID,
        /// name CustID, unique, String of length 10, nulls not allowed gives "Customer ID (CustID)
        /// [KEY ,String(10), NOT NULL]".
        /// </summary>
        private string GetFormattedName(DataSchemaItem item)
        {
            var sb = new StringBuilder();

            if (item.ColumnName.Equals(item.ColumnDisplayNameA))
            {
                sb.AppendFormat("{0} [", item.ColumnDisplayNameA);
            }
            else
            {
                sb.AppendFormat("{0} ({1}) [", item.ColumnDisplayNameA, item.ColumnName);
            }

            if (item.Unique)
            {
                sb.Append("KEY ,");
            }

            // Only string columns show a length, and only when Length is above -1.
            if (item.DataType == typeof(string) && item.Length > -1)
            {
                sb.AppendFormat("{0}({1}), ", item.DataType.Name, item.Length);
            }
            else
            {
                sb.AppendFormat("{0}, ", item.DataType.Name);
            }

            if (item.AllowNull)
            {
                sb.Append("NULL");
            }
            else
            {
                sb.Append("NOT NULL");
            }

            sb.Append("]");

            return sb.ToString();
        }
        #endregion

        #region OnEvents

        /// <summary>
        /// Derived controls can override this to act when a source has loaded.
        /// </summary>
        protected virtual void OnDataSourceLoaded(EventArgs e)
        {
            DataSourceLoaded?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Switches to the loading display and paints it at once with Update, so the label appears
        /// even if the caller then blocks the UI thread while loading a schema. It also clears the
        /// tree and the property grid; the next OpenDataSource or SetErrorDisplay replaces this
        /// state.
        /// </summary>
        public void Loading()
        {
            //Show Loading Display
            panel1.Visible = false;
            labelLoading.Visible = true;
            labelError.Visible = false;
            treeWithMenu1.TreeView.Visible = false;

            treeWithMenu1.TreeView.Nodes.Clear();
            propertyGrid1.PropertyGrid.SelectedObject = null;

            this.Update();
        }

        /// <summary>
        /// Hides the tree and the placeholder and shows the message in the error label. Given a
        /// reader, it also adopts it as DataSource and sets its side, the header and the grid;
        /// unlike OpenDataSource, the grid shows the reader object itself even for registry
        /// readers. Given null, as from UpdateView's catch, DataSource and the header stay as they
        /// were.
        /// </summary>
        public void SetErrorDisplay(IDataSourceReader datasource, string message)
        {
            panel1.Visible = false;
            labelLoading.Visible = false;
            treeWithMenu1.TreeView.Visible = false;

            if (datasource != null)
            {
                datasource.Side = Side;

                // Get the Name of the Data Provider
                var attributes = (ProviderInfoAttribute[])datasource.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false);
                if (attributes != null && attributes.Length == 1)
                {
                    labelInfo.Text = attributes[0].Name;
                }
                else
                {
                    labelInfo.Text = datasource.GetType().Name;
                }

                // Only DataSource is set; Schema and the two collections keep their previous
                // values.
                DataSource = datasource;

                propertyGrid1.PropertyGrid.SelectedObject = datasource;
            }

            labelError.Text = message;
            labelError.Visible = true;
        }

        /// <summary>
        /// Inform the propertygrid that data has changed
        /// </summary>
        public void UpdatePropertyGrid()
        {
            // Reassigning the same object after null makes the grid load it again and re-read all
            // its values.
            object inst = propertyGrid1.PropertyGrid.SelectedObject;
            propertyGrid1.PropertyGrid.SelectedObject = null;
            propertyGrid1.PropertyGrid.SelectedObject = inst;
            propertyGrid1.Refresh();
        }

        /// <summary>
        /// Public form of the toolbar's edit path. It does nothing for null or for an item with no
        /// calculated column of the same name; otherwise it edits that entry in place and reopens
        /// the reader with the current Schema.
        /// </summary>
        public void EditCalculatedColumn(DataSchemaItem item)
        {
            if (item != null)
            {
                var existingCalculatedColumn = CalculatedColumns.FirstOrDefault(l => l.Name == item.ColumnName);
                if (existingCalculatedColumn != null)
                {
                    using (var phCalc = new FCalculatedColumn())
                    {
                        phCalc.CalculatedColumnName = existingCalculatedColumn.Name;
                        phCalc.CalculatedColumnDataType = existingCalculatedColumn.DataType;
                        phCalc.CalculatedColumnExpression = existingCalculatedColumn.Expression;
                        phCalc.ExistingCalculatedColumnNames = Schema.Map.Where(p => p.ColumnName != existingCalculatedColumn.Name).Select(p => p.ColumnName).ToList();
                        phCalc.TransformCode = GetDynamicSource.Invoke();
                        phCalc.Schema = Schema;
                        if (phCalc.ShowDialog(this) == DialogResult.OK)
                        {
                            existingCalculatedColumn.Name = phCalc.CalculatedColumnName;
                            existingCalculatedColumn.DataType = phCalc.CalculatedColumnDataType;
                            existingCalculatedColumn.Expression = phCalc.CalculatedColumnExpression;
                            OpenDataSource(DataSource, CalculatedColumns, Lookups, Schema, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new lookup from the item to a column of the given reader, once the user
        /// confirms it in the lookup dialog. The dialog is prefilled with the next free LookupN
        /// name, the item's display name and type, the reader's column display names, and, if the
        /// reader has one, its first unique column as the target. On OK, every column of the
        /// reader's schema is copied into the lookup, which is then appended to Lookups.
        /// </summary>
        private void ApplyLookup(DataSchemaItem item, IDataSourceReader datasource)
        {
            var targetSchema = datasource.GetDefaultDataSchema(true);

            using (var frm = new FLookup())
            {
                frm.DatasourceObject = datasource;
                frm.LookupName = GetLookupName();
                frm.LookupSourceColumn = item.ColumnDisplayNameA;
                frm.LookupDataType = item.DataType.FullName;
                frm.LoadTargetColumns(targetSchema.Map.Select(c => c.ColumnDisplayNameA).ToList());
                frm.ExistingLookupNames = Lookups.Select(p => p.Name).ToList();

                // A target is preselected only when a unique column exists; otherwise the dialog
                // keeps its own default.
                if (targetSchema.GetUniqueColumns().Count > 0)
                {
                    frm.LookupTargetColumn = targetSchema.Map.First(c => c.Unique).ColumnDisplayNameA;
                }

                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    // The target's actual column name is found by matching the chosen display name
                    // back to the reader's schema.
                    var lookup = new DataLookup()
                    {
                        DataSource = datasource,
                        DataType = DataTypeConverter.GetType(frm.LookupDataType),
                        FromColumnDisplayName = item.ColumnDisplayNameA,
                        FromColumn = item.ColumnNameA,
                        ToColumnDisplayName = frm.LookupTargetColumn,
                        ToColumn = targetSchema.Map.First(c => c.ColumnDisplayNameA == frm.LookupTargetColumn).ColumnNameA,
                        Name = frm.LookupName
                    };

                    foreach (var d in targetSchema.Map)
                    {
                        lookup.Columns.Add(new DataLookupColumn(lookup.Name, d.ColumnName, d.ColumnDisplayNameA, d.Unique, d.AllowNull, d.Length) { DataType = d.DataType, AllowNull = d.AllowNull });
                    }

                    Lookups.Add(lookup);

                    // Unlike the edit paths, this passes a null map, so UpdateView fetches the
                    // reader's schema again (fromCache true) and the side-A transform starts from
                    // it instead of from the already transformed Schema.
                    OpenDataSource(DataSource, CalculatedColumns, Lookups, null, true);
                }
            }
        }

        /// <summary>
        /// Linear, exact and case-sensitive name match; a null collection gives false.
        /// </summary>
        private bool Exists(ICollection<DataCalculatedColumn> calculatedColumns, string name)
        {
            if (calculatedColumns != null)
            {
                foreach (var calc in calculatedColumns)
                {
                    if (calc.Name == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts up from Lookup1 until a full pass over Lookups finds no lookup with the candidate
        /// name. Example: with Lookup2 and Lookup1 stored in that order, the first pass moves from
        /// 1 to 2 on Lookup1, the second from 2 to 3 on Lookup2, and the third finds nothing, so
        /// Lookup3 is returned. An empty collection gives Lookup1.
        /// </summary>
        private string GetLookupName()
        {
            var num = 1;

            bool exists;
            do
            {
                exists = false;
                foreach (var lookup in Lookups)
                {
                    if (lookup.Name == string.Format("{0}{1}", "Lookup", num))
                    {
                        num++;
                        exists = true;
                    }
                }
            } while (exists);

            return string.Format("{0}{1}", "Lookup", num);
        }

        /// <summary>
        /// Picks the separator that splits the file's first line into the most pieces and returns
        /// its brace-wrapped key, not the character. A tie keeps the earlier winner because the
        /// comparison is strict, and an empty file or empty first line gives {Comma}. Example: the
        /// line a;b;c splits into 1 piece on comma, 3 on semicolon and 1 on every other candidate,
        /// so {SemiColon} is returned.
        /// </summary>
        private static string AutoDetectCsvSeperator(string fileName)
        {
            var sepsToCheck = new Dictionary<string, string>{
                    { "{Comma}",","},
                    { "{Tab}","\t"},
                    { "{SemiColon}",";"},
                    { "{Colon}",":"},
                    { "{Hash}","#"},
                    { "{Pipe}","|"},
                    { "{Tilde}","~"}
                };

            // maxQuot starts at 0, so the comma, which always yields at least one piece, becomes
            // the first best.
            var maxQuot = 0;
            var sep = "{Comma}";
            // The file is opened only to read one line and is closed when the method returns.
            using var file = new System.IO.StreamReader(System.IO.File.OpenRead(fileName));

            //Grab the first line in the file to test
            var line = file.ReadLine();

            if (!string.IsNullOrEmpty(line))
            {
                //Loop over each sep key at a time
                foreach (var key in sepsToCheck.Keys)
                {
                    //Split on the current sep
                    var numsep = (line.Split(char.Parse(sepsToCheck[key]))).Length;
                    if (numsep > maxQuot)
                    {
                        //This sep is better than the plain comma - save and loop again
                        maxQuot = numsep;
                        sep = key;
                    }
                }
            }

            return sep;
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes the designer's components and the four side-A toolbar links created in SetUp,
        /// nulling each link so a second Dispose skips it. base.Dispose runs last for both values
        /// of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (AddCalculatedColumnCommandLink != null)
                {
                    AddCalculatedColumnCommandLink.Dispose();
                    AddCalculatedColumnCommandLink = null;
                }

                if (DeleteCalculatedColumnCommandLink != null)
                {
                    DeleteCalculatedColumnCommandLink.Dispose();
                    DeleteCalculatedColumnCommandLink = null;
                }

                if (AddLookupCommandLink != null)
                {
                    AddLookupCommandLink.Dispose();
                    AddLookupCommandLink = null;
                }

                if (DeleteLookupCommandLink != null)
                {
                    DeleteLookupCommandLink.Dispose();
                    DeleteLookupCommandLink = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Registry Services

        /// <summary>
        /// Each service is fetched from Project.Current on every access, so the drop and connect
        /// handlers use whichever project is current at that moment.
        /// </summary>
        private IDataSourceRegistryProvider ConnectionRegistry => Project.Current.ConnectionRegistry;

        private IDataSourceSecurityService SecurityService => Project.Current.SecurityService;

        private ITokenStoreService TokenStoreService => Project.Current.TokenStoreService;

        private IValueStoreService ValueStoreService => Project.Current.ValueStoreService;

        private List<ProjectProperty> ProjectProperties => Project.Current.Properties;

        #endregion Registry Services

        /// <summary>
        /// Payload for the item events. Lookup columns are converted to DataSchemaItem before they
        /// are wrapped, so listeners never need to handle DataLookupColumn.
        /// </summary>
        internal class DataSchemaItemEventArgs : EventArgs
        {
            public DataSchemaItem Item { get; set; }

            public DataSchemaItemEventArgs(DataSchemaItem item)
            {
                Item = item;
            }
        }
    }
}
