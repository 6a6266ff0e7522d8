using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.UI.Navigator
{
    /// <summary>
    /// Browses the databases, tables and views of a schema provider in a tree; a table or view can
    /// be picked, or a SQL statement written in the box below the tree.
    /// </summary>
    public class SqlSchemaNavigatorControl : UserControl, INavigatorControl
    {
        private readonly ISqlSchemaProvider _provider;
        private readonly TreeView treeSchema;
        private readonly TextBox textSql;
        // Mono clears TreeView.SelectedNode when the dialog around it closes, so the pick is kept here.
        private TreeNode selectedNode;

        public event EventHandler SelectionChanged;
        public event EventHandler SelectionDoubleClick;

        public SqlSchemaNavigatorControl(ISqlSchemaProvider provider)
        {
            _provider = provider;

            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 300 };

            treeSchema = new TreeView { Dock = DockStyle.Fill, HideSelection = false, Name = "treeSchema" };
            textSql = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true, Name = "textSql", Font = new Font(FontFamily.GenericMonospace, 9F) };

            split.Panel1.Controls.Add(treeSchema);
            split.Panel2.Controls.Add(textSql);
            Controls.Add(split);
            Size = new Size(500, 500);

            treeSchema.AfterSelect += (s, e) => { selectedNode = e.Node; SelectionChanged?.Invoke(this, EventArgs.Empty); };
            treeSchema.NodeMouseDoubleClick += (s, e) => SelectionDoubleClick?.Invoke(this, EventArgs.Empty);
            textSql.TextChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loads the databases with their tables and views into the tree.
        /// </summary>
        public void Initialize()
        {
            treeSchema.BeginUpdate();
            try
            {
                treeSchema.Nodes.Clear();

                foreach (var database in _provider.LoadDatabases())
                {
                    var databaseNode = new TreeNode(string.IsNullOrEmpty(database.Name) ? "(Database)" : database.Name) { Tag = database };

                    var tablesNode = new TreeNode("Tables") { Tag = database };
                    foreach (var table in _provider.LoadTables(database))
                    {
                        tablesNode.Nodes.Add(new TreeNode(table.DisplayName ?? table.Name) { Tag = table });
                    }

                    var viewsNode = new TreeNode("Views") { Tag = database };
                    foreach (var view in _provider.LoadViews(database))
                    {
                        viewsNode.Nodes.Add(new TreeNode(view.DisplayName ?? view.Name) { Tag = view });
                    }

                    databaseNode.Nodes.Add(tablesNode);
                    databaseNode.Nodes.Add(viewsNode);
                    treeSchema.Nodes.Add(databaseNode);
                    databaseNode.Expand();
                    tablesNode.Expand();
                }
            }
            finally
            {
                treeSchema.EndUpdate();
            }
        }

        public bool SelectedObjectValid => SelectedSqlObject != null || !string.IsNullOrWhiteSpace(textSql.Text);

        /// <summary>
        /// The table or view picked in the tree; null while a statement is written in the box.
        /// </summary>
        public SqlObject SelectedSqlObject => string.IsNullOrWhiteSpace(textSql.Text) ? selectedNode?.Tag as SqlObject : null;

        public string SelectedSqlStatement => textSql.Text;

        /// <summary>
        /// The database of the selected node, else the first one listed.
        /// </summary>
        public string SelectedSqlDatabase
        {
            get
            {
                var node = selectedNode;
                while (node != null)
                {
                    if (node.Tag is SqlDatabase database) return database.Name;
                    if (node.Tag is SqlObject sqlObject) return sqlObject.DatabaseName;
                    node = node.Parent;
                }

                return (treeSchema.Nodes.Cast<TreeNode>().FirstOrDefault()?.Tag as SqlDatabase)?.Name;
            }
        }
    }
}
