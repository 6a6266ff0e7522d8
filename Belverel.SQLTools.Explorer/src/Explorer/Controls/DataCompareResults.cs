using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer.Controls
{
    /// <summary>
    /// The compare results: a checked tree of tables and their added, missing and changed rows,
    /// with buttons to script or synchronize the checked ones.
    /// </summary>
    public class DataCompareResults : UserControl
    {
        private readonly TreeView treeView;
        private readonly Button buttonScript;
        private readonly Button buttonSync;

        public event EventHandler ScriptChanges;
        public event EventHandler SyncChanges;

        public DataCompareResults()
        {
            treeView = new TreeView();
            treeView.Dock = DockStyle.Fill;
            treeView.CheckBoxes = true;
            treeView.AfterCheck += new TreeViewEventHandler(treeView_AfterCheck);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 32;
            buttons.FlowDirection = FlowDirection.RightToLeft;

            buttonSync = new Button();
            buttonSync.Text = "Synchronize";
            buttonSync.Width = 100;
            buttonSync.Click += delegate { if (SyncChanges != null) SyncChanges(this, EventArgs.Empty); };

            buttonScript = new Button();
            buttonScript.Text = "Script Changes";
            buttonScript.Width = 100;
            buttonScript.Click += delegate { if (ScriptChanges != null) ScriptChanges(this, EventArgs.Empty); };

            buttons.Controls.Add(buttonSync);
            buttons.Controls.Add(buttonScript);

            Controls.Add(treeView);
            Controls.Add(buttons);
            ResetView();
        }

        public TreeView TreeView
        {
            get { return treeView; }
        }

        public void ResetView()
        {
            treeView.Nodes.Clear();
        }

        private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // A table's check applies to its row lists too.
            if (e.Action != TreeViewAction.Unknown)
            {
                foreach (TreeNode child in e.Node.Nodes)
                    child.Checked = e.Node.Checked;
            }
        }

        /// <summary>
        /// Whether the given row list of the given compare is checked, so its changes are scripted.
        /// </summary>
        public bool ScriptObjects(DataCompare dc, List<DataCompareItem> items)
        {
            foreach (TreeNode tableNode in treeView.Nodes)
            {
                if (tableNode.Tag != dc)
                    continue;
                if (!tableNode.Checked)
                    return false;
                foreach (TreeNode listNode in tableNode.Nodes)
                {
                    if (listNode.Tag == items)
                        return listNode.Checked;
                }
                return false;
            }
            return false;
        }
    }
}
