/*
 * Instances are stored in TreeNode.Tag and lazily fill a template tree in which a Root loads
 * servers, a Server loads object kinds, an Object loads languages and a Language loads .tpl files
 * from disk. CreateNode builds a node and gives every non-Template node one placeholder child so
 * it can be expanded. LoadChildren later swaps that placeholder for real children, choosing the
 * loader by ObjectType and recording success in the loaded flag. Language folders come from
 * GetPath, which joins the Path values of ancestor nodes beneath Explorer.Global.TemplateDirectory
 * and creates the folder if it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    public class TemplateNodeInfo
    {
        public string Title { get { return _objectTitle; } }
        public string Path { get { return _objectPath; } }
        public TemplateNodeType ObjectType { get { return _objectType; } }

        /// <summary>
        /// Set once children are built; while it is false, LoadChildren rebuilds them.
        /// </summary>
        private bool loaded = false;
        private string _objectTitle = string.Empty;
        private string _objectPath = string.Empty;
        private TemplateNodeType _objectType = TemplateNodeType.Root;

        public TemplateNodeInfo(string name, string path, TemplateNodeType type)
        {
            _objectType = type;
            _objectTitle = name;
            _objectPath = path;
        }

        /// <summary>
        /// Passing true for suppressload marks the node as already loaded, so LoadChildren never
        /// adds children to it; LoadTemplates uses this for template files.
        /// </summary>
        public TemplateNodeInfo(string name, string path, TemplateNodeType type, bool suppressload)
        {
            _objectType = type;
            _objectTitle = name;
            _objectPath = path;
            loaded = suppressload;
        }

        /// <summary>
        /// Object and any other unlisted type fall to the default and share index 5 with Language.
        /// </summary>
        public int GetImageIndex()
        {
            switch (ObjectType)
            {
                case TemplateNodeType.Root:
                    return 0;
                case TemplateNodeType.Server:
                    return 1;
                case TemplateNodeType.Template:
                    return 7;
                case TemplateNodeType.Language:
                    return 5;
                default:
                    return 5;
            }
        }

        /// <summary>
        /// The placeholder child makes the TreeView show an expand marker before any real children
        /// exist; resetting loaded ensures the next LoadChildren replaces it.
        /// </summary>
        public void LoadPlaceholder(TreeNode node)
        {
            node.Nodes.Clear();
            node.Nodes.Add("_BLANK");
            loaded = false;
        } 

        /// <summary>
        /// Builds the node from info, which becomes its Tag; Template nodes are leaves and get no
        /// placeholder.
        /// </summary>
        public TreeNode CreateNode(TreeNode node, TemplateNodeInfo info)
        {
            TreeNode tmpNode = new TreeNode(info.Title);
            tmpNode.SelectedImageIndex = info.GetImageIndex();
            tmpNode.ImageIndex = tmpNode.SelectedImageIndex;
            tmpNode.Tag = info;

            if (info.ObjectType != TemplateNodeType.Template)
                info.LoadPlaceholder(tmpNode);

            return tmpNode;
        }

        public void LoadChildren(TreeNode node, bool reload)
        {
            // With reload true, loaded becomes false and the children are always rebuilt; with
            // false, they load only if they were not loaded yet.
            if (reload) loaded = false;
            LoadChildren(node);
        }

        public void LoadChildren(TreeNode node)
        {
            string title = node.Text;
            
            if (loaded == false)
            {
                try
                {
                    
                    // The temporary text and forced repaint show progress before the loader runs;
                    // node must belong to a TreeView or the Update call throws.
                    node.Text = string.Format("{0} (expanding...)", title);
                    node.TreeView.Update();

                    //Remove The Placeholder Node
                    node.Nodes.Clear();

                    // Template matches no case here, so it ends up with no children.
                    switch (ObjectType)
                    {
                        case TemplateNodeType.Root:
                            LoadServers(node);
                            break;
                        case TemplateNodeType.Server:
                            LoadObjects(node);
                            break;
                        case TemplateNodeType.Object:
                            LoadLanguages(node);
                            break;
                        case TemplateNodeType.Language:
                            LoadTemplates(node);
                            break;
                    }

                    // Reached only when the loader succeeds, so a failed load is retried on the
                    // next call.
                    loaded = true;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Restores the original title whether or not loading threw.
                    node.Text = title;
                }
            }
        }

        public void LoadTemplates(TreeNode node)
        {
            List<TemplateNodeInfo> nodes = new List<TemplateNodeInfo>();

            // GetPath creates the folder if it is missing, so a new Language node yields an empty
            // list instead of GetFiles failing.
            string[] templates = Directory.GetFiles(GetPath(node), "*.tpl");

            foreach (string templatePath in templates)
            {
                nodes.Add(new TemplateNodeInfo(System.IO.Path.GetFileNameWithoutExtension(templatePath), templatePath, TemplateNodeType.Template, true));
            }

            foreach (TemplateNodeInfo nodeInfo in nodes)
            {
                node.Nodes.Add(CreateNode(node, nodeInfo));
            }
        }

        public void LoadObjects(TreeNode node)
        {
            List<TemplateNodeInfo> nodes = new List<TemplateNodeInfo>();
           
            TemplateNodeInfo parentInfo = node.Tag as TemplateNodeInfo;

            if (parentInfo != null)
            {
                nodes.Add(new TemplateNodeInfo("Database", "SqlDatabase", TemplateNodeType.Object));
                
                nodes.Add(new TemplateNodeInfo("Table", "SqlTable", TemplateNodeType.Object));

                // View and Procedure are offered only under the server whose Path is MsSqlServer;
                // if the Tag is not a TemplateNodeInfo, no objects are added at all.
                if (parentInfo.Path == "MsSqlServer")
                    nodes.Add(new TemplateNodeInfo("View", "SqlView", TemplateNodeType.Object));

                if (parentInfo.Path == "MsSqlServer")
                    nodes.Add(new TemplateNodeInfo("Procedure", "SqlStoredProcedure", TemplateNodeType.Object));
            }

            foreach (TemplateNodeInfo nodeInfo in nodes)
            {
                node.Nodes.Add(CreateNode(node, nodeInfo));
            }
        }

        public void LoadLanguages(TreeNode node)
        {
            List<TemplateNodeInfo> nodes = new List<TemplateNodeInfo>();
            nodes.Add(new TemplateNodeInfo("SQL", "T-SQL", TemplateNodeType.Language));
            nodes.Add(new TemplateNodeInfo("C#", "C#", TemplateNodeType.Language));
            nodes.Add(new TemplateNodeInfo("VB.NET", "VB.NET", TemplateNodeType.Language));
            nodes.Add(new TemplateNodeInfo("Text", "Text", TemplateNodeType.Language));

            foreach (TemplateNodeInfo nodeInfo in nodes)
            {
                node.Nodes.Add(CreateNode(node, nodeInfo));
            }
        }

        public void LoadServers(TreeNode node)
        {
            List<TemplateNodeInfo> nodes = new List<TemplateNodeInfo>();
            nodes.Add(new TemplateNodeInfo("Microsoft SQL Server", "MsSqlServer", TemplateNodeType.Server));
            nodes.Add(new TemplateNodeInfo("Microsoft Access", "MsAccessServer", TemplateNodeType.Server));
            nodes.Add(new TemplateNodeInfo("MySql Server", "MySqlServer", TemplateNodeType.Server));
            nodes.Add(new TemplateNodeInfo("SQLite Database", "SqLiteSqlServer", TemplateNodeType.Server));

            foreach (TemplateNodeInfo nodeInfo in nodes)
            {
                node.Nodes.Add(CreateNode(node, nodeInfo));
            }
        }

        public string GetPath(TreeNode node)
        {
            string path = string.Empty;
            TreeNode tmpNode = node;

            // The loop stops before the topmost node, so that node's Path is never added, and Root
            // and Template entries are skipped as well. Example: Language T-SQL under Object
            // SqlTable under Server MsSqlServer under a Root node yields
            // MsSqlServer\SqlTable\T-SQL, since each step prepends the parent's segment.
            while (tmpNode.Parent != null)
            {
                TemplateNodeInfo nodeInfo = tmpNode.Tag as TemplateNodeInfo;

                if(nodeInfo != null && nodeInfo.ObjectType != TemplateNodeType.Root && nodeInfo.ObjectType != TemplateNodeType.Template)
                    path = System.IO.Path.Combine(nodeInfo.Path, path);

                tmpNode = tmpNode.Parent;
            }

            // The joined segments are placed under Explorer.Global.TemplateDirectory, and the
            // folder is created on demand.
            path = System.IO.Path.Combine(Explorer.Global.TemplateDirectory, path);

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Same walk as GetPath, except that Template nodes are not skipped, and fileName is
        /// appended to the resulting folder.
        /// </summary>
        public string GetTemplateFileName(TreeNode node, string fileName)
        {
            string path = string.Empty;
            TreeNode tmpNode = node;

            while (tmpNode.Parent != null)
            {
                TemplateNodeInfo nodeInfo = tmpNode.Tag as TemplateNodeInfo;

                if (nodeInfo != null && nodeInfo.ObjectType != TemplateNodeType.Root)
                    path = System.IO.Path.Combine(nodeInfo.Path, path);

                tmpNode = tmpNode.Parent;
            }

            path = System.IO.Path.Combine(Explorer.Global.TemplateDirectory, path);

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            return System.IO.Path.Combine(path, fileName);
        }
    }

    
}
