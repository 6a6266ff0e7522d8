using System;
using System.Windows.Forms;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// The template tree: server kinds, then object kinds, languages and the *.tpl files of the
    /// template directory. Nodes load on expand through TemplateNodeInfo.
    /// </summary>
    public class TemplateExplorer : UserControl
    {
        private readonly TreeView treeView;

        public event EventHandler OnTemplateDblClick;

        public TemplateExplorer()
        {
            treeView = new TreeView();
            treeView.Dock = DockStyle.Fill;
            treeView.ImageList = Global.DefaultImageList;
            treeView.HideSelection = false;
            treeView.Font = Global.DefaultFont;
            treeView.BeforeExpand += new TreeViewCancelEventHandler(treeView_BeforeExpand);
            treeView.MouseDown += new MouseEventHandler(treeView_MouseDown);
            treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(treeView_NodeMouseDoubleClick);
            Controls.Add(treeView);
            RefreshView();
        }

        public ContextMenuStrip TreeContextMenuStrip
        {
            get { return treeView.ContextMenuStrip; }
            set { treeView.ContextMenuStrip = value; }
        }

        public TreeNode SelectedNode
        {
            get { return treeView.SelectedNode; }
        }

        public bool SelectedNodeHasInfo
        {
            get { return treeView.SelectedNode != null && treeView.SelectedNode.Tag is TemplateNodeInfo; }
        }

        public TemplateNodeInfo SelectedNodeInfo
        {
            get { return treeView.SelectedNode != null ? treeView.SelectedNode.Tag as TemplateNodeInfo : null; }
        }

        public void RefreshView()
        {
            treeView.Nodes.Clear();
            TemplateNodeInfo info = new TemplateNodeInfo("Templates", string.Empty, TemplateNodeType.Root);
            TreeNode root = treeView.Nodes.Add(info.Title);
            root.ImageIndex = root.SelectedImageIndex = info.GetImageIndex();
            root.Tag = info;
            info.LoadPlaceholder(root);
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TemplateNodeInfo info = e.Node.Tag as TemplateNodeInfo;
            if (info != null)
            {
                try
                {
                    info.LoadChildren(e.Node);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            // A right click selects the node before the tree opens its menu, so the menu acts on it.
            TreeNode node = treeView.GetNodeAt(e.X, e.Y);
            if (node != null)
                treeView.SelectedNode = node;
        }

        private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TemplateNodeInfo info = e.Node.Tag as TemplateNodeInfo;
            if (info != null && info.ObjectType == TemplateNodeType.Template && OnTemplateDblClick != null)
                OnTemplateDblClick(this, EventArgs.Empty);
        }
    }
}
