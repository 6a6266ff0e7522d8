/*
 * Builds a schema tree for a database one level at a time. Each TreeNode's Tag holds an
 * SqlSchemaNodeInfo that wraps one schema object. LoadChildren checks the type of that object and
 * rebuilds the node's children. A database gets Tables, Views and Procedures folders, a table or
 * view gets a Columns folder, and a procedure gets a Parameters folder. Table, view and procedure
 * nodes are passed to LoadPlaceholder and get their own children only when LoadChildren runs for
 * them. Column and parameter nodes are leaves.
 */
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio
{
    public class SqlSchemaNodeInfo : SchemaNodeInfo
    {


        /// <summary>
        /// Ignores the provider and leaves TheObject null.
        /// </summary>
        public SqlSchemaNodeInfo(ISqlSchemaProvider provider)
        {

        }

        public SqlSchemaNodeInfo(object theObject)
        {
            TheObject = theObject;
        }

        private object _theObject;

        public object TheObject
        {
            get
            {
                return _theObject;
            }
            set
            {
                _theObject = value;
            }
        }

        public override void LoadChildren(TreeNode node)
        {
            try
            {
                // A null node, or an untagged one such as a folder node built below, makes this
                // call do nothing.
                if (node != null && node.Tag != null)
                {
                    // The Tag must be an SqlSchemaNodeInfo holding a non-null object, or the type
                    // check below throws; exceptions propagate because the catch only rethrows.
                    SqlSchemaNodeInfo nodeInfo = node.Tag as SqlSchemaNodeInfo;

                    //If this is the database then load the nodes.
                    if (nodeInfo.TheObject.GetType() == typeof(SqlDatabase))
                    {
                        // The label is saved so the finally block can restore it; for example,
                        // "Sales" shows "Sales (Expanding)" while loading and returns to "Sales"
                        // even if loading throws.
                        string originalDisplayName = node.Text;
                        try
                        {
                            // Clearing first removes the placeholder and any earlier children, so
                            // a repeated call rebuilds the folders instead of adding a second set.
                            node.Nodes.Clear();
                            node.Text = string.Format("{0} (Expanding)", originalDisplayName);
                            // Repaints at once, because the loads below run on the calling thread
                            // and would otherwise finish before the new label is drawn.
                            node.TreeView.Refresh();
                            LoadTables(node, TheObject as SqlDatabase);
                            LoadViews(node, TheObject as SqlDatabase);
                            LoadProcedures(node, TheObject as SqlDatabase);
                        }
                        finally
                        {
                            node.Text = originalDisplayName;
                        }
                    }

                    if (nodeInfo.TheObject.GetType() == typeof(SqlTable))
                    {
                        node.Nodes.Clear();
                        LoadTableColumns(node, nodeInfo.TheObject as SqlTable);

                    }

                    if (nodeInfo.TheObject.GetType() == typeof(SqlView))
                    {
                        node.Nodes.Clear();
                        LoadViewColumns(node, nodeInfo.TheObject as SqlView);
                    }

                    if (nodeInfo.TheObject.GetType() == typeof(SqlProcedure))
                    {
                        node.Nodes.Clear();
                        LoadProcedureParameters(node, nodeInfo.TheObject as SqlProcedure);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        public void LoadTables(TreeNode node, SqlDatabase database)
        {
            // The folder node has no Tag, so LoadChildren on it does nothing; each table gets its
            // own SqlSchemaNodeInfo for later expansion.
            TreeNode folderNode = new TreeNode("Tables", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

            foreach (SqlTable tbl in database.Tables)
            {
                TreeNode tableNode = new TreeNode(tbl.DisplayName, (int)ImageIndex.Table, (int)ImageIndex.Table);
                tableNode.Tag = new SqlSchemaNodeInfo(tbl);
                LoadPlaceholder(tableNode);
                folderNode.Nodes.Add(tableNode);
            }

            node.Nodes.Add(folderNode);
        }

        public void LoadTableColumns(TreeNode node, SqlTable table)
        {
            TreeNode folderNode = new TreeNode("Columns", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

            foreach (SqlColumn col in table.Columns)
            {
                // Column labels come from ToString rather than DisplayName, and no placeholder is
                // added, so column nodes are leaves.
                TreeNode columnNode = new TreeNode(col.ToString(), (int)ImageIndex.Column, (int)ImageIndex.Column);
                columnNode.Tag = new SqlSchemaNodeInfo(col);
                folderNode.Nodes.Add(columnNode);
            }

            node.Nodes.Add(folderNode);
        }

        public void LoadViews(TreeNode node, SqlDatabase database)
        {
            TreeNode folderNode = new TreeNode("Views", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

            foreach (SqlView view in database.Views)
            {
                TreeNode viewNode = new TreeNode(view.DisplayName, (int)ImageIndex.View, (int)ImageIndex.View);
                viewNode.Tag = new SqlSchemaNodeInfo(view);
                LoadPlaceholder(viewNode);
                folderNode.Nodes.Add(viewNode);
            }

            node.Nodes.Add(folderNode);
        }

        public void LoadProcedures(TreeNode node, SqlDatabase database)
        {
            TreeNode folderNode = new TreeNode("Procedures", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

            foreach (SqlProcedure proc in database.Procedures)
            {
                TreeNode procedureNode = new TreeNode(proc.DisplayName, (int)ImageIndex.Procedure, (int)ImageIndex.Procedure);
                procedureNode.Tag = new SqlSchemaNodeInfo(proc);
                LoadPlaceholder(procedureNode);
                folderNode.Nodes.Add(procedureNode);
            }

            node.Nodes.Add(folderNode);

        }

        public void LoadProcedureParameters(TreeNode node, SqlProcedure proc)
        {
            TreeNode folderNode = new TreeNode("Parameters", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

            foreach (SqlParameter p in proc.Parameters)
            {
                // Parameters reuse the column image and, like columns, get no placeholder.
                TreeNode parameterNode = new TreeNode(p.ToString(), (int)ImageIndex.Column, (int)ImageIndex.Column);
                parameterNode.Tag = new SqlSchemaNodeInfo(p);
                folderNode.Nodes.Add(parameterNode);
            }

            node.Nodes.Add(folderNode);
        }

        public void LoadViewColumns(TreeNode node, SqlView view)
        {
            TreeNode folderNode = new TreeNode("Columns", (int)ImageIndex.Folder, (int)ImageIndex.Folder);

            foreach (SqlColumn col in view.Columns)
            {
                TreeNode columnNode = new TreeNode(col.ToString(), (int)ImageIndex.Column, (int)ImageIndex.Column);
                columnNode.Tag = new SqlSchemaNodeInfo(col);
                folderNode.Nodes.Add(columnNode);
            }

            node.Nodes.Add(folderNode);
        }

    }
}
