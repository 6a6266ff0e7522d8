/*
 * Shows the project's connection library as a tree and lets the user browse each connection's
 * schema, edit or delete connections, open a SQL query tool and hand a configured reader to the
 * host. SetUp rebuilds the tree from Project.Current.ConnectionRegistry, tagging each connection
 * node with a NodeContainer and giving it placeholder children. TreeView_BeforeExpand then runs a
 * type-specific Load method once per node, with the remote call on a worker thread. Leaves carry
 * ConnectionWrapper copies made by GetWrapper, which the mouse handlers turn into drags, context
 * menus and ConnectDatasource or PreviewData calls. The registry field is shared by every handler
 * and replaced on each SetUp.
 */
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.Dock;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Actions;
using Belverel.DataSync.Studio.Controls;
using System;
using Belverel.DataSync.Core;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.ServerExplorer
{
    internal partial class ServerExplorerControl : UserControl
    {
        /// <summary>
        /// Positions in the images list. Each value must match the order in which
        /// InitializeComponent names the images, because nodes store only these integer indexes.
        /// </summary>
        private enum ImageIndex
        {
            Folder = 0,
            Databases = 1,
            Database = 2,
            Table = 3,
            View = 4,
            Column = 5,
            SharePoint = 6,
            Podio = 7,
            PodioOrg = 8,
            PodioSpace = 9,
            PodioApps = 10,
            PodioApp = 11,
            PodioContact = 12,
            PodioMember = 13,
            Crm = 14,
            Belverel = 15,
            AD = 16,
            Azure = 17,
            AWS = 18,
            OData = 19,
            Salesforce = 20,
            Pipedrive = 21

        }

        /// <summary>
        /// Tag for a node that opens the connection menu or loads children when it expands. One
        /// type serves connection nodes and the deeper Podio, CRM and MongoDB levels, which are
        /// told apart by Tag.
        /// </summary>
        private class NodeContainer {
            /// <summary>
            /// Set in SetUp only for the OLE DB SQL, SqlClient, ODBC, generic OLE DB and ADO kinds.
            /// It adds Open SQL Query Tool to the right-click menu.
            /// </summary>
            public bool QueryTool { get; set; }
            /// <summary>
            /// Set only after a loader completes without throwing, so a failed load is tried again
            /// on the next expand and a loaded node keeps its children.
            /// </summary>
            public bool Loaded { get; set; }
            /// <summary>
            /// The connection's own registry entry, shared by reference with the registry and with
            /// deeper nodes. Loaders copy it through GetWrapper before changing anything.
            /// </summary>
            public ConnectionRegistryItem Item { get; set; }
            /// <summary>
            /// Podio organisation or space id, passed to GetOrgSpaces or GetSpaceApps when the node
            /// expands.
            /// </summary>
            public int TagInt { get; set; }
            /// <summary>
            /// Level marker read by the Podio, CRM and MongoDB loaders. Null or empty means the
            /// connection node itself; otherwise it is "Organisation", "Space", "List" or a MongoDB
            /// database name.
            /// </summary>
            public string Tag { get; set; }
            /// <summary>
            /// CRM entity whose option sets a "List" node loads.
            /// </summary>
            public string TagAlt { get; set; }
        }

        /// <summary>
        /// Result of GetDbSchemaInformation. It is filled on a worker thread and read back on the
        /// UI thread by the SQL loaders.
        /// </summary>
        private class DbSchemaInfo
        {
            public string DbName;
            /// <summary>
            /// Null when no database returned by LoadDatabases has the name in DbName.
            /// </summary>
            public SqlDatabase Database;
            public SqlList<SqlTable> Tables;
            public SqlList<SqlView> Views;
        }

        /// <summary>
        /// Assembly-qualified reader type names compared with ConnectionRegistryItem.DataType. The
        /// comparisons are exact and case-sensitive, so an entry spelled any other way matches no
        /// branch in SetUp and gets no node.
        /// </summary>
        private const string ACTIVE_DIRECTORY = "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory";
        private const string ACTIVE_DIRECTORY_GROUPMEMBERS = "Belverel.DataSync.ActiveDirectory.ActiveDirectoryGroupMemberDataSourceReader, Belverel.DataSync.ActiveDirectory";
        private const string MONGO_DB = "Belverel.DataSync.Providers.MongoDb.MongoDbDatasourceReader, Belverel.DataSync.Providers.MongoDb";
        private const string MONGO_DB_PODIO = "Belverel.DataSync.Providers.MongoDb.MongoDbPodioDatasourceReader, Belverel.DataSync.Providers.MongoDb";

        /// <summary>
        /// Supplies the services, project properties and main form that readers and dialogs need.
        /// It stays null when the parameterless constructor is used.
        /// </summary>
        private readonly IUIContext _UIContext;
        /// <summary>
        /// Toolbar button whose clicks arrive in ToolBar_CommandClick as
        /// "Data.OpenConnectionLibrary".
        /// </summary>
        private BarButtonCommand OpenConnectionLibraryCommand;
        private BarButtonLink OpenConnectionLibraryCommandLink;

        /// <summary>
        /// Set by the host. It is called with a reader built from a leaf's ConnectionWrapper and
        /// the side chosen: A, B, or None on double-click. Left null, the menu items and the
        /// double-click do nothing.
        /// </summary>
        public Action<IDataSourceReader, DataSchemaSide> ConnectDatasource { get; set; }
        /// <summary>
        /// Set by the host. It receives the reader and the clicked node's Name, which is the key
        /// the loader gave the leaf, such as a table name, a list name or
        /// "&lt;connection&gt;.Users" for Active Directory.
        /// </summary>
        public Action<IDataSourceReader, string> PreviewData { get; set; }
        /// <summary>
        /// Registry the tree was last built from. SetUp replaces it, and every menu action uses it,
        /// so actions work against the registry on screen.
        /// </summary>
        private IDataSourceRegistryProvider registry;

        /// <summary>
        /// Designer form of the control. It wires no events, builds no tree and leaves _UIContext
        /// null.
        /// </summary>
        public ServerExplorerControl()
        {
            InitializeComponent();
            UIFontHelper.SetFont(this);
        }

        /// <summary>
        /// Wires the filter box and the tree's expand and mouse events, adjusts the toolbar, then
        /// builds the tree with SetUp once all handlers are attached.
        /// </summary>
        public ServerExplorerControl(IUIContext context)
        {
            InitializeComponent();
            UIFontHelper.SetFont(this);

            _UIContext = context;

            serverList.TreeView.CheckBoxes = false;
            // Nodes refer to images only by ImageIndex numbers, which resolve against this list.
            serverList.TreeView.ImageList = images;
            serverList.TextBox.Cue = "< Filter Library >";
            serverList.TextBox.TextChanged += TextBox_TextChanged;
            // Schema loading happens here, once per node, the first time the node is expanded.
            serverList.TreeView.BeforeExpand += TreeView_BeforeExpand;
            // MouseDown selects the node under the pointer, and MouseMove then starts its drag
            // from that selection.
            serverList.TreeView.MouseDown += TreeView_MouseDown;
            serverList.TreeView.MouseUp += TreeView_MouseUp;
            serverList.TreeView.MouseMove += TreeView_MouseMove;
            serverList.TreeView.MouseDoubleClick += TreeView_MouseDoubleClick;

            // Removes the bar manager's Data.Preview and Data.Connect commands; connecting and
            // previewing are offered through this control's context menus instead.
            serverList.BarManager.Commands.Remove(serverList.BarManager.Commands["Data.Preview"]);
            serverList.BarManager.Commands.Remove(serverList.BarManager.Commands["Data.Connect"]);

            // Uses the folder image at index 0 and is always enabled. A failed launch is ignored
            // in ToolBar_CommandClick.
            OpenConnectionLibraryCommand = new BarButtonCommand(
                "Data",
                "OpenConnectionLibrary",
                "Open Connection Library Location",
                -1)
            { Image = this.images.Images[0], Enabled = true };

            OpenConnectionLibraryCommandLink = new BarButtonLink(OpenConnectionLibraryCommand)
            {
                BeginAGroup = false,
                DisplayStyle = BarCommandLinkDisplayStyle.TextOnlyInMenus
            };

            serverList.BarManager.DockableToolBars[0].CommandLinks.Add(OpenConnectionLibraryCommandLink);

            // Every toolbar click arrives here and is told apart by the command's FullName, such
            // as "Data.OpenConnectionLibrary" for the button made above.
            serverList.CommandBarCommand += ToolBar_CommandClick;

            SetUp();
        }

        /// <summary>
        /// Lower-cases the filter once, so FilterNodes can compare it with each lower-cased node
        /// text.
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            var text = serverList.TextBox.Text.ToLower();

            FilterNodes(text, serverList.TreeView.Nodes);
        }

        /// <summary>
        /// Walks the tree depth first and greys out ConnectionWrapper nodes whose text lacks the
        /// filter, rather than hiding them. An empty filter restores every such node. Connection
        /// and folder nodes carry a NodeContainer or no tag and never change colour. For example,
        /// with the filter "ord", a leaf "dbo.Orders" keeps ControlText and "dbo.Customers" turns
        /// LightGray.
        /// </summary>
        private void FilterNodes(string text, TreeNodeCollection nodes)
        {
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node.Nodes != null)
                    {
                        // Only children that have already been loaded exist here. Leaves of a
                        // connection that has never been expanded are coloured only by a later
                        // change of the filter text.
                        FilterNodes(text, node.Nodes);
                    }

                    if (node != null && node.Tag is ConnectionWrapper)
                    {
                        node.ForeColor = text.Length == 0 || node.Text.ToLower().Contains(text) ? SystemColors.ControlText : Color.LightGray;
                    }
                }
            }
        }

        /// <summary>
        /// Compares titles only. A current registry with the same Title as the one shown counts as
        /// unchanged, and the tree is kept even if its items differ. In every other case, including
        /// when no tree has been built yet, the tree is rebuilt.
        /// </summary>
        public void RefreshViewIfChanged()
        {
            if (registry != null && registry.Title == Project.Current.ConnectionRegistry.Title) {
                return;
            }
            
            RefreshView();
        }

        /// <summary>
        /// Rebuilds unconditionally. This collapses the tree and discards every loaded schema.
        /// </summary>
        public void RefreshView()
        {
            SetUp();
        }

        /// <summary>
        /// Rebuilds the tree from the current project's registry. When that registry is null,
        /// nothing is cleared and the old tree stays. The five category roots below are always
        /// created, in this order. The Podio, WebStore, Azure, Amazon, Salesforce, Pipedrive and
        /// MongoDB roots appear only when the first connection of that kind does. Every entry is
        /// tested against each branch, and an entry whose DataType matches none gets no node.
        /// </summary>
        private void SetUp()
        {
            registry = Project.Current.ConnectionRegistry;
            if (registry != null) {
                // Shows the registry's title in the title bar of a hosting tool window.
                if (this.Parent is ToolWindow ) {
                    ((ToolWindow)this.Parent).TitleBarText = registry.Title;
                }

                // Clearing the filter keeps the box in step with the rebuilt tree, whose nodes all
                // start uncoloured.
                serverList.TextBox.Text = string.Empty;
                // Dropping the nodes also drops every NodeContainer, so all Loaded flags reset and
                // schemas load again on the next expand.
                serverList.TreeView.Nodes.Clear();
                // The root keys matter. The branches below find their parent with Nodes["AD"],
                // Nodes["Data"] and so on, and the Properties action re-expands a parent by its
                // key.
                serverList.TreeView.Nodes.Add("AD", "Active Directory Connections", (int)ImageIndex.AD, (int)ImageIndex.AD);
                serverList.TreeView.Nodes.Add("Data", "Database Connections", (int)ImageIndex.Databases, (int)ImageIndex.Databases);
                serverList.TreeView.Nodes.Add("CRM", "Dynamics CRM Connections", (int)ImageIndex.Crm, (int)ImageIndex.Crm);
                serverList.TreeView.Nodes.Add("SharePoint", "SharePoint Connections", (int)ImageIndex.SharePoint, (int)ImageIndex.SharePoint);
                serverList.TreeView.Nodes.Add("OData", "OData 4.0 Connections", (int)ImageIndex.OData, (int)ImageIndex.OData);

                // Each registry key becomes the node's Name and Text, so Nodes.Find and the
                // Properties action can find the node again by that key.
                foreach (var cn in registry.Items)
                {
                    if (cn.Value.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers" || cn.Value.DataType == "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers")
                    {
                        // The Tables and Views children are placeholders that make the node
                        // expandable. The matching loader fills them on the first expand.
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        // A saved description wins. Without one, GetProviderToolTip derives text
                        // from the connection parameters.
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value, QueryTool = true};
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                    {
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value, QueryTool = true };
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe")
                    {
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        // SQL Server Compact, SQLite and Access entries get no QueryTool flag, so
                        // their menu has no query tool entry.
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite")
                    {
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;

                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Access.AccessDataSourceReader, Belverel.DataSync.Providers")
                    {
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers")
                    {
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value, QueryTool = true };
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    // Also matches on BaseType, so a reader derived from the ADO reader lands here
                    // too. TreeView_BeforeExpand and GetProviderToolTip test the same pair.
                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado" || cn.Value.BaseType == "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado")
                    {
                        var node = serverList.TreeView.Nodes["Data"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value, QueryTool = true };
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                        node.Nodes.Add("Views", "Views", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011")
                    {
                        // CRM entries get Entities and Relationships placeholders for
                        // LoadCrmSchema, plus a FetchXML leaf that needs no loading.
                        var node = serverList.TreeView.Nodes["CRM"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Crm, (int)ImageIndex.Crm);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Entities", "Entities", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                        node.Nodes.Add("Relationships", "Relationships", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

                        // GetWrapper copies the entry, so switching the copy to the FetchXML
                        // reader leaves cn.Value untouched. Setting Preview to false removes
                        // Preview Data from this leaf's menu.
                        var wrapper = GetWrapper(cn.Value);
                        wrapper.Preview = false;
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmFetchXmlDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";

                        var fn = new TreeNode("FetchXML", (int)ImageIndex.View, (int)ImageIndex.View);
                        fn.Tag = wrapper;

                        node.Nodes.Add(fn);
                    }

                    // Both on-premises SharePoint reader types share one node shape.
                    // LoadSharePointSchema later replaces the Sites and Lists placeholders with
                    // the lists themselves.
                    if (cn.Value.DataType == "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010" 
                        || cn.Value.DataType == "Belverel.DataSync.Providers.MSSharePoint.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint")
                    {
                        var node = serverList.TreeView.Nodes["SharePoint"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.SharePoint, (int)ImageIndex.SharePoint);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Sites", "Sites", (int)ImageIndex.Folder);
                        node.Nodes.Add("Lists", "Lists", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline")
                    {
                        var node = serverList.TreeView.Nodes["SharePoint"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.SharePoint, (int)ImageIndex.SharePoint);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Lists", "Lists", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio")
                    {
                        // Optional roots are created by the first matching connection, so a kind
                        // with no entries shows no empty root.
                        if (!serverList.TreeView.Nodes.ContainsKey("Podio"))
                        {
                            serverList.TreeView.Nodes.Add("Podio", "Podio Connections", (int)ImageIndex.Podio, (int)ImageIndex.Podio);
                        }

                        var node = serverList.TreeView.Nodes["Podio"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Podio, (int)ImageIndex.Podio);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Organisations", "Organisations", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore")
                    {
                        if (!serverList.TreeView.Nodes.ContainsKey("WebStore"))
                        {
                            serverList.TreeView.Nodes.Add("WebStore", "Belverel Web API Connections", (int)ImageIndex.Belverel, (int)ImageIndex.Belverel);
                        }

                        var node = serverList.TreeView.Nodes["WebStore"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Belverel, (int)ImageIndex.Belverel);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        // This placeholder uses the connection's own image rather than the folder
                        // image.
                        node.Nodes.Add("Lists", "Lists", (int)ImageIndex.Belverel, (int)ImageIndex.Belverel);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider")
                    {
                        // This connection node is itself a ConnectionWrapper leaf. It has no
                        // children, can be dragged and connected directly, and is greyed by the
                        // filter like a table.
                        var node = serverList.TreeView.Nodes["AD"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = GetWrapper(cn.Value);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure" ||
                        cn.Value.DataType == "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure")
                    {
                        if (!serverList.TreeView.Nodes.ContainsKey("Azure"))
                        {
                            serverList.TreeView.Nodes.Add("Azure", "Azure Connections", (int)ImageIndex.Azure, (int)ImageIndex.Azure);
                        }

                        var node = serverList.TreeView.Nodes["Azure"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Azure, (int)ImageIndex.Azure);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Blobs", "Blobs", (int)ImageIndex.Folder);
                        node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.AmazonS3.AmazonS3DataSourceReader, Belverel.DataSync.Providers.AmazonS3" ||
                        cn.Value.DataType == "Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3")
                    {
                        if (!serverList.TreeView.Nodes.ContainsKey("Amazon"))
                        {
                            serverList.TreeView.Nodes.Add("Amazon", "Amazon Connections", (int)ImageIndex.AWS, (int)ImageIndex.AWS);
                        }

                        var node = serverList.TreeView.Nodes["Amazon"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.AWS, (int)ImageIndex.AWS);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("S3", "S3", (int)ImageIndex.Folder);
                        node.Nodes.Add("SimpleDB", "SimpleDB", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData")
                    {
                        var node = serverList.TreeView.Nodes["OData"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.OData, (int)ImageIndex.OData);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Entities", "Entities", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce")
                    {
                        if (!serverList.TreeView.Nodes.ContainsKey("Salesforce"))
                        {
                            serverList.TreeView.Nodes.Add("Salesforce", "Salesforce Connections", (int)ImageIndex.Salesforce, (int)ImageIndex.Salesforce);
                        }

                        var node = serverList.TreeView.Nodes["Salesforce"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Salesforce, (int)ImageIndex.Salesforce);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };

                        node.Nodes.Add("Objects", "Objects", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == "Belverel.DataSync.Providers.Pipedrive.PipedriveDatasourceReader, Belverel.DataSync.Providers.Pipedrive")
                    {
                        if (!serverList.TreeView.Nodes.ContainsKey("Pipedrive"))
                        {
                            serverList.TreeView.Nodes.Add("Pipedrive", "Pipedrive Connections", (int)ImageIndex.Pipedrive, (int)ImageIndex.Pipedrive);
                        }

                        var node = serverList.TreeView.Nodes["Pipedrive"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Pipedrive, (int)ImageIndex.Pipedrive);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };
                        node.Nodes.Add("Objects", "Objects", (int)ImageIndex.Folder);
                    }

                    if (cn.Value.DataType == ACTIVE_DIRECTORY || cn.Value.DataType == ACTIVE_DIRECTORY_GROUPMEMBERS)
                    {
                        // Active Directory connections get five fixed collections instead of a
                        // loaded schema. Each child's wrapper is switched to a reader type with
                        // WithDataType: the first four also set InitialCollection, and the last
                        // uses the group-member reader. Names of the form "<key>.Users" keep child
                        // keys unique across connections, and they are what PreviewData receives.
                        var node = serverList.TreeView.Nodes["AD"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.AD, (int)ImageIndex.AD);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };

                        node.Nodes.Add(new TreeNode("Users", (int)ImageIndex.Table, (int)ImageIndex.Table){ Tag = GetWrapper(cn.Value, "InitialCollection", "Users").WithDataType(ACTIVE_DIRECTORY), Name = cn.Value.Key + ".Users" });
                        node.Nodes.Add(new TreeNode("Contacts", (int)ImageIndex.Table, (int)ImageIndex.Table) { Tag = GetWrapper(cn.Value, "InitialCollection", "Contacts").WithDataType(ACTIVE_DIRECTORY), Name = cn.Value.Key + ".Contacts" });
                        node.Nodes.Add(new TreeNode("Computers", (int)ImageIndex.Table, (int)ImageIndex.Table) { Tag = GetWrapper(cn.Value, "InitialCollection", "Computers").WithDataType(ACTIVE_DIRECTORY), Name = cn.Value.Key + ".Computers" });
                        node.Nodes.Add(new TreeNode("Groups", (int)ImageIndex.Table, (int)ImageIndex.Table) { Tag = GetWrapper(cn.Value, "InitialCollection", "Groups").WithDataType(ACTIVE_DIRECTORY), Name = cn.Value.Key + ".Groups" });
                        node.Nodes.Add(new TreeNode("GroupMembers", (int)ImageIndex.Table, (int)ImageIndex.Table) { Tag = GetWrapper(cn.Value).WithDataType(ACTIVE_DIRECTORY_GROUPMEMBERS), Name = cn.Value.Key + ".GroupMembers" });
                    }

                    if (cn.Value.DataType == MONGO_DB || cn.Value.DataType == MONGO_DB_PODIO)
                    {
                        if (!serverList.TreeView.Nodes.ContainsKey("MongoDb"))
                        {
                            serverList.TreeView.Nodes.Add("MongoDb", "MongoDb Connections", (int)ImageIndex.Databases, (int)ImageIndex.Databases);
                        }

                        // MongoDB nodes expand in two steps. The Databases placeholder gives way
                        // to one node per database, and each of those nodes then loads its
                        // collections.
                        var node = serverList.TreeView.Nodes["MongoDb"].Nodes.Add(cn.Key, cn.Key, (int)ImageIndex.Database, (int)ImageIndex.Database);
                        node.ToolTipText = string.IsNullOrEmpty(cn.Value.Description) ? GetProviderToolTip(cn.Value) : cn.Value.Description;
                        node.Tag = new NodeContainer { Item = cn.Value };

                        node.Nodes.Add("Databases", "Databases", (int)ImageIndex.Databases);
                    }
                }
            }
        }

        /// <summary>
        /// async void. In the Refresh case, control returns to the bar manager at the await while
        /// the library reloads on a worker thread. SetUp then runs back on the UI thread, because
        /// the await resumes on the captured WinForms context. Other command names fall through the
        /// switch and are ignored.
        /// </summary>
        private async void ToolBar_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            switch (e.Command.FullName)
            {
                case "Data.OpenConnectionLibrary":
                    try
                    {
                        // Hands the registry's navigate URL to the shell. Any exception from the
                        // launch is swallowed.
                        System.Diagnostics.Process.Start(this.registry.RegistryNavigateUrl);
                    }
                    catch
                    {
                        // Ignore
                    }
                    break;

                case "Data.Refresh":
                    // SetUp must wait for RefreshConnectionLibrary, so that the tree is rebuilt
                    // from the reloaded registry.
                    await Task.Run(() => { _UIContext.RefreshConnectionLibrary(); });                 
                    SetUp();
                    break;
            }
        }

        /// <summary>
        /// While the left button is held over the selected node, starts a drag with its Tag, a
        /// NodeContainer or a ConnectionWrapper, as the data. Root nodes have no Tag and never
        /// drag. The first root is also excluded explicitly.
        /// </summary>
        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            var node = serverList.TreeView.SelectedNode;

            if (e.Button == MouseButtons.Left && node != null )
            {
                if (node.Tag != null && node != serverList.TreeView.Nodes[0])
                {
                    serverList.TreeView.DoDragDrop(node.Tag, DragDropEffects.Copy | DragDropEffects.Link);
                }
            }
        }

        /// <summary>
        /// Selects the node under the pointer for any button. A TreeView does not select on
        /// right-click by itself, and both MouseMove and MouseUp work from the selection.
        /// </summary>
        private void TreeView_MouseDown(object sender, MouseEventArgs e)
        {
            var node = serverList.TreeView.HitTest(e.X, e.Y);

            if (node.Node != null)
            {
                serverList.TreeView.SelectedNode = node.Node;
            }
        }

        /// <summary>
        /// A right-click opens a menu chosen by the node's Tag: connection actions for a
        /// NodeContainer, and connect and preview actions for a ConnectionWrapper. The menu lambdas
        /// capture nc, cw and the hit-test result, so they act on the node that was clicked even if
        /// the selection moves before an item is chosen. Other buttons only select the node.
        /// </summary>
        private void TreeView_MouseUp(object sender, MouseEventArgs e)
        {
            var node = serverList.TreeView.HitTest(e.X, e.Y);

            if (node.Node != null)
            {
                serverList.TreeView.SelectedNode = node.Node;

                // NodeContainer tags also sit on Podio organisation and space nodes, CRM Lists
                // nodes and MongoDB database nodes. Their nc.Item is the owning connection, so
                // Properties and Delete there act on that connection.
                if (node.Node.Tag != null && node.Node.Tag is NodeContainer)
                {
                    var nc = (NodeContainer)node.Node.Tag;
                    if (e.Button == MouseButtons.Right)
                    {
                        var menu = new ContextMenuStrip { Font = UIFontHelper.Font };

                        // Only a registry with a path gets this entry. The file opened is
                        // "<RegistryPath>\<Key>.xml", one file per connection, named by its
                        // key.
                        if (!String.IsNullOrEmpty(this.registry.RegistryPath))
                        {
                            menu.Items.Add(new ToolStripMenuItem("Open Connection in Notepad", null, (obj, args) =>
                            {
                                System.Diagnostics.Process.Start(Global.Instance.NotepadPath, $"\"{this.registry.RegistryPath}\\{nc.Item.Key}.xml\"");
                            }));
                        }

                        // The separator is added only when the Notepad entry exists, so the menu
                        // never starts with a separator.
                        if (menu.Items.Count > 0)
                            menu.Items.Add(new ToolStripSeparator());

                        // Creates a fresh reader from the saved type name and feeds it the same
                        // services and parameters that the loaders use. A registry-aware reader
                        // then reads its settings back by key before the dialog edits them. If
                        // InstanceHelper cannot create the type, it returns null and the item does
                        // nothing.
                        menu.Items.Add(new ToolStripMenuItem("Properties", null, (obj, args) =>
                        {
                            var instance = InstanceHelper.CreateInstance<IDataSourceReader>(nc.Item.DataType);

                            if (instance != null)
                            {
                                instance.Initialize(_UIContext.GetTokenStoreService());
                                instance.Initialize(_UIContext.GetSecurityService());
                                instance.Initialize(_UIContext.GetValueStoreService());
                                instance.Initialize(_UIContext.ProjectProperties);
                                instance.Initialize(nc.Item.Parameters);

                                var registryReader = instance as IDataSourceRegistry;

                                if (registryReader != null)
                                {
                                    registryReader.RegistryKey = nc.Item.Key;
                                    registryReader.InitializeFromRegistry(this.registry);
                                }

                                using (var f = new FConnectionProperties(instance))
                                {
                                    if (f.ShowDialog(_UIContext.MainForm) == DialogResult.OK)
                                    {
                                        // Only an entry still stored under the dialog's key is
                                        // updated. Its type, base type, description and key are
                                        // kept, and only Parameters come from the dialog. If the
                                        // key is gone, nothing is saved, but the tree is still
                                        // refreshed.
                                        var existing = this.registry.Get(f.Registry.RegistryKey);

                                        if (existing != null)
                                        {
                                            this.registry.Update(
                                                f.Registry.RegistryKey,
                                                new ConnectionRegistryItem
                                                {
                                                    DataType = existing.DataType,
                                                    BaseType = existing.BaseType,
                                                    Description = existing.Description,
                                                    Key = existing.Key,
                                                    Parameters = f.Registry.GetRegistryInitializationParameters()
                                                });
                                        }

                                        // The names are read before SetUp, which clears the tree
                                        // and leaves the old TreeNode objects detached. The new
                                        // nodes are found again by these names.
                                        var parentNodeKey = node.Node?.Parent?.Name;
                                        var nodeKey = node?.Node?.Name;

                                        // Runs on the UI thread, unlike the toolbar Refresh, so
                                        // the window waits until the library has reloaded.
                                        _UIContext.RefreshConnectionLibrary();

                                        SetUp();

                                        if (parentNodeKey != null)
                                        {
                                            // Searches top-level nodes only. The reselect
                                            // therefore works for a connection under a category
                                            // root, for example parent "Data" and node "MyDb". For
                                            // deeper nodes such as a Podio organisation, no parent
                                            // is found and the tree stays collapsed.
                                            var foundNodeA = serverList.TreeView.Nodes.Find(parentNodeKey, false).FirstOrDefault();

                                            if (foundNodeA != null)
                                            {
                                                foundNodeA.Expand();

                                                if (nodeKey != null)
                                                {
                                                    // If no child has that name, the selection is set to
                                                    // null.
                                                    serverList.TreeView.SelectedNode = foundNodeA.Nodes.Find(nodeKey, false).FirstOrDefault();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }));

                        menu.Items.Add(new ToolStripSeparator());

                        menu.Items.Add(new ToolStripMenuItem("Delete Connection", null, (obj, args) =>
                        {
                            var message = String.Format("Deleting this connection will break any projects linked to this connection.\r\n\r\nAre you sure you wish to delete the connection '{0}'.", nc.Item.Key);

                            if (MessageBox.Show(this, message, "Connection Library", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                // The entry is looked up through Items by key. The rebuilt tree
                                // then drops the node and any schema loaded under it.
                                this.registry.Delete(this.registry.Items[nc.Item.Key]);
                                SetUp();
                            }
                        }));

                        if (nc.QueryTool)
                        {
                            if (menu.Items.Count > 0)
                                menu.Items.Add(new ToolStripSeparator());

                            menu.Items.Add(new ToolStripMenuItem("Open SQL Query Tool", null, (obj, args) =>
                            {
                                OpenSQLQueryTool(nc);
                            }));
                        }

                        // Shown at the mouse position in tree coordinates. A new menu is built on
                        // every right-click.
                        menu.Show(serverList.TreeView, new Point(e.X, e.Y));
                    }
                }

                // A node has only one Tag, so at most one of the two menus opens.
                if (node.Node.Tag != null && node.Node.Tag is ConnectionWrapper)
                {
                    var cw = (ConnectionWrapper)node.Node.Tag;
                    if (e.Button == MouseButtons.Right)
                    {
                        var menu = new ContextMenuStrip { Font = UIFontHelper.Font };

                        // Each click calls GetReader again with the current registry, services and
                        // project properties.
                        menu.Items.Add(new ToolStripMenuItem("Connect to Source (A)", null, new EventHandler(delegate (object obj, EventArgs args)
                        {
                            if (ConnectDatasource != null)
                            {
                                ConnectDatasource(cw.GetReader(_UIContext.GetTokenStoreService(), _UIContext.GetSecurityService(), this.registry, _UIContext.GetValueStoreService(), _UIContext.ProjectProperties), DataSchemaSide.A);
                            }
                        })));

                        menu.Items.Add(new ToolStripMenuItem("Connect to Target (B)", null, new EventHandler(delegate (object obj, EventArgs args)
                        {
                            if (ConnectDatasource != null)
                            {
                                ConnectDatasource(cw.GetReader(_UIContext.GetTokenStoreService(), _UIContext.GetSecurityService(), this.registry, _UIContext.GetValueStoreService(), _UIContext.ProjectProperties), DataSchemaSide.B);
                            }
                        })));

                        // Preview is false on the FetchXML and SOQL Query leaves, so they get no
                        // Preview Data entry.
                        if (cw.Preview)
                        {
                            menu.Items.Add(new ToolStripSeparator());

                            menu.Items.Add(new ToolStripMenuItem("Preview Data", null, new EventHandler(delegate (object obj, EventArgs args)
                            {
                                if (PreviewData != null)
                                {
                                    // node.Node.Name is the key the loader gave the leaf. The
                                    // unnamed FetchXML and SOQL leaves never reach this item,
                                    // because they have no Preview Data entry.
                                    PreviewData(cw.GetReader(_UIContext.GetTokenStoreService(), _UIContext.GetSecurityService(), this.registry, _UIContext.GetValueStoreService(), _UIContext.ProjectProperties), node.Node.Name);
                                }
                            })));
                        }

                        menu.Show(serverList.TreeView, new Point(e.X, e.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Double-clicking a selected leaf that carries a ConnectionWrapper connects it with
        /// DataSchemaSide.None, leaving the side to the host. A node with children does not connect
        /// this way, for example a CRM entity, which has a Lists child.
        /// </summary>
        private void TreeView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var node = serverList.TreeView.HitTest(e.X, e.Y);

            if (node.Node != null && serverList.TreeView.SelectedNode == node.Node &&
                node.Node.Nodes.Count == 0 &&
                node.Node.Tag != null &&
                node.Node.Tag is ConnectionWrapper)
            {
                var cw = (ConnectionWrapper)node.Node.Tag;

                if (e.Button == MouseButtons.Left && ConnectDatasource != null)
                {
                    ConnectDatasource(cw.GetReader(_UIContext.GetTokenStoreService(), _UIContext.GetSecurityService(), this.registry, _UIContext.GetValueStoreService(), _UIContext.ProjectProperties), DataSchemaSide.None);
                }
            }
        }

        /// <summary>
        /// Runs, at most once, the loader for the connection type of the node being expanded.
        /// Because the handler is async void, the TreeView expands at once and shows the
        /// placeholders while the load runs; the loader then fills or replaces them on the UI
        /// thread. The wait cursor stays until the finally, which runs only after the awaited load
        /// ends. Nodes with no tag, a ConnectionWrapper tag or a loaded container do nothing.
        /// </summary>
        private async void TreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                if (e.Node != null && e.Node.Tag != null)
                {
                    NodeContainer container = e.Node.Tag as NodeContainer;

                    if (container != null && container.Item != null && !container.Loaded)
                    {
                        if (container.Item.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers")
                        {
                            await LoadSQLSchema(e.Node, container.Item);
                            // Reached only when the awaited load returns. An exception skips this
                            // assignment and goes to the catch below.
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers")
                        {
                            await LoadSQLClientSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                        {
                            await LoadODBCSQLSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers")
                        {
                            await LoadOLEDBSQLSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado" || container.Item.BaseType == "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado")
                        {
                            await LoadADOSQLSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe")
                        {
                            await LoadSQLCESchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite")
                        {
                            await LoadSQLiteSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.Access.AccessDataSourceReader, Belverel.DataSync.Providers")
                        {
                            await LoadAccessSQLSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010"
                            || container.Item.DataType == "Belverel.DataSync.Providers.MSSharePoint.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint")
                        {
                            await LoadSharePointSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline")
                        {
                            await LoadSharePointOnlineSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        // The Podio, CRM and MongoDB loaders also serve deeper nodes. Those nodes
                        // carry NodeContainers whose Item is the connection, so they reach the
                        // same branch, and the loader reads the level from container.Tag.
                        if (container.Item.DataType == "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio")
                        {
                            await LoadPodioSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011")
                        {
                            await LoadCrmSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore")
                        {
                            await LoadWebStoreSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure" ||
                            container.Item.DataType == "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure")
                        {
                            // Azure connections of either reader type list both blob containers
                            // and tables. The placeholders are cleared here, then each loader adds
                            // its own folder, Blobs first.
                            e.Node.Nodes.Clear();
                            await LoadAzureBlobSchema(e.Node, container.Item);
                            await LoadAzureTableSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.AmazonS3.AmazonS3DataSourceReader, Belverel.DataSync.Providers.AmazonS3")
                        {
                            // Amazon connections load only the folder for their own reader type.
                            // The other placeholder, cleared here, does not come back.
                            e.Node.Nodes.Clear();
                            await LoadAmazonS3Schema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3")
                        {
                            e.Node.Nodes.Clear();
                            await LoadAmazonSimpleDBSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData")
                        {
                            // LoadODataSchema clears the Entities placeholder itself and adds
                            // EntitySets, plus Singletons when there are any.
                            await LoadODataSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce")
                        {
                            // Cleared because LoadSalesforceSchema adds its own Objects folder;
                            // without this, two would show.
                            e.Node.Nodes.Clear();
                            await LoadSalesforceSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == "Belverel.DataSync.Providers.Pipedrive.PipedriveDatasourceReader, Belverel.DataSync.Providers.Pipedrive")
                        {
                            // Pipedrive's Objects placeholder is replaced by the Lists folder that
                            // LoadPipedriveSchema builds.
                            e.Node.Nodes.Clear();
                            await LoadPipedriveSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }

                        if (container.Item.DataType == MONGO_DB || container.Item.DataType == MONGO_DB_PODIO)
                        {
                            // Clears the connection node's Databases placeholder or a database
                            // node's Containers placeholder. LoadMongoDbSchema clears the node
                            // again itself.
                            e.Node.Nodes.Clear();
                            await LoadMongoDbSchema(e.Node, container.Item);
                            container.Loaded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Mono's WinForms drops what an async void handler throws, so a failed load is
                // handed to the application's error handler, as on Windows.
                Application.OnThreadException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        #region Lazy Loaded Database Schema Tree Nodes

        /// <summary>
        /// Lists the tables and views of the connection's database through the OLE DB schema
        /// provider. The schema query runs on a worker thread through GetDbSchemaInformation, and
        /// the node updates happen after the await, on the UI thread. Each table or view becomes a
        /// leaf keyed by its qualified name, shown as "schema.name", sorted by that text, and
        /// tagged with a SourceTable wrapper. A SQL Query leaf follows the two folders.
        /// </summary>
        private async Task LoadSQLSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            // Built before the title changes, so a failure here reaches BeforeExpand with the
            // title as it was.
            var connStr = new DataSyncSqlConnectionString(_UIContext.GetSecurityService(), GetValue(item.Parameters, "ConnectionString"));

            // The suffix shows while the load runs. The finally restores the saved title whether
            // or not the load throws.
            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = new SqlServerSchemaOleDbProvider(connStr.GetConnectionString());
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                // Only the folders' children are cleared; the folders themselves stay.
                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                // Sorting on "schema.name" keeps each schema's objects together, for example dbo.B
                // before sales.A.
                foreach (var t in info.Tables.OrderBy((s) => { return s.Schema + "." + s.Name; }))
                {
                    var cNode = node.Nodes["Tables"].Nodes.Add(t.ToQualifiedName(), t.Schema + "." + t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    cNode.Tag = GetWrapper(item, "SourceTable", t.ToQualifiedName());
                }

                foreach (var v in info.Views.OrderBy((s) => { return s.Schema + "." + s.Name; }))
                {
                    var cNode = node.Nodes["Views"].Nodes.Add(v.ToQualifiedName(), v.Schema + "." + v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    cNode.Tag = GetWrapper(item, "SourceTable", v.ToQualifiedName());
                }

                // This leaf's wrapper holds the copied parameters and RegistryKey but no
                // SourceTable.
                var qNode = node.Nodes.Add("Query", "SQL Query", (int)ImageIndex.View, (int)ImageIndex.View);
                qNode.Tag = GetWrapper(item);
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Same tree shape as LoadSQLSchema, read through the SqlClient schema provider instead of
        /// OLE DB.
        /// </summary>
        private async Task LoadSQLClientSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var connStr = new DataSyncSqlConnectionString(_UIContext.GetSecurityService(), GetValue(item.Parameters, "ConnectionString"));

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = new SqlSchemaSqlClientProvider(connStr.GetConnectionString(), null);
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (var t in info.Tables.OrderBy((s) => { return s.Schema + "." + s.Name; }))
                {
                    var cNode = node.Nodes["Tables"].Nodes.Add(t.ToQualifiedName(), t.Schema + "." + t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    cNode.Tag = GetWrapper(item, "SourceTable", t.ToQualifiedName());
                }

                foreach (var v in info.Views.OrderBy((s) => { return s.Schema + "." + s.Name; }))
                {
                    var cNode = node.Nodes["Views"].Nodes.Add(v.ToQualifiedName(), v.Schema + "." + v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    cNode.Tag = GetWrapper(item, "SourceTable", v.ToQualifiedName());
                }

                var qNode = node.Nodes.Add("Query", "SQL Query", (int)ImageIndex.View, (int)ImageIndex.View);
                qNode.Tag = GetWrapper(item);
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Builds the ODBC schema tree. The connection string is parsed with the flag set to true,
        /// the same flag OpenSQLQueryTool passes for System.Data.Odbc. Tables and views keep the
        /// provider's order and show their bare names. Every leaf, the SQL Query leaf included,
        /// also carries the provider's StartQuoteChar, EndQuoteChar and ParameterMarker as wrapper
        /// parameters.
        /// </summary>
        private async Task LoadODBCSQLSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var connStr = new DataSyncSqlConnectionString(_UIContext.GetSecurityService(), GetValue(item.Parameters, "ConnectionString"), true);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = new SqlSchemaOdbcProvider(connStr.GetConnectionString(), null);
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (var t in info.Tables)
                {
                    var tableNode = node.Nodes["Tables"].Nodes.Add(t.Name, t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "SourceTable", t.ToQualifiedName());

                    // These three values come from the schema provider after it has been queried,
                    // and they are copied onto each leaf's wrapper.
                    wrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                    wrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                    wrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);

                    tableNode.Tag = wrapper;
                }

                foreach (var v in info.Views)
                {
                    var vNode = node.Nodes["Views"].Nodes.Add(v.Name, v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    var wrapper = GetWrapper(item, "SourceTable", v.ToQualifiedName());

                    wrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                    wrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                    wrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);

                    vNode.Tag = wrapper;
                }

                var queryNode = node.Nodes.Add("Query", "SQL Query", (int)ImageIndex.View, (int)ImageIndex.View);
                var qWrapper = GetWrapper(item);

                qWrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                qWrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                qWrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);
                queryNode.Tag = qWrapper;
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Generic OLE DB variant of the ODBC loader. It uses the OLE DB schema provider and no
        /// ODBC flag. Leaves again show bare names in provider order and carry the quote characters
        /// and the parameter marker.
        /// </summary>
        private async Task LoadOLEDBSQLSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var connStr = new DataSyncSqlConnectionString(_UIContext.GetSecurityService(), GetValue(item.Parameters, "ConnectionString"));

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = new SqlSchemaOleDbProvider(connStr.GetConnectionString());
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (SqlTable t in info.Tables)
                {
                    var childNode = node.Nodes["Tables"].Nodes.Add(t.Name, t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "SourceTable", t.ToQualifiedName());

                    wrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                    wrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                    wrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);

                    childNode.Tag = wrapper;
                }

                foreach (SqlView v in info.Views)
                {
                    var childNode = node.Nodes["Views"].Nodes.Add(v.Name, v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    var wrapper = GetWrapper(item, "SourceTable", v.ToQualifiedName());

                    wrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                    wrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                    wrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);

                    childNode.Tag = wrapper;
                }

                var queryNode = node.Nodes.Add("Query", "SQL Query", (int)ImageIndex.View, (int)ImageIndex.View);
                var qWrapper = GetWrapper(item);

                qWrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                qWrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                qWrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);
                queryNode.Tag = qWrapper;
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Asks the ADO reader itself for a schema provider. The reader type named by the entry's
        /// DataType is loaded (throwing if it is missing), created by reflection, and its
        /// GetSchemaProvider is called with the saved ProviderName, the connection string and null.
        /// All of this runs on the UI thread before the try, so a failure leaves the title
        /// unchanged.
        /// </summary>
        private async Task LoadADOSQLSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var connStr = new DataSyncSqlConnectionString(_UIContext.GetSecurityService(), GetValue(item.Parameters, "ConnectionString"));
            var providerName = GetValue(item.Parameters, "ProviderName");

            var provider = Type.GetType(item.DataType, true);
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture);
            // With a derived reader, DataType names the subclass, so GetSchemaProvider is looked
            // up on that type. NonPublic is among the flags, so a non-public method is found too.
            var schemaprovider = provider.InvokeMember("GetSchemaProvider", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, instance, new object[] { providerName, connStr.GetConnectionString(), null }, CultureInfo.CurrentCulture);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                // The returned object must implement ISqlSchemaProvider. Otherwise this cast
                // throws inside the try, and the finally still restores the title.
                var schema = (ISqlSchemaProvider)schemaprovider;
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (var t in info.Tables.OrderBy((s) => { return s.Schema + "." + s.Name; }))
                {
                    // An empty schema shows the bare name: Schema "" with Name "Orders" gives
                    // "Orders", while "dbo" gives "dbo.Orders". The sort key is still Schema + "."
                    // + Name, so schemaless objects sort together.
                    var tableNode = node.Nodes["Tables"].Nodes.Add(t.ToQualifiedName(), String.IsNullOrEmpty(t.Schema) ? t.Name : t.Schema + "." + t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "SourceTable", t.ToQualifiedName());

                    wrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                    wrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                    wrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);

                    tableNode.Tag = wrapper;
                }

                foreach (var v in info.Views.OrderBy((s) => { return s.Schema + "." + s.Name; }))
                {
                    var vNode = node.Nodes["Views"].Nodes.Add(v.ToQualifiedName(), String.IsNullOrEmpty(v.Schema) ? v.Name : v.Schema + "." + v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    var wrapper = GetWrapper(item, "SourceTable", v.ToQualifiedName());

                    wrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                    wrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                    wrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);

                    vNode.Tag = wrapper;
                }

                var queryNode = node.Nodes.Add("Query", "SQL Query", (int)ImageIndex.View, (int)ImageIndex.View);
                var qWrapper = GetWrapper(item);

                qWrapper.Parameters.Add("StartQuoteChar", schema.StartQuoteChar);
                qWrapper.Parameters.Add("EndQuoteChar", schema.EndQuoteChar);
                qWrapper.Parameters.Add("ParameterMarker", schema.ParameterMarker);
                queryNode.Tag = qWrapper;
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Builds a SQL Server Compact connection string from FileName, the current culture's LCID
        /// and an optional Password. It then creates the schema provider by reflection with that
        /// string and null. For example, FileName C:\data\a.sdf under LCID 1033 with no password
        /// gives "Data Source='C:\data\a.sdf';Persist Security Info=False;Lcid=1033". Leaves show
        /// bare names in provider order, carry only SourceTable, and no SQL Query leaf is added.
        /// </summary>
        private async Task LoadSQLCESchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Build our connection string
            var connStr = $"Data Source='{GetValue(item.Parameters, "FileName")}';Persist Security Info=False;Lcid={CultureInfo.CurrentCulture.LCID}";

            if (!String.IsNullOrEmpty(GetValue(item.Parameters, "Password")))
            {
                // A saved password replaces the Persist Security Info setting with
                // Password=<value>.
                connStr = $"Data Source='{GetValue(item.Parameters, "FileName")}';Password={GetValue(item.Parameters, "Password")};Lcid={CultureInfo.CurrentCulture.LCID}";
            }

            // Type.GetType without throwOnError returns null when the type cannot be loaded. The
            // InvokeMember line then throws before the try, and the exception reaches
            // BeforeExpand's catch.
            var provider = Type.GetType("Belverel.DataSync.Providers.SqlCe.SqlCeSchemaDbProvider, Belverel.DataSync.Providers.SqlCe");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, new object[] { connStr, null }, CultureInfo.CurrentCulture);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = (ISqlSchemaProvider)instance;
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (SqlTable t in info.Tables)
                {
                    var childNode = node.Nodes["Tables"].Nodes.Add(t.Name, t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "SourceTable", t.ToQualifiedName());
                    childNode.Tag = wrapper;
                }

                foreach (SqlView v in info.Views)
                {
                    var childNode = node.Nodes["Views"].Nodes.Add(v.Name, v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    var wrapper = GetWrapper(item, "SourceTable", v.ToQualifiedName());
                    childNode.Tag = wrapper;
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Passes the saved ConnectionString unchanged to the SQLite schema provider, which is
        /// created by reflection with that string and null. The tree shape matches LoadSQLCESchema:
        /// bare names in provider order, SourceTable wrappers and no query leaf.
        /// </summary>
        private async Task LoadSQLiteSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Build our connection string
            var connStr = GetValue(item.Parameters, "ConnectionString");

            var provider = Type.GetType("Belverel.DataSync.Providers.SQLite.SqlSchemaSQLiteProvider, Belverel.DataSync.Providers.SQLite");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, new object[] { connStr, null }, CultureInfo.CurrentCulture);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = (ISqlSchemaProvider)instance;
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (SqlTable t in info.Tables)
                {
                    var childNode = node.Nodes["Tables"].Nodes.Add(t.Name, t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "SourceTable", t.ToQualifiedName());
                    childNode.Tag = wrapper;
                }

                foreach (SqlView v in info.Views)
                {
                    var childNode = node.Nodes["Views"].Nodes.Add(v.Name, v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    var wrapper = GetWrapper(item, "SourceTable", v.ToQualifiedName());
                    childNode.Tag = wrapper;
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Assembles an OLE DB connection string for an Access file. It picks the ACE 12.0 provider
        /// in a 64-bit process or when Ace12Installed reports it, and Jet 4.0 otherwise.
        /// Credentials go in exactly as saved. The leaves follow the SQL Server Compact pattern.
        /// </summary>
        private async Task LoadAccessSQLSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            var connStr = new StringBuilder();
            var filename = GetValue(item.Parameters, "FileName");
            var workgroupFileName = GetValue(item.Parameters, "WorkgroupFileName");
            var username = GetValue(item.Parameters, "Username");
            var password = GetValue(item.Parameters, "Password");

            if (Environment.Is64BitProcess || Ace12Installed.IsInstalled)
            {
                connStr.Append("Provider=Microsoft.ACE.OLEDB.12.0;");
                connStr.AppendFormat("Data Source='{0}';", filename);

                // With a workgroup file and a username, ACE writes the user as User ID and
                // Password. Without a workgroup file, ACE adds Persist Security Info=False and
                // Jet OLEDB:Database Password when a password is saved.
                if (!string.IsNullOrEmpty(workgroupFileName))
                {
                    connStr.AppendFormat("Jet OLEDB:System Database='{0}';", workgroupFileName);

                    // User ID and Password are added only when a username is set. An empty
                    // password then still writes "Password=;".
                    if (!string.IsNullOrEmpty(username))
                    {
                        connStr.AppendFormat("User ID={0};", username);
                        connStr.AppendFormat("Password={0};", password);
                    }
                }
                else
                {
                    connStr.Append("Persist Security Info=False;");
                    if (!string.IsNullOrEmpty(password))
                    {
                        connStr.AppendFormat("Jet OLEDB:Database Password={0};", password);
                    }
                }
            }
            else
            {
                // Jet branch. Workgroup handling is the same as for ACE, but Persist Security Info
                // is not added. For example, FileName C:\db\a.mdb with Password pw and no
                // workgroup gives "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='C:\db\a.mdb';Jet
                // OLEDB:Database Password=pw;".
                connStr.Append("Provider=Microsoft.Jet.OLEDB.4.0;");
                connStr.AppendFormat("Data Source='{0}';", filename);

                if (!string.IsNullOrEmpty(workgroupFileName))
                {
                    connStr.AppendFormat("Jet OLEDB:System Database='{0}';", workgroupFileName);

                    if (!string.IsNullOrEmpty(username))
                    {
                        connStr.AppendFormat("User ID={0};", username);
                        connStr.AppendFormat("Password={0};", password);
                    }
                }
                else if (!String.IsNullOrEmpty(password))
                {
                    connStr.AppendFormat("Jet OLEDB:Database Password={0};", password);
                }
            }

            // The Access schema provider is loaded by name from the providers assembly (025),
            // with the built string and a null second argument.
            var provider = Type.GetType("DatabaseSchema.SqlSchemaNavigator.SqlSchemaAccessDbProvider, Belverel.DataSync.Providers");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, new object[] { connStr.ToString(), null }, CultureInfo.CurrentCulture);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var schema = (ISqlSchemaProvider)instance;
                var info = await Task.Run(() => { return GetDbSchemaInformation(schema); });

                node.Nodes["Tables"].Nodes.Clear();
                node.Nodes["Views"].Nodes.Clear();

                foreach (var t in info.Tables)
                {
                    var tableNode = node.Nodes["Tables"].Nodes.Add(t.Name, t.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "SourceTable", t.ToQualifiedName());
                    tableNode.Tag = wrapper;
                }

                foreach (var v in info.Views)
                {
                    var tableNode = node.Nodes["Views"].Nodes.Add(v.Name, v.Name, (int)ImageIndex.View, (int)ImageIndex.View);
                    var wrapper = GetWrapper(item, "SourceTable", v.ToQualifiedName());
                    tableNode.Tag = wrapper;
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }
        #endregion

        #region Lazy Loaded SaaS Tree Schema Nodes

        /// <summary>
        /// Lists the lists of an on-premises SharePoint site. The URL comes from SharePointUrl, or
        /// from ListUrl when that is empty. Credentials default to WebCredentials.Credentials. A
        /// saved Username switches to a NetworkCredential whose password is passed through the
        /// security service's DecyptValue, with Domain added when one is saved. The placeholders
        /// are replaced by one ListName leaf per list, and the node is expanded at the end.
        /// </summary>
        private async Task LoadSharePointSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var securityService = this._UIContext.GetSecurityService();

            // Create the schema object inside so it stays in the Closure
            var session = new WebSession();
            ICredentials provider = WebCredentials.Credentials;
            var listUrl = GetValue(item.Parameters, "SharePointUrl");
            
            if (String.IsNullOrEmpty(listUrl))
                listUrl = GetValue(item.Parameters, "ListUrl");
                
            var username = GetValue(item.Parameters, "Username");

            if (!string.IsNullOrEmpty(username))
            {
                if (string.IsNullOrEmpty(GetValue(item.Parameters, "Domain")))
                {
                    provider = new NetworkCredential(username, securityService.DecyptValue(GetValue(item.Parameters, "Password")));
                }
                else
                {
                    provider = new NetworkCredential(username, securityService.DecyptValue(GetValue(item.Parameters, "Password")), GetValue(item.Parameters, "Domain"));
                }
            }

            // AuthenticationScheme is parsed ignoring case. A value that names no member throws
            // ArgumentException here, before the title changes.
            var auth = GetValue(item.Parameters, "AuthenticationScheme");

            if (!String.IsNullOrEmpty(auth))
            {
                session.AuthenticationScheme = (WebSession.AuthenticationMode)Enum.Parse(typeof(WebSession.AuthenticationMode), auth, true);

                if (session.AuthenticationScheme == WebSession.AuthenticationMode.Office365)
                {
                    // Each FedCookie parameter, matched ignoring case, adds one cookie. Its value
                    // is split on ';', and the four parts fill the Cookie constructor's name,
                    // value, path and domain, in that order.
                    foreach (var p in item.Parameters)
                    {
                        if (p.Name.Equals("FedCookie", StringComparison.OrdinalIgnoreCase))
                        {
                            var parts = new StringSplit(p.Value, ';');
                            session.AddCookie(new Cookie(parts.Value1, parts.Value2, parts.Value3, parts.Value4));
                        }
                    }

                    session.IsAuthenticated = true;
                }
            }

            var schema = new SharePointSchemaNavigator(session, listUrl, provider);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                // Removes the Sites and Lists placeholders. Lists go directly under the connection
                // node, not into a folder.
                node.Nodes.Clear();

                // Only the schema call runs on a worker thread. The loop adds nodes on the UI
                // thread after the await.
                foreach (var l in await Task.Run(() => { return schema.GetSharePointLists(listUrl); }))
                {
                    var childNode = node.Nodes.Add(l.Name, l.Name, (int)ImageIndex.Table, (int)ImageIndex.Table);
                    var wrapper = GetWrapper(item, "ListName", l.Name);
                    childNode.Tag = wrapper;
                }
            }
            finally
            {
                node.Text = nodeTitle;
                // Expands again after the children were replaced, so the new leaves are shown.
                node.Expand();
            }
        }

        /// <summary>
        /// Serves three levels of the Podio tree, told apart by the NodeContainer's Tag. The
        /// connection node loads organisations, an "Organisation" node loads its spaces, and a
        /// "Space" node loads its apps into the Apps folder. Each level is sorted by name and uses
        /// a schema navigator created by reflection from the saved client id, secret, tokens and
        /// expiry.
        /// </summary>
        private async Task LoadPodioSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var clientid = GetValue(item.Parameters, "ClientID");
            var clientsecret = GetValue(item.Parameters, "ClientSecret");
            var accesstoken = GetValue(item.Parameters, "AccessToken");
            var refreshtoken = GetValue(item.Parameters, "RefreshToken");
            var tokenexpires = GetValue(item.Parameters, "TokenExpires");

            var provider = Type.GetType("Belverel.DataSync.Providers.Podio.PodioSchemaNavigator, Belverel.DataSync.Providers.Podio");
            // TokenExpires is parsed with DateTime.Parse in the current culture. A missing value
            // makes Parse throw ArgumentNullException before the try.
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, new object[] { accesstoken, refreshtoken, clientid, clientsecret, DateTime.Parse(tokenexpires) }, CultureInfo.CurrentCulture);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                if (node.Tag is NodeContainer)
                {
                    NodeContainer nc = (NodeContainer)node.Tag;

                    if (String.IsNullOrEmpty(nc.Tag))
                    {
                        node.Nodes.Clear();
                        // GetOrgs maps organisation names to ids. The names are dictionary keys,
                        // so each appears once.
                        var orgs = await Task.Run(() => { return (Dictionary<string, int>)provider.InvokeMember("GetOrgs", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });
                        node.Text = nodeTitle;

                        foreach (var key in orgs.Keys.OrderBy((k) => { return k; }))
                        {
                            var cNode = node.Nodes.Add(key, key, (int)ImageIndex.PodioOrg, (int)ImageIndex.PodioOrg);
                            cNode.Nodes.Add("Spaces", "Spaces", (int)ImageIndex.Folder);
                            // Each organisation gets a Spaces placeholder and a NodeContainer
                            // holding the same registry item, so BeforeExpand sends it back here
                            // with Tag "Organisation".
                            cNode.Tag = new NodeContainer { Item = item, TagInt = orgs[key], Tag = "Organisation" };
                        }

                        return;
                    }

                    if (nc.Tag == "Organisation")
                    {
                        node.Nodes.Clear();
                        // nc.TagInt is the organisation id stored when the organisation node was
                        // created.
                        var spaces = await Task.Run(() => { return (Dictionary<string, int>)provider.InvokeMember("GetOrgSpaces", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, new object[] { nc.TagInt }); });
                        node.Text = nodeTitle;

                        foreach (string key in spaces.Keys.OrderBy((k) => { return k; }))
                        {
                            var cNode = node.Nodes.Add(key, key, (int)ImageIndex.PodioSpace, (int)ImageIndex.PodioSpace);
                            // A space node holds an Apps placeholder for the next level, plus
                            // Members and Contacts leaves that need no loading.
                            cNode.Nodes.Add("Apps", "Apps", (int)ImageIndex.PodioApps, (int)ImageIndex.PodioApps);
                            cNode.Tag = new NodeContainer { Item = item, TagInt = spaces[key], Tag = "Space" };

                            var memberNode = cNode.Nodes.Add("Members", "Members", (int)ImageIndex.PodioMember, (int)ImageIndex.PodioMember);
                            var cw = GetWrapper(item, "SpaceID", spaces[key].ToString());
                            // The copy switches to the members reader, with SpaceID taken from the
                            // space id. The contacts leaf below does the same with the contacts
                            // reader.
                            cw.Item.DataType = "Belverel.DataSync.Providers.Podio.PodioMembersDataSourceReader, Belverel.DataSync.Providers.Podio";
                            cw.Parameters.Add("Space", $"{cNode.Parent.Parent.Text}/{key}");
                            memberNode.Tag = cw;

                            var contactNode = cNode.Nodes.Add("Contacts", "Contacts", (int)ImageIndex.PodioContact, (int)ImageIndex.PodioContact);
                            cw = GetWrapper(item, "SpaceID", spaces[key].ToString());
                            cw.Item.DataType = "Belverel.DataSync.Providers.Podio.PodioContactsDataSourceReader, Belverel.DataSync.Providers.Podio";
                            cw.Parameters.Add("Space", $"{cNode.Parent.Parent.Text}/{key}");
                            contactNode.Tag = cw;
                        }

                        return;
                    }

                    if (nc.Tag == "Space")
                    {
                        var apps = await Task.Run(() => { return (Dictionary<string, int>)provider.InvokeMember("GetSpaceApps", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, new object[] { nc.TagInt }); });
                        // The title is restored before the loop because each app's App parameter
                        // is built from node texts: the organisation node's text from three levels
                        // up and this space node's text from two. Without the restore, the path
                        // would contain " (Loading...)". For example, organisation "OrgA", space
                        // "Sales" and app "Leads" give "OrgA/Sales/Leads".
                        node.Text = nodeTitle;
                        // Only the Apps folder is cleared; the Members and Contacts leaves stay.
                        node.Nodes["Apps"].Nodes.Clear();

                        foreach (var key in apps.Keys.OrderBy((k) => { return k; }))
                        {
                            var cNode = node.Nodes["Apps"].Nodes.Add(key, key, (int)ImageIndex.PodioApp, (int)ImageIndex.PodioApp);
                            var cw = GetWrapper(item, "AppID", apps[key].ToString());
                            cw.Parameters.Add("App", $"{cNode.Parent.Parent.Parent.Text}/{cNode.Parent.Parent.Text}/{key}");
                            cNode.Tag = cw;
                        }

                        return;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
                node.Expand();
            }
        }

        /// <summary>
        /// Creates a CRM reader by reflection and initialises it with the UI services and the
        /// connection's parameters. For the connection node, it asks the reader for entity and
        /// many-to-many relationship names; for a "List" node, it asks for one entity's option set
        /// names. The reader is created inside the try, so any failure still restores the title.
        /// </summary>
        private async Task LoadCrmSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            try
            {
                var provider = Type.GetType("Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011");
                var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

                instance.Initialize(_UIContext.GetTokenStoreService());
                instance.Initialize(_UIContext.GetSecurityService());
                instance.Initialize(_UIContext.GetValueStoreService());
                instance.Initialize(_UIContext.ProjectProperties);
                instance.Initialize(item.Parameters);

                node.Text = nodeTitle + " (Loading ...)";
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    if (String.IsNullOrEmpty(nc.Tag))
                    {
                        // Only the two folders are cleared; the FetchXML leaf added by SetUp
                        // stays.
                        node.Nodes["Entities"].Nodes.Clear();
                        node.Nodes["Relationships"].Nodes.Clear();

                        var entites = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetEntites", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });
                        // The two calls run one after the other, each on its own worker task.
                        var rels = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetManyToManyRelationships", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                        foreach (string e in entites.OrderBy((s) => { return s; }))
                        {
                            var cNode = node.Nodes["Entities"].Nodes.Add(e, e, (int)ImageIndex.Table, (int)ImageIndex.Table);
                            // An entity node is both a connectable node, through its Entity
                            // wrapper, and a parent. Its Lists child carries a NodeContainer
                            // tagged "List" with the entity name in TagAlt, so expanding that
                            // child comes back here.
                            cNode.Tag = GetWrapper(item, "Entity", e);

                            var oNode = cNode.Nodes.Add("Lists", "Lists", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                            oNode.Tag = new NodeContainer { Item = item, Tag = "List", TagAlt = e };
                            oNode.Nodes.Add("_IM_NOT_HERE_"); // Placeholder child so the node shows as expandable.
                        }

                        foreach (string e in rels.OrderBy((s) => { return s; }))
                        {
                            var cNode = node.Nodes["Relationships"].Nodes.Add(e, e, (int)ImageIndex.Table, (int)ImageIndex.Table);
                            var wrapper = GetWrapper(item, "Relationship", e);
                            // Relationship leaves switch their copy to the many-to-many reader.
                            wrapper.Item.DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmManyToManyDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";
                            cNode.Tag = wrapper;
                        }

                        return;
                    }

                    if (nc.Tag == "List")
                    {
                        // Removes the placeholder child before the option sets are added.
                        node.Nodes.Clear();
                        var lists = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetOptionSetNames", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, new object[] { nc.TagAlt }); });

                        foreach (string e in lists.OrderBy((s) => { return s; }))
                        {
                            var cNode = node.Nodes.Add(e, e, (int)ImageIndex.Table, (int)ImageIndex.Table);

                            var wrapper = GetWrapper(item, "List", e);
                            // Option set leaves carry both List and Entity and use the option set
                            // reader.
                            wrapper.Parameters.Add("Entity", nc.TagAlt);
                            wrapper.Item.DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmOptionSetDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";
                            cNode.Tag = wrapper;
                        }
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Creates the SharePoint Online reader by reflection and initialises it like the other
        /// readers. Its sorted GetLists names become ListName leaves directly under the connection
        /// node, in place of the Lists placeholder.
        /// </summary>
        private async Task LoadSharePointOnlineSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Create the schema object inside so it stays in the Closure
            var provider = Type.GetType("Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            instance.Initialize(_UIContext.GetTokenStoreService());
            instance.Initialize(_UIContext.GetSecurityService());
            instance.Initialize(_UIContext.GetValueStoreService());
            instance.Initialize(_UIContext.ProjectProperties);
            instance.Initialize(item.Parameters);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    node.Nodes.Clear();
                    var lists = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetLists", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    foreach (string l in lists.OrderBy((s) => { return s; }))
                    {
                        var childNode = node.Nodes.Add(l, l, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "ListName", l);
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
                node.Expand();
            }
        }

        /// <summary>
        /// Same pattern as LoadSharePointOnlineSchema, using the WebStore reader's GetSchemaTables.
        /// Each table becomes a leaf with a ListName parameter, replacing the Lists placeholder.
        /// </summary>
        private async Task LoadWebStoreSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Create the schema object inside so it stays in the Closure
            var provider = Type.GetType("Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            instance.Initialize(_UIContext.GetTokenStoreService());
            instance.Initialize(_UIContext.GetSecurityService());
            instance.Initialize(_UIContext.GetValueStoreService());
            instance.Initialize(_UIContext.ProjectProperties);
            instance.Initialize(item.Parameters);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    node.Nodes.Clear();
                    var tables = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetSchemaTables", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    foreach (string t in tables.OrderBy((s) => { return s; }))
                    {
                        var childNode = node.Nodes.Add(t, t, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "ListName", t);
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
                node.Expand();
            }
        }

        /// <summary>
        /// Calls the table reader's static GetTables on a worker thread with the security service,
        /// account name and access key, then adds a Tables folder with one leaf per table. It does
        /// not clear the node: BeforeExpand clears it once, before the blob and table loaders both
        /// add their folders.
        /// </summary>
        private async Task LoadAzureTableSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var accountName = GetValue(item.Parameters, "AccountName");
            var accessKey = GetValue(item.Parameters, "AccessKey");

            var provider = Type.GetType("Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure");

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    var tablesNode = node.Nodes.Add("Tables", "Tables", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var tables = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetTables", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { _UIContext.GetSecurityService(), accountName, accessKey}); });

                    foreach (string t in tables.OrderBy((s) => { return s; }))
                    {
                        var childNode = tablesNode.Nodes.Add(t, t, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "TableName", t);
                        // Forcing the table reader type lets a table leaf under a blob-type
                        // connection still connect as a table. LoadAzureBlobSchema does the same
                        // for containers.
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure";
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Same as LoadAzureTableSchema, but it calls GetContainers and adds a Blobs folder of
        /// ContainerName leaves.
        /// </summary>
        private async Task LoadAzureBlobSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var accountName = GetValue(item.Parameters, "AccountName");
            var accessKey = GetValue(item.Parameters, "AccessKey");

            var provider = Type.GetType("Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure");

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    var containersNode = node.Nodes.Add("Blobs", "Blobs", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var containers = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetContainers", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { _UIContext.GetSecurityService(), accountName, accessKey }); });

                    foreach (string t in containers.OrderBy((s) => { return s; }))
                    {
                        var childNode = containersNode.Nodes.Add(t, t, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "ContainerName", t);
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure";
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Lists buckets through the S3 reader's static GetBuckets, using the key id, secret and
        /// region, and adds an S3 folder of BucketName leaves.
        /// </summary>
        private async Task LoadAmazonS3Schema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var accessKey = GetValue(item.Parameters, "AccessKeyID");
            var accessSecret = GetValue(item.Parameters, "SecretAccessKey");
            // The region falls back to "USWest1" only when the parameter is absent. An empty saved
            // value is passed as it is.
            var accessRegion = GetValue(item.Parameters, "Region") ?? "USWest1";

            var provider = Type.GetType("Belverel.DataSync.Providers.AmazonS3.AmazonS3DataSourceReader, Belverel.DataSync.Providers.AmazonS3");

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    var containersNode = node.Nodes.Add("S3", "S3", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var containers = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetBuckets", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { _UIContext.GetSecurityService(), accessKey, accessSecret, accessRegion }); });

                    foreach (string t in containers.OrderBy((s) => { return s; }))
                    {
                        var childNode = containersNode.Nodes.Add(t, t, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "BucketName", t);
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.AmazonS3.AmazonS3DataSourceReader, Belverel.DataSync.Providers.AmazonS3";
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Same as LoadAmazonS3Schema, using GetDomains, a SimpleDB folder and Domain leaves.
        /// </summary>
        private async Task LoadAmazonSimpleDBSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;
            var accessKey = GetValue(item.Parameters, "AccessKeyID");
            var accessSecret = GetValue(item.Parameters, "SecretAccessKey");
            var accessRegion = GetValue(item.Parameters, "Region") ?? "USWest1";

            var provider = Type.GetType("Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3");

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var nc = node.Tag as NodeContainer;

                if (nc != null)
                {
                    var containersNode = node.Nodes.Add("SimpleDB", "SimpleDB", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var containers = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetDomains", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { _UIContext.GetSecurityService(), accessKey, accessSecret, accessRegion }); });

                    foreach (string t in containers.OrderBy((s) => { return s; }))
                    {
                        var childNode = containersNode.Nodes.Add(t, t, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "Domain", t);
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3";
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Creates and initialises the OData reader, then lists entity sets and singletons, each
        /// call on its own worker task. The EntitySets folder is always added, even when empty. A
        /// Singletons folder appears only when there is at least one singleton. Both kinds of leaf
        /// carry an Entity parameter.
        /// </summary>
        private async Task LoadODataSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Create the schema object inside so it stays in the Closure
            var provider = Type.GetType("Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            instance.Initialize(_UIContext.GetTokenStoreService());
            instance.Initialize(_UIContext.GetSecurityService());
            instance.Initialize(_UIContext.GetValueStoreService());
            instance.Initialize(_UIContext.ProjectProperties);
            instance.Initialize(item.Parameters);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                if (node.Tag is NodeContainer)
                {
                    node.Nodes.Clear();
                    var entityNode = node.Nodes.Add("EntitySets", "EntitySets", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var entityList = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetSchemaEntities", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    foreach (string e in entityList.OrderBy((s) => { return s; }))
                    {
                        var childNode = entityNode.Nodes.Add(e, e, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "Entity", e);
                        childNode.Tag = wrapper;
                    }

                    var singletonList = await Task.Run(() => { return (List<string>)provider.InvokeMember("GetSchemaSingletons", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    if (singletonList.Any())
                    {
                        var singletonNode = node.Nodes.Add("Singletons", "Singletons", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

                        foreach (string s in singletonList.OrderBy((st) => { return st; }))
                        {
                            var childNode = singletonNode.Nodes.Add(s, s, (int)ImageIndex.Table, (int)ImageIndex.Table);
                            var wrapper = GetWrapper(item, "Entity", s);
                            childNode.Tag = wrapper;
                        }
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
            }
        }

        /// <summary>
        /// Adds an Objects folder of ObjectName leaves from GetObjectNames, then a SOQL Query leaf
        /// whose wrapper uses the query reader and hides Preview Data.
        /// </summary>
        private async Task LoadSalesforceSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Create the schema object inside so it stays in the Closure
            var provider = Type.GetType("Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            instance.Initialize(_UIContext.GetTokenStoreService());
            instance.Initialize(_UIContext.GetSecurityService());
            instance.Initialize(_UIContext.GetValueStoreService());
            instance.Initialize(_UIContext.ProjectProperties);
            instance.Initialize(item.Parameters);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                if (node.Tag is NodeContainer)
                {
                    var containersNode = node.Nodes.Add("Objects", "Objects", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var objects = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetObjectNames", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    foreach (string c in objects.OrderBy((s) => { return s; }))
                    {
                        var childNode = containersNode.Nodes.Add(c, c, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "ObjectName", c);
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce";
                        childNode.Tag = wrapper;
                    }

                    var queryWrapper = GetWrapper(item);
                    queryWrapper.Preview = false;
                    queryWrapper.Item.DataType = "Belverel.DataSync.Providers.Salesforce.SalesforceQueryDataSourceReader, Belverel.DataSync.Providers.Salesforce";

                    var tn = new TreeNode("SOQL Query", (int)ImageIndex.View, (int)ImageIndex.View);
                    tn.Tag = queryWrapper;

                    node.Nodes.Add(tn);
                }
            }
            finally
            {
                node.Text = nodeTitle;
                node.Expand();
            }
        }

        /// <summary>
        /// Adds a Lists folder with one List leaf for each name returned by the reader's
        /// GetObjectNames.
        /// </summary>
        private async Task LoadPipedriveSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Create the schema object inside so it stays in the Closure
            var provider = Type.GetType("Belverel.DataSync.Providers.Pipedrive.PipedriveDatasourceReader, Belverel.DataSync.Providers.Pipedrive");
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            instance.Initialize(_UIContext.GetTokenStoreService());
            instance.Initialize(_UIContext.GetSecurityService());
            instance.Initialize(_UIContext.GetValueStoreService());
            instance.Initialize(_UIContext.ProjectProperties);
            instance.Initialize(item.Parameters);

            node.Text = nodeTitle + " (Loading...)";
            try
            {
                if (node.Tag is NodeContainer)
                {
                    var containersNode = node.Nodes.Add("Lists", "Lists", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
                    var lists = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetObjectNames", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    foreach (var l in lists.OrderBy((s) => { return s; }))
                    {
                        var childNode = containersNode.Nodes.Add(l, l, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        var wrapper = GetWrapper(item, "List", l);
                        wrapper.Item.DataType = "Belverel.DataSync.Providers.Pipedrive.PipedriveDatasourceReader, Belverel.DataSync.Providers.Pipedrive";
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
                node.Expand();
            }
        }

        /// <summary>
        /// Handles two levels. With a null Tag, it lists databases, each as a node whose
        /// NodeContainer holds the database name and which has a Containers placeholder. With a
        /// name in Tag, it sets the reader's Database property to that name and lists the
        /// database's collections as leaves. The reader type is the entry's own DataType, so both
        /// MongoDB reader kinds work here.
        /// </summary>
        private async Task LoadMongoDbSchema(TreeNode node, ConnectionRegistryItem item)
        {
            var nodeTitle = node.Text;

            // Create the schema object inside so it stays in the Closure
            var provider = Type.GetType(item.DataType, true);
            var instance = provider.InvokeMember(provider.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            instance.Initialize(_UIContext.GetTokenStoreService());
            instance.Initialize(_UIContext.GetSecurityService());
            instance.Initialize(_UIContext.GetValueStoreService());
            instance.Initialize(_UIContext.ProjectProperties);
            instance.Initialize(item.Parameters);

            node.Text = nodeTitle + " (Loading...)";

            try
            {
                var containerNode = node.Tag as NodeContainer;

                if (containerNode != null)
                {
                    // Removes the placeholder at either level before the children are added.
                    node.Nodes.Clear();

                    if (containerNode.Tag == null)
                    {
                        var dbs = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetDatabases", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                        foreach (var d in dbs.OrderBy((s) => { return s; }))
                        {
                            var childNode = node.Nodes.Add(d, d, (int)ImageIndex.Database, (int)ImageIndex.Database);
                            childNode.Tag = new NodeContainer { Item = item, Tag = d };
                            childNode.Nodes.Add("Containers");
                        }

                        return;
                    }

                    // Set the database from our NodeContainer
                    provider.InvokeMember("Database", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, instance, new object[] { containerNode.Tag });

                    // Runs after Database has been set, on the same reader instance.
                    var collections = await Task.Run(() => { return (IEnumerable<string>)provider.InvokeMember("GetCollections", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, instance, null); });

                    foreach (string l in collections.OrderBy((s) => { return s; }))
                    {
                        var childNode = node.Nodes.Add(l, l, (int)ImageIndex.Table, (int)ImageIndex.Table);
                        // Database and Collection are added to the copy's Item parameters, not the
                        // wrapper's, so a reader built from this leaf sees them alongside the
                        // saved parameters.
                        var wrapper = GetWrapper(item);
                        wrapper.Item.Parameters.Add(new ProviderParameter("Database", containerNode.Tag));
                        wrapper.Item.Parameters.Add(new ProviderParameter("Collection", l));
                        wrapper.Item.DataType = item.DataType;
                        childNode.Tag = wrapper;
                    }
                }
            }
            finally
            {
                node.Text = nodeTitle;
                node.Expand();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Wraps a fresh ConnectionRegistryItem with copied DataType, Description and Key, and a
        /// new ProviderParameter for each saved parameter. Changing the copy's DataType or adding
        /// parameters therefore never alters the registry entry or other leaves. The wrapper's own
        /// Parameters get RegistryKey set to the entry's key.
        /// </summary>
        private static ConnectionWrapper GetWrapper(ConnectionRegistryItem item)
        {
            var cw = new ConnectionWrapper
            {
                Item = new ConnectionRegistryItem()
                {
                    DataType = item.DataType,
                    Description = item.Description,
                    Key = item.Key,
                    Parameters = new List<ProviderParameter>()
                }
            };

            foreach (var p in item.Parameters)
            {
                cw.Item.Parameters.Add(new ProviderParameter
                {
                    Name = p.Name,
                    Value = p.Value,
                    ConfigKey = p.ConfigKey
                });
            }

            cw.Parameters.Add("RegistryKey", item.Key);

            return cw;
        }

        /// <summary>
        /// Makes the same copy, then sets Name to the value and adds one more wrapper parameter,
        /// for example ("ListName", "Tasks").
        /// </summary>
        private static ConnectionWrapper GetWrapper(ConnectionRegistryItem item, string name, string value)
        {
            var cw = new ConnectionWrapper
            {
                Name = value,
                Item = new ConnectionRegistryItem()
                {
                    DataType = item.DataType,
                    Description = item.Description,
                    Key = item.Key,
                    Parameters = new List<ProviderParameter>()
                }
            };

            foreach (var p in item.Parameters)
            {
                cw.Item.Parameters.Add(new ProviderParameter
                {
                    Name = p.Name,
                    Value = p.Value,
                    ConfigKey = p.ConfigKey
                });
            }

            cw.Parameters.Add("RegistryKey", item.Key);
            cw.Parameters.Add(name, value);

            return cw;
        }

        /// <summary>
        /// Returns the value of the first parameter whose name matches ignoring case, or null when
        /// none matches. For example, a saved "connectionstring" answers a request for
        /// "ConnectionString".
        /// </summary>
        private static string GetValue(IEnumerable<ProviderParameter> parameters, string name)
        {
            foreach (var p in parameters)
            {
                if (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return p.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the query tool settings from the saved connection alone: saved parameters or the
        /// defaults " and ?. The tool's action takes the quote characters from the provider's
        /// command builder where it reports them.
        /// </summary>
        private void OpenSQLQueryTool(NodeContainer nc)
        {
            if (nc != null)
            {
                string connStr = null,
                            providerName = null,
                            startQuoteChar = "\"",
                            endQuoteChar = "\"",
                            paramMarker = "?";

                // DataType gives the default provider name: System.Data.OleDb for the OLE DB SQL
                // reader and the generic OLE DB reader, and SqlClient or Odbc for theirs. ADO
                // entries keep null until a ProviderName parameter is read.
                switch (nc.Item.DataType)
                {
                    case "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers":
                        providerName = "System.Data.OleDb";
                        break;

                    case "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers":
                        providerName = "System.Data.SqlClient";
                        break;

                    case "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers":
                        providerName = "System.Data.Odbc";
                        break;
                }
                
                // Parameters are read in saved order. The ODBC flag for ConnectionString uses
                // providerName as it stands when that parameter is reached, so a ProviderName
                // saved after it does not change the flag.
                foreach (var p in nc.Item.Parameters)
                {
                    if (p.Name.Equals("ProviderName", StringComparison.OrdinalIgnoreCase))
                    {
                        // A display-style value such as "Name (System.Data.Odbc)" is cut down to
                        // the part in parentheses.
                        providerName = ParseProviderName( p.Value);
                    }

                    if (p.Name.Equals("ConnectionString", StringComparison.OrdinalIgnoreCase))
                    {
                        connStr = new DataSyncSqlConnectionString(_UIContext.GetSecurityService(), p.Value, string.Equals(providerName, "System.Data.Odbc", StringComparison.OrdinalIgnoreCase)).GetConnectionString();
                    }

                    if (p.Name.Equals("StartQuoteChar", StringComparison.OrdinalIgnoreCase))
                    {
                        startQuoteChar = p.Value;
                    }

                    if (p.Name.Equals("EndQuoteChar", StringComparison.OrdinalIgnoreCase))
                    {
                        endQuoteChar = p.Value;
                    }

                    if (p.Name.Equals("ParameterMarker", StringComparison.OrdinalIgnoreCase))
                    {
                        paramMarker = p.Value;
                    }
                }

                // connStr stays null when no ConnectionString parameter exists.
                var action = new Actions.ActionToolsSqlQueryTool()
                {
                    ConnectorDataType = nc.Item.DataType,
                    ConnectorBaseDataType = nc.Item.BaseType,
                    ProviderName = providerName,
                    ConnectionString = connStr,
                    StartQuoteChar = startQuoteChar,
                    EndQuoteChar = endQuoteChar,
                    ParameterMarker = paramMarker
                };

                action.ExecuteAppAction(_UIContext);
            }
        }

        /// <summary>
        /// Returns the text between the last "(" and the last ")" when both exist in that order, at
        /// least one character lies between them, and "(" is not the first character. For example,
        /// "SQLite (System.Data.SQLite)" gives "System.Data.SQLite". Otherwise, including for null,
        /// blank, "(x)" or "A ()", the value comes back unchanged.
        /// </summary>
        private static string ParseProviderName(string value)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                var cb = value.LastIndexOf(")");
                var ob = value.LastIndexOf("(");

                if (ob > 0 && cb > ob && cb - ob > 1)
                {
                    return value.Substring(ob + 1, cb - ob - 1);
                }
            }

            return value;
        }

        /// <summary>
        /// Gives tooltip text for a connection with no description. Parameter names match
        /// case-sensitively here, unlike GetValue. A null result leaves the tooltip empty. This
        /// runs inside SetUp, so a malformed connection string or URL gives null rather than
        /// throwing.
        /// </summary>
        private string GetProviderToolTip(ConnectionRegistryItem item)
        {
            try
            {
                switch (item.DataType)
                {
                    case "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers":
                        // A missing ConnectionString gives null, which falls to the break, then to
                        // the BaseType check, and ends in null.
                        var csParam = item.Parameters.Where(p => p.Name == "ConnectionString")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(csParam))
                        {
                            // The generic builder reads the same keys (Mono's OleDbConnectionStringBuilder
                            // throws NotImplementedException).
                            var builder = new DbConnectionStringBuilder { ConnectionString = csParam };
                            builder.TryGetValue("Data Source", out var dataSource);
                            // Initial Catalog wins over Database. For example, "Data
                            // Source=srv;Initial Catalog=db" gives "srv/db", and a string with
                            // neither key gives just "srv".
                            if (builder.ContainsKey("Initial Catalog")) return string.Format("{0}/{1}", dataSource, builder["Initial Catalog"]);
                            if (builder.ContainsKey("Database")) return string.Format("{0}/{1}", dataSource, builder["Database"]);
                            return dataSource?.ToString() ?? "";
                        }
                        break;
                    case "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers":
                        csParam = item.Parameters.Where(p => p.Name == "ConnectionString")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(csParam))
                        {
                            var builder = new SqlConnectionStringBuilder(csParam);
                            // SqlConnectionStringBuilder reports a missing catalog as an empty
                            // string, so "Server=srv" alone gives "srv/".
                            return builder.DataSource + "/" + builder.InitialCatalog;
                        }
                        break;
                    case "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers":
                        csParam = item.Parameters.Where(p => p.Name == "ConnectionString")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(csParam))
                        {
                            var builder = new System.Data.Odbc.OdbcConnectionStringBuilder(csParam);
                            // The DSN comes first, so "DSN=sales;Database=crm" gives "sales/crm".
                            if (builder.ContainsKey("Database")) return string.Format("{0}/{1}", builder.Dsn, builder["Database"]);
                            return builder.Dsn ?? "";
                        }
                        break;
                    case "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado":
                        csParam = item.Parameters.Where(p => p.Name == "ConnectionString")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(csParam))
                        {
                            var builder = new DbConnectionStringBuilder { ConnectionString = csParam };

                            // Three key pairs are tried in order, and each needs both of its keys;
                            // for example, "Host=h;Database=d" gives "h/d". With no complete pair,
                            // the case breaks out and ends in null.
                            if (builder.ContainsKey("DataSource") && builder.ContainsKey("Initial Catalog"))
                            {
                                return string.Format("{0}/{1}", builder["DataSource"], builder["Initial Catalog"]);
                            }

                            if (builder.ContainsKey("Host") && builder.ContainsKey("Database"))
                            {
                                return string.Format("{0}/{1}", builder["Host"], builder["Database"]);
                            }

                            if (builder.ContainsKey("Server") && builder.ContainsKey("Database"))
                            {
                                return string.Format("{0}/{1}", builder["Server"], builder["Database"]);
                            }
                        }
                        break;

                    case "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                        var urlParam = item.Parameters.Where(p => p.Name == "OrganisationServiceUrl")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(urlParam))
                        {
                            // Keeps the scheme, host and port, and drops the path.
                            return (new Uri(urlParam).GetLeftPart(UriPartial.Authority));
                        }
                        break;
                    case "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore":
                        urlParam = item.Parameters.Where(p => p.Name == "Url")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(urlParam))
                        {
                            // GetLeftPart with Path drops the query and fragment but keeps the
                            // path.
                            return (new Uri(urlParam).GetLeftPart(UriPartial.Path));
                        }
                        break;
                    case "Belverel.DataSync.Providers.MSSharePoint.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint":
                        urlParam = item.Parameters.Where(p => p.Name == "ListUrl")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(urlParam))
                        {
                            return (new Uri(urlParam).GetLeftPart(UriPartial.Path));
                        }
                        break;
                    case "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010":
                    case "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline":
                        urlParam = item.Parameters.Where(p => p.Name == "SharePointUrl")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(urlParam))
                        {
                            return (new Uri(urlParam).GetLeftPart(UriPartial.Path));
                        }
                        break;
                    case "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData":
                        urlParam = item.Parameters.Where(p => p.Name == "ServiceUrl")?.FirstOrDefault()?.Value;
                        if (!String.IsNullOrEmpty(urlParam))
                        {
                            return (new Uri(urlParam).GetLeftPart(UriPartial.Path));
                        }
                        break;
                    case "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider":
                    case ACTIVE_DIRECTORY:
                        // Active Directory tooltips show LDAPPath as saved. The group-member
                        // reader type has no case here and falls through to the BaseType check.
                        return item.Parameters.Where(p => p.Name == "LDAPPath")?.FirstOrDefault()?.Value;
                    case "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure":
                    case "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure":
                        // Azure tooltips show the saved account name.
                        return item.Parameters.Where(p => p.Name == "AccountName")?.FirstOrDefault()?.Value;
                    case "Belverel.DataSync.Providers.AmazonS3.AmazonS3DataSourceReader, Belverel.DataSync.Providers.AmazonS3":
                    case "Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3":
                        // Amazon tooltips show the saved access key id.
                        return item.Parameters.Where(p => p.Name == "AccessKeyID")?.FirstOrDefault()?.Value;
                    case MONGO_DB:
                    case MONGO_DB_PODIO:
                        var connStrParma = item.Parameters.Where(p => p.Name == "ConnectionString")?.FirstOrDefault()?.Value;
                        Uri uri;

                        // A connection string that parses as an absolute URI gives its host. Any
                        // other string reaches the BaseType check.
                        if (!string.IsNullOrEmpty(connStrParma) && Uri.TryCreate(connStrParma, UriKind.Absolute, out uri))
                        {
                            return uri.Host ?? "";
                        }
                        break;
                }

                // Derived ADO readers are handled here through BaseType, since their DataType
                // matches no case.
                if (item.BaseType == "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado")
                {
                    var csParam = item.Parameters.Where(p => p.Name == "ConnectionString")?.FirstOrDefault()?.Value;

                    if (!String.IsNullOrEmpty(csParam))
                    {
                        var builder = new DbConnectionStringBuilder { ConnectionString = csParam };

                        if (builder.ContainsKey("DataSource") && builder.ContainsKey("Initial Catalog"))
                        {
                            return string.Format("{0}/{1}", builder["DataSource"], builder["Initial Catalog"]);
                        }

                        if (builder.ContainsKey("Host") && builder.ContainsKey("Database"))
                        {
                            return string.Format("{0}/{1}", builder["Host"], builder["Database"]);
                        }

                        if (builder.ContainsKey("Server") && builder.ContainsKey("Database"))
                        {
                            return string.Format("{0}/{1}", builder["Server"], builder["Database"]);
                        }
                    }
                }

                // Kinds without a case, such as SQLite or Podio, end here unless they have a saved
                // description.
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the connected database's name, finds the database with exactly that name among
        /// LoadDatabases, and loads its tables and views. It runs on a worker thread for the SQL
        /// loaders, so it must not touch controls. SingleOrDefault gives null when no database has
        /// the name and throws when two do; the tables and views are then loaded for whatever it
        /// returned.
        /// </summary>
        private static DbSchemaInfo GetDbSchemaInformation(ISqlSchemaProvider schema)
        {
            var schemaInfo = new DbSchemaInfo { DbName = schema.GetDatabaseName() };

            schemaInfo.Database = schema.LoadDatabases().Where(p => p.Name == schemaInfo.DbName).SingleOrDefault();
            schemaInfo.Tables = schema.LoadTables(schemaInfo.Database);
            schemaInfo.Views = schema.LoadViews(schemaInfo.Database);

            return schemaInfo;
        }

        #endregion
    }
}
