/*
 * A WinForms user control that shows SQL servers as a tree and lets the user browse their
 * databases and objects. RefreshView rebuilds the tree from the global server list. Each server
 * gets a placeholder child, and its database list is filled from a cached XML file. Expanding a
 * node asks its NodeInfo to load children and marks the enclosing server node with an image.
 * Selections, clicks, mouse and key input are passed on as events that carry the node's NodeInfo.
 * The Update overloads find an existing server, database or object node by recursive search and
 * reload its children.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using Belverel.Framework;
using Belverel.SQLTools.Common;
using System.Xml;
using System.IO;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Controls
{
	public class SchemaWindow : UserControl
	{
		/// <summary>
		/// One tooltip serves the whole tree; TipLast holds the text last shown, so the tooltip is
		/// reset only when the pointer reaches a node with different text.
		/// </summary>
		private ToolTip Tip;
		private string TipLast;
		public SqlServerConnectionCollection SqlServers { get { return Global.SqlServers; } }
		
		private System.Windows.Forms.TreeView treeView;
		/// <summary>
		/// Name of the server for which OnServer was last raised, so moving the selection within
		/// the same server does not raise it again.
		/// </summary>
		private string currentServer;

		public ImageList ImageList { get { return Global.DefaultImageList; } }

		public ContextMenuStrip TreeContextMenuStrip { get { return treeView.ContextMenuStrip; } set { treeView.ContextMenuStrip = value; } }

		public TreeSelection TreeSelection
		{
			get
			{
				// A new TreeSelection is built on every read, and null is returned when nothing is
				// selected.
				return treeView.SelectedNode == null ? null : new TreeSelection(treeView.SelectedNode);
			}
		}

		public TreeNode SelectedNode
		{
			get { return treeView.SelectedNode; }
		}

		public bool SelectedNodeHasInfo
		{
			get 
			{
				// True only when a node is selected and its Tag is a NodeInfo; a node whose Tag
				// was cleared by RefreshNode counts as having no info.
				return (treeView.SelectedNode != null
					&& treeView.SelectedNode.Tag != null
					&& treeView.SelectedNode.Tag is NodeInfo); 
			}
		}

		public NodeInfo SelectedNodeInfo
		{
			get
			{
				return SelectedNode != null ? treeView.SelectedNode.Tag as NodeInfo : null;
			}
		}

		public SqlDatabase Database
		{
			get
			{
				// The database is found by walking from the selected node through its NodeInfo;
				// null when nothing is selected or the Tag is not a NodeInfo.
				NodeInfo nodeInfo = this.SelectedNodeInfo;
				if (nodeInfo != null)
					return nodeInfo.WalkForDatabase(this.SelectedNode);
				return null;
			}
		}

		public SqlServer Server
		{
			get
			{
				NodeInfo nodeInfo = this.SelectedNodeInfo;
				if (nodeInfo != null)
					return nodeInfo.WalkForServer(this.SelectedNode);
				return null;
			}
		}

		public delegate void OnServerEventHandler(object sender, SqlServer server, EventArgs e);
		public event OnServerEventHandler OnServer;

		public delegate void OnDatabaseEventHandler(object sender, SqlDatabase database, EventArgs e);
		public event OnDatabaseEventHandler OnDatabase;

		public delegate void OnMouseEventEventHandler(object sender, NodeInfo nodeInfo, MouseEventArgs e);
		public event OnMouseEventEventHandler OnMouseUpClick;
		public event OnMouseEventEventHandler OnMouseDownClick;
		public delegate void OnClickEventHandler(object sender, NodeInfo nodeInfo, EventArgs e);
		public event OnClickEventHandler OnDblClick;
		public event OnClickEventHandler OnClick;

		public SchemaWindow()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			Tip = new ToolTip();
			// The tooltip appears about half a second after hovering, reappears at once, and shows
			// even when the control's form is inactive.
			Tip.AutomaticDelay = 500;
			Tip.ReshowDelay = 0;
			Tip.ShowAlways = true;
			treeView.Dock = DockStyle.Fill;
			treeView.ImageList = ImageList;
			treeView.HotTracking = true;
			treeView.Font = Global.DefaultFont;
			// KeyUp lets the Apps key act like a right-click on the selected node.
			treeView.KeyUp += new KeyEventHandler(treeView_KeyUp);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		private IContainer components;

		//NOTE: The following procedure is required by the Windows.Forms Designer
		//It can be modified using the Windows.Forms Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			this.treeView = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Location = new System.Drawing.Point(16, 16);
			this.treeView.Name = "treeView";
			this.treeView.ShowNodeToolTips = true;
			this.treeView.Size = new System.Drawing.Size(160, 240);
			this.treeView.TabIndex = 0;
			this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
			this.treeView.DoubleClick += new System.EventHandler(this.treeView_DoubleClick);
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseUp);
			this.treeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseMove);
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);
			this.treeView.Click += new System.EventHandler(this.treeView_Click);
			// 
			// SchemaWindow
			// 
			this.Controls.Add(this.treeView);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "SchemaWindow";
			this.Size = new System.Drawing.Size(264, 304);
			this.ResumeLayout(false);

		}
		#endregion

		public void RefreshView()
		{
			this.Cursor = Cursors.WaitCursor;

			try
			{
				SqlServers.Sort(new SqlServerConnectionSorter());
				treeView.Nodes.Clear();
				// The root node is tagged with a NodeInfo built from its title, so the search and
				// event code treat it like any other node.
				TreeNode TreeRoot = treeView.Nodes.Add("SQL Servers");
				TreeRoot.ImageIndex = 0;
				TreeRoot.SelectedImageIndex = 0;
				TreeRoot.Tag = new NodeInfo(TreeRoot.Text, true);
				foreach (SqlServerConnection server in SqlServers)
				{
					var nInfo = new NodeInfo(server);
					TreeNode serverNode = TreeRoot.Nodes.Add(nInfo.Title);
					serverNode.ImageIndex = 1;
					serverNode.SelectedImageIndex = 1;
					serverNode.Tag = nInfo;
					// The placeholder gives each server node an expand arrow before its real
					// children are loaded in treeView_BeforeExpand.
					nInfo.LoadPlaceholder(serverNode);
					LoadDatabaseCache(serverNode, server.GetServer());
				}

				if (treeView.SelectedNode == null)
				{
					// If no node is selected after the rebuild, the root is selected, which runs
					// treeView_AfterSelect.
					treeView.SelectedNode = treeView.Nodes[0];
				}

				TreeRoot.Expand();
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
		/// Clears the node's children and its NodeInfo, then reruns the selection logic; that logic
		/// reads the tree's current selection, not the node passed in the event args.
		/// </summary>
		public void RefreshNode(TreeNode node)
		{
			node.Nodes.Clear();
			node.Tag = null;
			treeView_AfterSelect(this, new TreeViewEventArgs(node));
		}

		private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// OnServer is raised only for a selected node that has a NodeInfo, has children and
			// names a server different from currentServer. For example, after server A was raised,
			// selecting a database under A does nothing, while selecting a node under B raises
			// OnServer once.
			if (SelectedNodeHasInfo 
				&& SelectedNode.Nodes.Count > 0 
				&& SelectedNodeInfo.Server != null
				&& SelectedNodeInfo.Server != currentServer)
			{
				currentServer = SelectedNodeInfo.Server;
				if (OnServer != null)
				{
					try
					{
						OnServer(this, Server, EventArgs.Empty);
					}
					catch (System.Data.Common.DbException)
					{
                        // If a handler fails with a database error, the selected node's children
                        // are removed before rethrowing, while currentServer keeps the new name.
                        SelectedNode.Nodes.Clear();
                        throw;
                    }
				}
			}
		}

		private void treeView_DoubleClick(object sender, EventArgs e)
		{
			if (OnDblClick != null && SelectedNodeHasInfo)
			{
				NodeInfo nodeInfo = SelectedNodeInfo;
				OnDblClick(this, nodeInfo, EventArgs.Empty);
			}
		}

		private void treeView_Click(object sender, EventArgs e)
		{
			if (OnClick != null && SelectedNodeHasInfo)
			{
				NodeInfo nodeInfo = SelectedNodeInfo;
				OnClick(this, nodeInfo, EventArgs.Empty);
			}
		}

		private void treeView_MouseDown(object sender, MouseEventArgs e)
		{
			// The node under the pointer is selected first, so a right-click and the context menu
			// act on that node.
			TreeNode node = treeView.GetNodeAt(e.X, e.Y);
			if (node != null)
			{
				treeView.SelectedNode = node;
				if (OnMouseDownClick != null && SelectedNodeHasInfo)
				{
					NodeInfo nodeInfo = SelectedNodeInfo;
					OnMouseDownClick(this, nodeInfo, e);
				}
			}
		}

		private void treeView_MouseUp(object sender, MouseEventArgs e)
		{						
			// The right button only opens the context menu at the pointer, and only for nodes with
			// info; other buttons raise OnMouseUpClick.
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				if (SelectedNodeHasInfo)
				{
					TreeContextMenuStrip.Show(treeView, e.X, e.Y);
				}
			}
			else
			{
				if (OnMouseUpClick != null && SelectedNodeHasInfo)
				{
					NodeInfo nodeInfo = SelectedNodeInfo;
					OnMouseUpClick(this, nodeInfo, e);
				}
			}
		}

		private void treeView_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Apps)
			{
				if (OnMouseUpClick != null && SelectedNodeHasInfo)
				{
					NodeInfo nodeInfo = SelectedNodeInfo;
					// A right-button MouseEventArgs is built at the top-left corner of the
					// selected node, so handlers cannot tell the Apps key from a real right-click.
					OnMouseUpClick(this, nodeInfo, new MouseEventArgs(MouseButtons.Right, 0, treeView.SelectedNode.Bounds.Location.X, treeView.SelectedNode.Bounds.Location.Y, 0));
				}
			}
		}

		private void treeView_MouseMove(object sender, MouseEventArgs e)
		{
			TreeNode node = treeView.GetNodeAt(e.X, e.Y);
			if (node != null)
			{
				if (node.Text != TipLast)
				{
					Tip.RemoveAll();
					Tip.SetToolTip(treeView, node.Text);
					TipLast = node.Text;
				}
			}
			else
			{
				Tip.RemoveAll();
			}

			// Any move while the left button is held starts a copy drag-and-drop of the selected
			// node's NodeInfo.
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				if (SelectedNode != null && SelectedNodeHasInfo)
				{
					treeView.DoDragDrop((NodeInfo)treeView.SelectedNode.Tag, DragDropEffects.Copy);
				}
			}
		}

		public void Update(SqlServer server)
		{
			// Finds the server node by name and replaces its children with those loaded through a
			// new NodeInfo. The node's own Tag is kept, and the node is expanded only if something
			// was loaded.
			TreeNode serverNode = this.FindServerNode(server.Connection.ServerName);
			if (serverNode != null)
			{
				serverNode.Nodes.Clear();
				NodeInfo nInfo = new NodeInfo(server.Connection);
				nInfo.LoadServer(serverNode);
				if (serverNode.Nodes.Count > 0)
					serverNode.Expand();
			}
		}

		public void Update(SqlDatabase database)
		{
			TreeNode serverNode = this.FindServerNode(database.Connection.ServerName);
			if (serverNode != null)
			{
				// The database is searched only under the matched server node, so a database with
				// the same name on another server is not picked.
				TreeNode node = FindDatabaseNode(serverNode.Nodes, database.Name);
				if (node != null)
				{
					node.Nodes.Clear();
					NodeInfo nInfo = new NodeInfo(database);
					nInfo.LoadDatabase(node);
					node.Expand();
				}
			}
		}

		public void Update(SqlTable table)
		{
			TreeNode serverNode = this.FindServerNode(table.Database.Connection.ServerName);
			if (serverNode != null)
			{
				TreeNode node = FindDatabaseNode(serverNode.Nodes, table.Database.Name);
				if (node != null)
				{
					// An object node matches on object type, schema (compared with the owner) and
					// name together.
					TreeNode objectNode = FindDatabaseObjectNode(node.Nodes, table);
					if (objectNode != null)
					{
						objectNode.Nodes.Clear();
						NodeInfo nInfo = new NodeInfo(table);
						nInfo.LoadTable(objectNode);
						objectNode.Expand();
					}
				}
			}
		}

		public void Update(NodeInfo nInfo)
		{
			if (this.SelectedNode != null)
			{
				// Children are reloaded under the currently selected node, whatever node the given
				// NodeInfo describes.
				nInfo.LoadChildren(this.SelectedNode, true);
			}
		}

		private TreeNode FindServerNode(string serverName)
		{
			return FindServerNode(treeView.Nodes, serverName);
		}

		/// <summary>
		/// Depth-first search that returns the first match in tree order; it does not look below a
		/// node that already matched.
		/// </summary>
		private TreeNode FindServerNode(TreeNodeCollection nodes, string serverName)
		{
			foreach (TreeNode node in nodes)
			{
				NodeInfo nInfo = node.Tag as NodeInfo;
				if (nInfo != null && nInfo.ObjectType == SqlObject.SqlObjectType.Server && nInfo.Server == serverName)
				{
					return node;
				}
				else
				{
					TreeNode innerNode = FindServerNode(node.Nodes, serverName);
					if (innerNode != null)
					{
						return innerNode;
					}
				}
			}
			return null;
		}

		private TreeNode FindDatabaseNode(TreeNodeCollection nodes, string databaseName)
		{
			foreach (TreeNode node in nodes)
			{
				NodeInfo nInfo = node.Tag as NodeInfo;
				if (nInfo != null && nInfo.ObjectType == SqlObject.SqlObjectType.Database && nInfo.Database == databaseName)
				{
					return node;
				}
				else
				{
					TreeNode innerNode = FindDatabaseNode(node.Nodes, databaseName);
					if (innerNode != null)
					{
						return innerNode;
					}
				}
			}
			return null;
		}

		private TreeNode FindDatabaseObjectNode(TreeNodeCollection nodes, SqlOwnerObject obj)
		{
			foreach (TreeNode node in nodes)
			{
				NodeInfo nInfo = node.Tag as NodeInfo;
				if (nInfo != null && nInfo.ObjectType == obj.Type && nInfo.Schema == obj.Owner && nInfo.Name == obj.Name)
				{
					return node;
				}
				else
				{
					TreeNode innerNode = FindDatabaseObjectNode(node.Nodes, obj);
					if (innerNode != null)
					{
						return innerNode;
					}
				}
			}
			return null;
		}

		private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				if (e.Node != null)
				{
					NodeInfo info = e.Node.Tag as NodeInfo;
					if (info != null)
					{
						// Children are loaded before the server image is updated, so a load
						// failure jumps to the catch block and the server is marked with image 3
						// instead of 2.
						info.LoadChildren(e.Node);
					}
					TreeNode node = e.Node;
					// Walks up from the expanded node to the nearest server node, which may be the
					// node itself. Siblings showing image 2 are reset to 1, so among sibling
					// servers only the most recently expanded one shows image 2.
					while (node != null)
					{
						if (node != null)
						{
							info = node.Tag as NodeInfo;
							if (info != null && info.ObjectType == SqlObject.SqlObjectType.Server)
							{
								if (node.Parent != null)
								{
									foreach (TreeNode subNode in node.Parent.Nodes)
									{
										if (subNode.ImageIndex == 2)
										{
											subNode.ImageIndex = 1;
											subNode.SelectedImageIndex = 1;
										}
									}
								}
								node.SelectedImageIndex = 2;
								node.ImageIndex = 2;
								break;
							}
						}
						if (node.Parent != null)
						{
							node = node.Parent;
						}
						else
						{
							node = null;
						}
					}
				}

			}
			catch (Exception x)
			{
				// The error is shown to the user and the expansion goes ahead. The enclosing
				// server is then marked with image 3, and any error while doing so is ignored.
				MessageBox.Show( this, x.Message, Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				try
				{
					TreeNode node = e.Node;
					while (node != null)
					{
						if (node != null)
						{
							NodeInfo info = node.Tag as NodeInfo;
							if (info != null && info.ObjectType == SqlObject.SqlObjectType.Server)
							{

								node.SelectedImageIndex = 3;
								node.ImageIndex = 3;
								break;
							}
						}
						if (node.Parent != null)
						{
							node = node.Parent;
						}
						else
						{
							node = null;
						}
					}
				}
				catch {}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		public virtual void LoadDatabaseCache(TreeNode node, SqlServer server)
		{
			if (server != null)
			{
				// The cache file is named after the connection's SafeConnectionName in the
				// settings folder, for example "srv1" gives "srv1.xml".
				string fileName = Path.Combine(Global.SettingsPath, string.Format("{0}.xml", server.Connection.SafeConnectionName));

				if (File.Exists(fileName))
				{
					SqlDatabaseCollection databaseCollection = new SqlDatabaseCollection();
					Type t = null;
					XmlTextReader textReader = new XmlTextReader(fileName);
					// With no resolver, external entities and DTDs named in the file are not
					// fetched.
					textReader.XmlResolver = null;
					XmlReader reader = textReader;
					while (reader.Read())
					{

						if (reader.NodeType == XmlNodeType.Element && reader.Name.CompareTo("SqlDatabases") == 0)
						{
							// The SqlDatabases element names the class and assembly used to create
							// each database object; if the type cannot be resolved, t stays null
							// and SqlDatabase elements are skipped.
							t = Type.GetType(string.Format("{0}, {1}", reader.GetAttribute("ClassName"), reader.GetAttribute("AssemblyName")));
						}

						if (reader.Name.CompareTo("SqlDatabase") == 0 && t != null)
						{
							// The concrete class must have a public constructor that takes the
							// server's connection.
							SqlDatabase databaseDefinition = (SqlDatabase)Activator.CreateInstance(t, new object[] { server.Connection });

							// Only the id, name, system and version attributes are read; others
							// are ignored, and version is matched to the enum without regard to
							// case.
							while (reader.MoveToNextAttribute())
							{
								switch (reader.Name)
								{
									case "id":
										{
											databaseDefinition.Id = Convert.ToInt32(reader.Value);
											break;
										}
									case "name":
										{
											databaseDefinition.Name = Convert.ToString(reader.Value);
											break;
										}
									case "system":
										{
											databaseDefinition.SystemObject = Convert.ToBoolean(reader.Value);
											break;
										}
									case "version":
										{
											databaseDefinition.Version = (SqlDatabase.DatabaseVersion)Enum.Parse(typeof(SqlDatabase.DatabaseVersion), reader.Value, true);
											break;
										}
								}
							}
							databaseCollection.Add(databaseDefinition);
						}
					}
					reader.Close();
					
					// The list is sorted before it replaces server.Databases. When no cache file
					// exists, the server's existing Databases value is left unchanged.
					databaseCollection.Sort(new SqlDatabaseSorter());
					server.Databases = databaseCollection;
				}
			}
		}
	}
}
