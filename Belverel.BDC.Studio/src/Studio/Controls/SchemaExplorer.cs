/*
 * Shows the schema of the current project's connection as a lazily filled tree, with a centered
 * connect link in front until RefreshView builds it. The nodes built here carry a SchemaNodeInfo
 * in their Tag; expanding a node asks that object to load the node's children. Dragging a selected
 * node starts a copy drag of an entity built from the SQL object or web service type it describes.
 * The connection type read from Project.Current decides both how the root is built and which drag
 * payload is used. The host reacts to the ConnectDatasource and RefreshDatasource events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Bar = ActiproSoftware.UIStudio.Bar;

namespace Belverel.BDC.Studio.Controls
{
    public class SchemaExplorer : UserControl
    {
        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;
        private LinkLabel linkConnect;
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing
                && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.linkConnect = new System.Windows.Forms.LinkLabel();
            this.treeWithMenu1 = new Belverel.BDC.Studio.Controls.TreeWithMenu();
            this.SuspendLayout();
            // 
            // linkConnect
            // 
            this.linkConnect.AutoSize = true;
            this.linkConnect.Location = new System.Drawing.Point(68, 83);
            this.linkConnect.Name = "linkConnect";
            this.linkConnect.Size = new System.Drawing.Size(110, 13);
            this.linkConnect.TabIndex = 1;
            this.linkConnect.TabStop = true;
            this.linkConnect.Text = "Connect Data Source";
            this.linkConnect.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkConnect_LinkClicked);
            // 
            // treeWithMenu1
            // 
            this.treeWithMenu1.Location = new System.Drawing.Point(40, 138);
            this.treeWithMenu1.Name = "treeWithMenu1";
            this.treeWithMenu1.Size = new System.Drawing.Size(150, 150);
            this.treeWithMenu1.TabIndex = 2;
            // 
            // SchemaExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.treeWithMenu1);
            this.Controls.Add(this.linkConnect);
            this.Name = "SchemaExplorer";
            this.Size = new System.Drawing.Size(262, 345);
            this.Resize += new System.EventHandler(this.SchemaExplorer_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();


        }
        #endregion

        /// <summary>
        /// Shared default image list; node icons are picked from it by casting ImageIndex values to
        /// int.
        /// </summary>
        public ImageList ImageList
        {
            get
            {
                return ImageHelper.DefaultImageList;
            }
        }

        #region Events
        /// <summary>
        /// Raised with the link label as sender when the connect link is clicked; the control does
        /// not connect by itself.
        /// </summary>
        public event EventHandler ConnectDatasource;
        /// <summary>
        /// Raised with this control and the toolbar event args when the toolbar's Refresh command
        /// is clicked.
        /// </summary>
        public event EventHandler RefreshDatasource;
        #endregion

        #region Properties

        public TreeView TreeView
        {
            get
            {
                return treeWithMenu1.TreeView;
            }
        }
        public TreeNode SelectedNode
        {
            get
            {
                return TreeView.SelectedNode;
            }
        }

        /// <summary>
        /// True only when a node is selected and its Tag is a SchemaNodeInfo; the "is" test already
        /// fails on a null Tag.
        /// </summary>
        public bool SelectedNodeHasInfo
        {
            get
            {
                if (TreeView.SelectedNode != null
                    && TreeView.SelectedNode.Tag != null
                    && TreeView.SelectedNode.Tag is SchemaNodeInfo)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Null both when nothing is selected and when the selected node's Tag is not a
        /// SchemaNodeInfo, such as a root with no Tag.
        /// </summary>
        public SchemaNodeInfo SelectedNodeInfo
        {
            get
            {
                if (this.SelectedNode != null)
                {
                    return TreeView.SelectedNode.Tag as SchemaNodeInfo;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        public SchemaExplorer()
        {
            this.InitializeComponent();

            // The designer gives the tree a fixed 150x150 box; docking it to Fill here makes it
            // follow the control's size.
            this.treeWithMenu1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeWithMenu1.Font = SystemFonts.SmallCaptionFont;

            TreeView.ImageList = ImageList;

            TreeView.HotTracking = true;
            TreeView.Font = SystemFonts.SmallCaptionFont;

            // The link starts visible and in front of the tree; RefreshView hides it.
            this.linkConnect.Visible = true;
            this.linkConnect.BringToFront();
            this.BackColor = SystemColors.Window;

            TreeView.BeforeExpand += new TreeViewCancelEventHandler(treeView_BeforeExpand);
            // MouseDown has to select the node under the pointer because MouseMove drags whatever
            // SelectedNode holds.
            TreeView.MouseDown += new MouseEventHandler(treeView_MouseDown);
            TreeView.MouseMove += new MouseEventHandler(treeView_MouseMove);

            // The click handler recognises this command only by the full name "Data.Refresh", so
            // the category and name given here must keep matching that string.
            Bar.BarButtonCommand RefreshCommand = new Bar.BarButtonCommand("Data", "Refresh", "Refresh Schema", -1);
            RefreshCommand.Image = ImageHelper.DefaultImageList.Images[(int)ImageIndex.Refresh];
            
            Bar.BarButtonLink refreshBtnLink = new Bar.BarButtonLink(RefreshCommand);
            refreshBtnLink.DisplayStyle = Bar.BarCommandLinkDisplayStyle.ImageTextAlways;
            treeWithMenu1.ToolBar.CommandLinks.Add(refreshBtnLink);

            treeWithMenu1.ToolBar.CommandClick += new Bar.BarCommandLinkEventHandler(ToolBar_CommandClick);
        }

        /// <summary>
        /// Only the refresh command is handled; other toolbar commands are ignored.
        /// </summary>
        void ToolBar_CommandClick(object sender, Bar.BarCommandLinkEventArgs e)
        {
            switch (e.Command.FullName)
            {
                case "Data.Refresh":
                    if (RefreshDatasource != null)
                        RefreshDatasource(this, e);
                    break;
            }
        }


        /// <summary>
        /// Starts a copy drag while the left button is held over a selected node with schema info.
        /// For a database connection the info is read as SqlSchemaNodeInfo, and only a SqlObject is
        /// wrapped in a SqlObjectEntity. For a web service or any other type it is read as
        /// AssemblySchemaNodeInfo, and its type is wrapped in a WsObjectEntity.
        /// </summary>
        private void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left
                && this.SelectedNode != null
                && this.SelectedNodeHasInfo)
            {
                switch (Project.Current.Connection.TheConnectionType)
                {
                    case ConnectionObject.ConnectionType.Database:

                        DatabaseSchema.SqlSchemaNavigator.SqlDatabase db = Project.Current.Connection.TheSqlServerConnection;
                        if (db != null)
                        {
                            DatabaseSchema.SqlSchemaNavigator.SqlObject SqlObject = ((SqlSchemaNodeInfo)this.SelectedNodeInfo).TheObject as DatabaseSchema.SqlSchemaNavigator.SqlObject;
                            if (SqlObject != null)
                            {
                                SqlObjectEntity Entity = new SqlObjectEntity(SqlObject);
                                TreeView.DoDragDrop(Entity, DragDropEffects.Copy);
                            }
                        }
                        break;
                    case ConnectionObject.ConnectionType.WebService:
                    default:

                        System.Type wstype = ((AssemblySchemaNodeInfo)this.SelectedNodeInfo).TheType;
                        if (wstype != null)
                        {
                            TreeView.DoDragDrop(new WsObjectEntity(wstype), DragDropEffects.Copy);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Selects the node under any mouse button press, right clicks included, so the drag and
        /// the selected-node properties act on the node actually clicked.
        /// </summary>
        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            // Set the selected node
            TreeNode node = TreeView.GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                TreeView.SelectedNode = node;
            }
        }

        /// <summary>
        /// Fills a node's children just before it opens, using the SchemaNodeInfo in its Tag; nodes
        /// without one expand with the children they already have. The finally block restores the
        /// cursor even if loading throws.
        /// </summary>
        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                if (e.Node != null)
                {
                    SchemaNodeInfo nodeInfo = e.Node.Tag as SchemaNodeInfo;
                    if (nodeInfo != null)
                    {
                        nodeInfo.LoadChildren(e.Node);
                    }
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the tree from Project.Current.Connection. It shows the tree, hides the link,
        /// clears all nodes, initializes the connection and adds one "Data Source" root for its
        /// type. With no connection the tree stays empty and the link stays hidden.
        /// </summary>
        public void RefreshView()
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                this.TreeView.Visible = true;
                this.linkConnect.Visible = false;
                this.TreeView.Dock = DockStyle.Fill;

                this.TreeView.Nodes.Clear();

                TreeNode rootNode = null;

                if (Project.Current != null
                    && Project.Current.Connection != null)
                {
                    switch (Project.Current.Connection.TheConnectionType)
                    {
                        case ConnectionObject.ConnectionType.Database:

                            Project.Current.Connection.Initialize();

                            rootNode = CreateRootNode(Project.Current.Connection.TheSqlServerConnection);

                            break;

                        case ConnectionObject.ConnectionType.WebService:
                        default:

                            Project.Current.Connection.Initialize();

                            rootNode = CreateRootNode(Project.Current.Connection.TheAssembly);

                            break;
                    }

                    // All nodes were cleared above, so Nodes[0] is the root just created.
                    if (TreeView.SelectedNode == null)
                    {
                        TreeView.SelectedNode = TreeView.Nodes[0];
                    }

                    // Expanding the root shows the child created with it; BeforeExpand loads
                    // children for the root only when its Tag is a SchemaNodeInfo, as in the
                    // assembly case.
                    rootNode.Expand();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Root for a schema provider. The root's Tag holds the provider itself, and a single
        /// Server-icon child, titled by its SqlSchemaNodeInfo, gets a placeholder so it can be
        /// expanded.
        /// </summary>
        private TreeNode CreateRootNode(DatabaseSchema.SqlSchemaNavigator.ISqlSchemaProvider svr)
        {
            TreeNode root = TreeView.Nodes.Add("Data Source");
            root.ImageIndex = (int)ImageIndex.Servers;
            root.SelectedImageIndex = (int)ImageIndex.Servers;
            root.Tag = svr;

            SchemaNodeInfo nodeInfo = new SqlSchemaNodeInfo(svr);
            TreeNode serverNode = root.Nodes.Add(nodeInfo.Title);

            serverNode.ImageIndex = (int)ImageIndex.Server;
            serverNode.SelectedImageIndex = (int)ImageIndex.Server;
            serverNode.Tag = nodeInfo;
            nodeInfo.LoadPlaceholder(serverNode);
            return root;
        }

        /// <summary>
        /// Root for one database. The root has no Tag, so expanding it loads nothing, and its
        /// single Folder-icon child is named after the database and carries the SqlSchemaNodeInfo.
        /// </summary>
        private TreeNode CreateRootNode(DatabaseSchema.SqlSchemaNavigator.SqlDatabase database)
        {
            TreeNode root = TreeView.Nodes.Add("Data Source");
            root.ImageIndex = (int)ImageIndex.Servers;
            root.SelectedImageIndex = (int)ImageIndex.Servers;
            root.Tag = null;

            SchemaNodeInfo nodeInfo = new SqlSchemaNodeInfo(database);
            TreeNode serverNode = root.Nodes.Add(database.Name);

            serverNode.ImageIndex = (int)ImageIndex.Folder;
            serverNode.SelectedImageIndex = (int)ImageIndex.Folder;
            serverNode.Tag = nodeInfo;
            nodeInfo.LoadPlaceholder(serverNode);
            return root;
        }

        /// <summary>
        /// Root for an assembly. Unlike the SQL roots, the root itself is tagged with an
        /// AssemblySchemaNodeInfo built from its own text, and its Folder-icon child carries the
        /// info for the assembly.
        /// </summary>
        private TreeNode CreateRootNode(Assembly assembly)
        {
            TreeNode root = TreeView.Nodes.Add("Data Source");
            root.ImageIndex = (int)ImageIndex.Servers;
            root.SelectedImageIndex = (int)ImageIndex.Servers;
            root.Tag = new AssemblySchemaNodeInfo(root.Text, true);

            SchemaNodeInfo nodeInfo = new AssemblySchemaNodeInfo(assembly);
            TreeNode serverNode = root.Nodes.Add(nodeInfo.Title);

            serverNode.ImageIndex = (int)ImageIndex.Folder;
            serverNode.SelectedImageIndex = (int)ImageIndex.Folder;
            serverNode.Tag = nodeInfo;
            nodeInfo.LoadPlaceholder(serverNode);
            return root;
        }

        /// <summary>
        /// Removes the nodes only; the connect link stays hidden once RefreshView has run.
        /// </summary>
        public void Clear()
        {
            TreeView.Nodes.Clear();
        }

        private TreeWithMenu treeWithMenu1;

        /// <summary>
        /// Keeps the link centered while shown, using integer halves: a 262x345 client area with a
        /// 110x13 link places it at (131-55, 172-6) = (76, 166).
        /// </summary>
        private void SchemaExplorer_Resize(object sender, EventArgs e)
        {
            if (this.linkConnect.Visible)
            {
                this.linkConnect.Location = new Point(
                    (this.ClientSize.Width / 2) - (linkConnect.Width / 2),
                    (this.ClientSize.Height / 2) - (linkConnect.Height / 2));
            }
        }

        private void linkConnect_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (ConnectDatasource != null)
                ConnectDatasource(sender, EventArgs.Empty);
        }

    }
}
