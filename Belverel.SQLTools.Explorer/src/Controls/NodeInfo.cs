using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// What a node of the schema tree stands for: the root, a server connection, a database, a
    /// folder of objects, or one object (table, view, procedure, function, trigger, column,
    /// index, ...). Children are loaded on the first expand, under a placeholder node until
    /// then, in the same way as TemplateNodeInfo does for the template tree.
    /// </summary>
    public class NodeInfo
    {
        /// <summary>
        /// The kinds of folder a database or object node holds.
        /// </summary>
        private enum FolderKind
        {
            None,
            Tables,
            Views,
            Procedures,
            Functions,
            Synonyms,
            Columns,
            Indexes,
            Triggers,
            Parameters
        }

        private bool loaded = false;
        private readonly string _title = string.Empty;
        private readonly SqlObject.SqlObjectType _objectType = SqlObject.SqlObjectType.Undefined;
        private readonly FolderKind _folder = FolderKind.None;
        private readonly SqlServerConnection _connection;
        private readonly SqlDatabase _database;
        private readonly SqlObject _object;

        public string Title { get { return _title; } }
        public SqlObject.SqlObjectType ObjectType { get { return _objectType; } }

        /// <summary>The server name of the connection the node belongs to.</summary>
        public string Server { get { return _connection != null ? _connection.ServerName : null; } }

        /// <summary>The display name of the connection the node belongs to.</summary>
        public string ConnectionName { get { return _connection != null ? _connection.Name : null; } }

        /// <summary>The name of the database the node belongs to.</summary>
        public string Database { get { return _database != null ? _database.Name : null; } }

        /// <summary>The object's name; for a database its name, for a server its server name.</summary>
        public string Name
        {
            get
            {
                if (_object != null) return _object.Name;
                if (_database != null) return _database.Name;
                if (_connection != null) return _connection.ServerName;
                return _title;
            }
        }

        /// <summary>The owner (schema) of the object, empty when it has none.</summary>
        public string Schema
        {
            get
            {
                SqlOwnerObject owned = _object as SqlOwnerObject;
                return owned != null ? owned.Owner : string.Empty;
            }
        }

        /// <summary>The object's qualified, escaped name as its provider writes it in SQL.</summary>
        public string FullName
        {
            get
            {
                SqlOwnerObject owned = _object as SqlOwnerObject;
                if (owned != null) return owned.GetQualifiedName(owned.Name);
                return Name;
            }
        }

        public int ObjectId { get { return _object != null ? _object.Id : -1; } }

        /// <summary>The object the node stands for, when it stands for one.</summary>
        public SqlObject Object { get { return _object; } }

        /// <summary>Connection, database and object names joined with backslashes.</summary>
        public string Path
        {
            get
            {
                List<string> parts = new List<string>();
                if (_connection != null) parts.Add(_connection.Name);
                if (_database != null) parts.Add(_database.Name);
                if (_object != null) parts.Add(_object.Name);
                return string.Join("\\", parts.ToArray());
            }
        }

        /// <summary>
        /// A node with only a title, such as the root, whose children its owner adds; with
        /// suppressLoad true, expanding it loads nothing.
        /// </summary>
        public NodeInfo(string title, bool suppressLoad)
        {
            _title = title;
            loaded = suppressLoad;
        }

        public NodeInfo(SqlServerConnection connection)
        {
            _connection = connection;
            _title = connection.Name;
            _objectType = SqlObject.SqlObjectType.Server;
        }

        public NodeInfo(SqlServer server) : this(server.Connection)
        {
        }

        public NodeInfo(SqlDatabase database)
        {
            _connection = database.Connection;
            _database = database;
            _title = database.Name;
            _objectType = SqlObject.SqlObjectType.Database;
        }

        public NodeInfo(SqlObject sqlObject)
        {
            _object = sqlObject;
            _database = sqlObject.Database;
            _connection = sqlObject.Database != null ? sqlObject.Database.Connection : null;
            _objectType = NodeType(sqlObject);
            // Owned objects show as owner.name; columns and parameters show their type too.
            SqlOwnerObject owned = sqlObject as SqlOwnerObject;
            if (owned != null)
                _title = string.IsNullOrEmpty(owned.Owner) ? owned.Name : string.Format("{0}.{1}", owned.Owner, owned.Name);
            else
                _title = sqlObject is SqlColumn ? sqlObject.ToString() : sqlObject.Name;
        }

        private NodeInfo(string title, SqlDatabase database, SqlObject parent, FolderKind folder)
        {
            _title = title;
            _database = database;
            _connection = database.Connection;
            _object = parent;
            _folder = folder;
        }

        /// <summary>
        /// The node type the tree uses for an object: the kinds the providers report under other
        /// names (user tables, user views, stored procedures ...) share one node type.
        /// </summary>
        private static SqlObject.SqlObjectType NodeType(SqlObject o)
        {
            switch (o.Type)
            {
                case SqlObject.SqlObjectType.UserTable:
                    return SqlObject.SqlObjectType.Table;
                case SqlObject.SqlObjectType.UserView:
                    return SqlObject.SqlObjectType.View;
                case SqlObject.SqlObjectType.UserStoredProcedure:
                case SqlObject.SqlObjectType.StoredProcedure:
                    return SqlObject.SqlObjectType.Procedure;
                case SqlObject.SqlObjectType.UserFunction:
                case SqlObject.SqlObjectType.Function:
                    return SqlObject.SqlObjectType.ScalarFunction;
            }
            return o.Type;
        }

        public int GetImageIndex()
        {
            if (_folder != FolderKind.None)
                return 5;

            switch (ObjectType)
            {
                case SqlObject.SqlObjectType.Server:
                    return 1;
                case SqlObject.SqlObjectType.Database:
                    return 4;
                case SqlObject.SqlObjectType.Table:
                case SqlObject.SqlObjectType.SystemTable:
                    return 6;
                case SqlObject.SqlObjectType.View:
                case SqlObject.SqlObjectType.SystemView:
                    return 7;
                case SqlObject.SqlObjectType.Column:
                    return 9;
                case SqlObject.SqlObjectType.Procedure:
                case SqlObject.SqlObjectType.SystemStoredProcedure:
                case SqlObject.SqlObjectType.ExtendedProcedure:
                    return 17;
                case SqlObject.SqlObjectType.ScalarFunction:
                case SqlObject.SqlObjectType.TableFunction:
                case SqlObject.SqlObjectType.InlineTableFunction:
                case SqlObject.SqlObjectType.SystemFunction:
                    return 18;
                case SqlObject.SqlObjectType.Trigger:
                    return 19;
                case SqlObject.SqlObjectType.Index:
                    return 40;
                case SqlObject.SqlObjectType.Synonym:
                    return 41;
            }
            return 0;
        }

        public void LoadPlaceholder(TreeNode node)
        {
            node.Nodes.Clear();
            node.Nodes.Add("_BLANK");
            loaded = false;
        }

        public TreeNode CreateNode(TreeNode node, NodeInfo info)
        {
            TreeNode tmpNode = new TreeNode(info.Title);
            tmpNode.SelectedImageIndex = info.GetImageIndex();
            tmpNode.ImageIndex = tmpNode.SelectedImageIndex;
            tmpNode.Tag = info;

            if (info.HasChildren)
                info.LoadPlaceholder(tmpNode);
            else
                info.loaded = true;

            return tmpNode;
        }

        private bool HasChildren
        {
            get
            {
                if (_folder != FolderKind.None)
                    return true;
                switch (ObjectType)
                {
                    case SqlObject.SqlObjectType.Server:
                    case SqlObject.SqlObjectType.Database:
                        return true;
                }
                return _object is SqlTable || _object is SqlView || _object is SqlStoredProcedure || _object is SqlFunction;
            }
        }

        public void LoadChildren(TreeNode node, bool reload)
        {
            if (reload) loaded = false;
            LoadChildren(node);
        }

        public void LoadChildren(TreeNode node)
        {
            if (loaded)
                return;

            string title = node.Text;
            try
            {
                node.Text = string.Format("{0} (expanding...)", title);
                if (node.TreeView != null)
                    node.TreeView.Update();

                node.Nodes.Clear();

                if (_folder != FolderKind.None)
                    LoadFolder(node);
                else if (ObjectType == SqlObject.SqlObjectType.Server)
                    LoadServer(node);
                else if (ObjectType == SqlObject.SqlObjectType.Database)
                    LoadDatabase(node);
                else if (_object is SqlTable)
                    LoadTable(node);
                else if (_object != null)
                    LoadObject(node);

                loaded = true;
            }
            finally
            {
                node.Text = title;
            }
        }

        /// <summary>Adds a node for each database of the server.</summary>
        public void LoadServer(TreeNode node)
        {
            SqlServer server = _connection.GetServer();
            if (server.Databases == null)
                return;
            foreach (SqlDatabase database in server.Databases)
            {
                if (database.SystemObject && _connection.HideSystemObjects)
                    continue;
                node.Nodes.Add(CreateNode(node, new NodeInfo(database)));
            }
        }

        /// <summary>Adds the object folders of the database.</summary>
        public void LoadDatabase(TreeNode node)
        {
            SqlServer server = _connection.GetServer();
            node.Nodes.Add(CreateNode(node, new NodeInfo("Tables", _database, null, FolderKind.Tables)));
            node.Nodes.Add(CreateNode(node, new NodeInfo("Views", _database, null, FolderKind.Views)));
            node.Nodes.Add(CreateNode(node, new NodeInfo("Stored Procedures", _database, null, FolderKind.Procedures)));
            node.Nodes.Add(CreateNode(node, new NodeInfo("Functions", _database, null, FolderKind.Functions)));
            if (server.Supports(SqlServer.ClientSupports.Synonyms))
                node.Nodes.Add(CreateNode(node, new NodeInfo("Synonyms", _database, null, FolderKind.Synonyms)));
        }

        /// <summary>Adds the columns, indexes and triggers folders of a table.</summary>
        public void LoadTable(TreeNode node)
        {
            node.Nodes.Add(CreateNode(node, new NodeInfo("Columns", _database, _object, FolderKind.Columns)));
            node.Nodes.Add(CreateNode(node, new NodeInfo("Indexes", _database, _object, FolderKind.Indexes)));
            node.Nodes.Add(CreateNode(node, new NodeInfo("Triggers", _database, _object, FolderKind.Triggers)));
        }

        private void LoadObject(TreeNode node)
        {
            if (_object is SqlView)
                node.Nodes.Add(CreateNode(node, new NodeInfo("Columns", _database, _object, FolderKind.Columns)));
            else if (_object is SqlStoredProcedure || _object is SqlFunction)
                node.Nodes.Add(CreateNode(node, new NodeInfo("Parameters", _database, _object, FolderKind.Parameters)));
        }

        private void LoadFolder(TreeNode node)
        {
            foreach (SqlObject o in FolderObjects())
                node.Nodes.Add(CreateNode(node, new NodeInfo(o)));
        }

        private IEnumerable<SqlObject> FolderObjects()
        {
            bool hideSystem = _connection.HideSystemObjects;
            switch (_folder)
            {
                case FolderKind.Tables:
                    foreach (SqlObject o in _database.Objects)
                        if (o is SqlTable && !(hideSystem && o.Type == SqlObject.SqlObjectType.SystemTable))
                            yield return o;
                    break;
                case FolderKind.Views:
                    foreach (SqlObject o in _database.Objects)
                        if (o is SqlView && !(hideSystem && o.Type == SqlObject.SqlObjectType.SystemView))
                            yield return o;
                    break;
                case FolderKind.Procedures:
                    foreach (SqlObject o in _database.Objects)
                        if (o is SqlStoredProcedure && !(hideSystem && o.Type == SqlObject.SqlObjectType.SystemStoredProcedure))
                            yield return o;
                    break;
                case FolderKind.Functions:
                    foreach (SqlObject o in _database.Objects)
                        if (o is SqlFunction)
                            yield return o;
                    break;
                case FolderKind.Synonyms:
                    foreach (SqlObject o in _database.Synonyms)
                        yield return o;
                    break;
                case FolderKind.Columns:
                    SqlObjectCollection columns = _object is SqlTable ? ((SqlTable)_object).Columns : ((SqlView)_object).Columns;
                    if (columns != null)
                        foreach (SqlObject o in columns)
                            yield return o;
                    break;
                case FolderKind.Indexes:
                    foreach (SqlObject o in ((SqlTable)_object).Indexes)
                        yield return o;
                    break;
                case FolderKind.Triggers:
                    foreach (SqlObject o in ((SqlTable)_object).Triggers)
                        yield return o;
                    break;
                case FolderKind.Parameters:
                    SqlObjectCollection parameters = _object is SqlStoredProcedure ? ((SqlStoredProcedure)_object).Parameters : ((SqlFunction)_object).Parameters;
                    if (parameters != null)
                        foreach (SqlObject o in parameters)
                            yield return o;
                    break;
            }
        }

        /// <summary>The server of the node's connection, found from the node upwards.</summary>
        public SqlServer WalkForServer(TreeNode node)
        {
            for (TreeNode n = node; n != null; n = n.Parent)
            {
                NodeInfo info = n.Tag as NodeInfo;
                if (info != null && info._connection != null)
                    return info._connection.GetServer();
            }
            return null;
        }

        /// <summary>The database the node belongs to, found from the node upwards.</summary>
        public SqlDatabase WalkForDatabase(TreeNode node)
        {
            for (TreeNode n = node; n != null; n = n.Parent)
            {
                NodeInfo info = n.Tag as NodeInfo;
                if (info != null && info._database != null)
                    return info._database;
            }
            return null;
        }
    }
}
