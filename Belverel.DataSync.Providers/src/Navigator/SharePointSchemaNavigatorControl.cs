/*
 * Shows a SharePoint site hierarchy in a themed tree and reports which list the user picked. The
 * tree loads lazily. Initialize adds a root "Sites" node with a placeholder child, and each
 * BeforeExpand replaces the placeholder with data fetched through the SchemaNavigator, which is
 * built on first use from Session, Url and Credentials. Site nodes get "Sites" and "Lists" folder
 * children, lists are filtered by BaseTypes, and each node's Tag carries its SharePoint object.
 * AfterSelect and double-clicks on a list node are forwarded as SelectionChanged and
 * SelectionDoubleClick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Runtime.InteropServices;
using System.Drawing;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.Navigator
{
    public class SharePointSchemaNavigatorControl : UserControl, INavigatorControl
    {
        /// <summary>
        /// Created on first read of SchemaNavigator, not in the constructor, so Url, Credentials
        /// and Session set after construction still reach it.
        /// </summary>
        private SharePointSchemaNavigator _SchemaNavigator;
        private IContainer components;
        /// <summary>
        /// A NativeTreeView rather than a plain TreeView, so the Explorer theme is applied when its
        /// handle is made.
        /// </summary>
        private NativeTreeView treeSchema;
        private ImageList images;

        public event EventHandler SelectionChanged;
        public event EventHandler SelectionDoubleClick;

        #region Native Tree Control for Windows Vista

        /// <device>
        ///  https://learn.microsoft.com/en-us/windows/win32/controls/tvm-setexplorertheme?redirectedfrom=MSDN
        /// </device>
        class NativeTreeView : TreeView
        {
            [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
            static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

            /// <summary>
            /// The theme can only be set on an existing window handle, so it is applied right after
            /// base.CreateHandle; because it runs here, it is applied again whenever the handle is
            /// recreated.
            /// </summary>
            protected override void CreateHandle()
            {
                base.CreateHandle();
                SetWindowTheme(this.Handle, "explorer", null);
            }
        }

        /// <summary>
        /// The values 0, 1 and 2 are used as image indexes, so their order must match the order of
        /// images set in InitializeComponent: folder, site, list.
        /// </summary>
        private enum ImageIndex
        {
            Folder,
            Site,
            List
        }
        #endregion

        #region Properties

        /// <summary>
        /// Only lists whose BaseType appears here are added under a site's Lists folder; the
        /// default set is 0, 1, 4 and 5, and an empty set hides every list.
        /// </summary>
        public List<int> BaseTypes
        {
            get
            {
                return _baseTypes;
            }
            set
            {
                _baseTypes = value;
            }
        }

        public String Url
        {
            get;
            set;

        }

        public ICredentials Credentials
        {
            get;
            set;

        }

        public WebSession Session
        {
            get { return _session; }
            set { _session = value; }
        }

        /// <summary>
        /// Once created, the navigator is kept, so changing Url, Session or Credentials later has
        /// no effect unless this is set back to null or replaced.
        /// </summary>
        public SharePointSchemaNavigator SchemaNavigator
        {
            get
            {
                if (_SchemaNavigator == null)
                {
                    _SchemaNavigator = new SharePointSchemaNavigator(Session, Url, Credentials);
                }

                return _SchemaNavigator;
            }
            set { _SchemaNavigator = value; }
        }

        #endregion

        /// <summary>
        /// Null when nothing is selected or the node has no Tag; folder nodes, whose Tag is a plain
        /// object, also give null through the as cast.
        /// </summary>
        public SharePointSchemaNavigator.SharePointObject SelectedSharePointObject
        {
            get
            {
                if (treeSchema.SelectedNode != null && treeSchema.SelectedNode.Tag != null)
                {
                    return treeSchema.SelectedNode.Tag as SharePointSchemaNavigator.SharePointObject;
                }

                return null;
            }
        }

        /// <summary>
        /// This navigator has no SQL objects, so this and the next two SQL members always return
        /// null.
        /// </summary>
        public Belverel.DataSync.DatabaseSchema.SqlSchemaNavigator.SqlObject SelectedSqlObject
        {
            get { return null; }
        }

        public String SelectedSqlStatement
        {
            get { return null; }
        }

        public string SelectedSqlDatabase
        {
            get { return null; }
        }

        /// <summary>
        /// Uses an exact type check, so only a node tagged with a SharePointList counts; sites,
        /// folders, the root and placeholder nodes are all invalid.
        /// </summary>
        public bool SelectedObjectValid
        {
            get { return (treeSchema.SelectedNode != null && treeSchema.SelectedNode.Tag != null && treeSchema.SelectedNode.Tag.GetType() == typeof(SharePointSchemaNavigator.SharePointList)); }
        }

        // Store our details
        private WebSession _session = new WebSession();
        private List<int> _baseTypes = new List<int> { 0, 1, 4, 5 };

        #region Lifecycle 

        public SharePointSchemaNavigatorControl()
        {
            InitializeComponent();
            SetUp();
        }

        /// <summary>
        /// Copies the connection's credentials, URL and session before SetUp, so the navigator
        /// built later uses them.
        /// </summary>
        public SharePointSchemaNavigatorControl(SharePointSchemaNavigator.SharePointConnection connection)
        {
            InitializeComponent();

            Credentials = connection.Credentials;
            Url = connection.Url;
            Session = connection.Session;

            SetUp();
        }

        /// <summary>
        /// Called by both constructors; each call attaches the handlers again, so a second call
        /// would raise every event twice.
        /// </summary>
        public void SetUp()
        {
            treeSchema.ImageList = images;

            treeSchema.BeforeExpand += treeSchema_BeforeExpand;
            treeSchema.MouseDown += new MouseEventHandler(treeSchema_MouseDown);
            treeSchema.NodeMouseDoubleClick += treeSchema_NodeMouseDoubleClick;
            treeSchema.AfterSelect += treeSchema_AfterSelect;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SharePointSchemaNavigatorControl));
            this.treeSchema = new NativeTreeView();
            this.images = new ImageList(this.components);
            this.SuspendLayout();
            // 
            // treeSchema
            // 
            this.treeSchema.Dock = DockStyle.Fill;
            this.treeSchema.Location = new Point(0, 0);
            this.treeSchema.Name = "treeSchema";
            this.treeSchema.Size = new Size(294, 225);
            this.treeSchema.TabIndex = 0;
            // 
            // images
            // 
            this.images.ImageStream = ((ImageListStreamer)(resources.GetObject("images.ImageStream")));
            this.images.TransparentColor = Color.Transparent;
            this.images.Images.SetKeyName(0, "folder.gif");
            this.images.Images.SetKeyName(1, "siteIcon.png");
            this.images.Images.SetKeyName(2, "list.gif");
            // 
            // SharePointSchemaNavigatorControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.treeSchema);
            this.Name = "SharePointSchemaNavigatorControl";
            this.Size = new Size(294, 225);
            this.ResumeLayout(false);
        }

        #endregion

        #region Event Handling

        private void treeSchema_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (SelectedObjectValid)
            {
                if (SelectionDoubleClick != null) SelectionDoubleClick(this, EventArgs.Empty);
            }
        }

        void treeSchema_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the selection to the node under the pointer as soon as the left button goes down,
        /// which raises AfterSelect and so SelectionChanged; a press on empty space leaves the
        /// selection unchanged.
        /// </summary>
        void treeSchema_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                TreeViewHitTestInfo info = treeSchema.HitTest(e.X, e.Y);
                if (info.Node != null)
                {
                    treeSchema.SelectedNode = info.Node;
                }
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Must be called before the tree shows anything; it drops all nodes and starts over with
        /// one root, so it also resets the tree. The placeholder makes the root expandable without
        /// fetching anything yet.
        /// </summary>
        public void Initialize()
        {
            treeSchema.Nodes.Clear();

            TreeNode node = treeSchema.Nodes.Add("ROOT", "Sites", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
            LoadPlaceholder(node);
        }

        /// <summary>
        /// Picks the load by Tag. The parentless node with a null Tag and the text "Sites" is the
        /// root and loads the top site; a node tagged with a SharePointSite loads its lists and
        /// subsites. Folder nodes carry a plain object Tag, so neither branch runs and their
        /// already built children are shown. Exceptions reach the caller, while the finally still
        /// restores the cursor.
        /// </summary>
        void treeSchema_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                if (e.Node != null)
                {
                    if (e.Node.Tag == null)
                    {
                        if (e.Node.Text == "Sites" && e.Node.Parent == null)
                        {
                            LoadRootSite(e.Node);
                        }
                    }
                    else if (e.Node.Tag.GetType() == typeof(SharePointSchemaNavigator.SharePointSite))
                    {
                        LoadSite(e.Node, e.Node.Tag as SharePointSchemaNavigator.SharePointSite);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Clears the node first, so each expansion of a site rebuilds its children from site.Lists
        /// and site.Sites. Example: a site with two allowed lists and one subsite yields Sites &gt;
        /// subsite (with its placeholder) and Lists &gt; two list nodes.
        /// </summary>
        public void LoadSite(TreeNode node, SharePointSchemaNavigator.SharePointSite site)
        {
            node.Nodes.Clear();

            TreeNode sitesNode = new TreeNode("Sites", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
            // A plain object Tag means BeforeExpand does nothing for this folder, and
            // SelectedObjectValid is false while it is selected.
            sitesNode.Tag = new object();

            TreeNode listsNode = new TreeNode("Lists", (int)ImageIndex.Folder, (int)ImageIndex.Folder);
            listsNode.Tag = new object();

            foreach (SharePointSchemaNavigator.SharePointList list in site.Lists)
            {
                if (BaseTypes.Exists(t => t == list.BaseType))
                {
                    TreeNode listNode = new TreeNode(list.Name, (int)ImageIndex.List, (int)ImageIndex.List);
                    listNode.Tag = list;
                    listsNode.Nodes.Add(listNode);
                }
            }

            foreach (SharePointSchemaNavigator.SharePointSite subsite in site.Sites)
            {
                TreeNode subSiteNode = new TreeNode(subsite.Name, (int)ImageIndex.Site, (int)ImageIndex.Site);
                subSiteNode.Tag = subsite;
                // Subsites get a placeholder so they show an expander and are loaded only when
                // opened.
                LoadPlaceholder(subSiteNode);
                sitesNode.Nodes.Add(subSiteNode);
            }

            node.Nodes.Add(sitesNode);
            node.Nodes.Add(listsNode);
        }

        /// <summary>
        /// Reads SchemaNavigator.Site, which creates the navigator on first use from the current
        /// Url, Session and Credentials.
        /// </summary>
        public void LoadRootSite(TreeNode node)
        {
            SharePointSchemaNavigator.SharePointSite site = SchemaNavigator.Site;

            TreeNode siteNode = new TreeNode(site.Name, (int)ImageIndex.Site, (int)ImageIndex.Site);
            siteNode.Tag = site;
            LoadPlaceholder(siteNode);

            node.Nodes.Clear();
            node.Nodes.Add(siteNode);
        }

        /// <summary>
        /// The placeholder child has no Tag and exists only so the tree draws an expand glyph;
        /// loading real children clears it.
        /// </summary>
        public void LoadPlaceholder(TreeNode node)
        {
            node.Nodes.Clear();
            node.Nodes.Add("_BLANK");
        }

        #endregion
    }
}
