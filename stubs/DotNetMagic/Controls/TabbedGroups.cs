// Stand-in for Crownwood.DotNetMagic.Controls.TabbedGroups (with TabGroupSequence, TabGroupLeaf and
// TGCloseRequestEventArgs) of the commercial DotNetMagic library (not served by any registry).
// A real WinForms container: a root sequence of leaves laid side by side, each leaf a TabControl
// with a close button; it tracks the active leaf and asks the program before a page is closed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Controls
{
    public class TGCloseRequestEventArgs : CancelEventArgs
    {
        public TGCloseRequestEventArgs(TabGroupLeaf leaf, TabControl tabControl, TabPage tabPage)
        {
            Leaf = leaf;
            TabControl = tabControl;
            TabPage = tabPage;
        }

        public TabGroupLeaf Leaf { get; private set; }
        public TabControl TabControl { get; private set; }
        public TabPage TabPage { get; private set; }
    }

    /// <summary>A node of the group tree.</summary>
    public abstract class TabGroupBase
    {
        protected TabGroupBase(TabbedGroups tabbedGroups, TabGroupSequence parent)
        {
            TabbedGroups = tabbedGroups;
            Parent = parent;
        }

        public TabbedGroups TabbedGroups { get; private set; }
        public TabGroupSequence Parent { get; internal set; }
    }

    /// <summary>A leaf of the group tree: one TabControl and its pages.</summary>
    public class TabGroupLeaf : TabGroupBase
    {
        private readonly TabControl _tabControl;

        internal TabGroupLeaf(TabbedGroups tabbedGroups, TabGroupSequence parent) : base(tabbedGroups, parent)
        {
            _tabControl = new TabControl();
            _tabControl.HideTabsMode = HideTabsModes.ShowAlways;
            _tabControl.ShowClose = true;
            _tabControl.Style = tabbedGroups.Style;
        }

        public TabControl TabControl { get { return _tabControl; } }

        public TabControl.TabPageCollection TabPages { get { return _tabControl.TabPages; } }
    }

    /// <summary>A sequence of groups laid side by side.</summary>
    public class TabGroupSequence : TabGroupBase
    {
        private readonly List<TabGroupBase> _children = new List<TabGroupBase>();

        internal TabGroupSequence(TabbedGroups tabbedGroups, TabGroupSequence parent) : base(tabbedGroups, parent) { }

        public int Count { get { return _children.Count; } }

        public TabGroupBase this[int index] { get { return _children[index]; } }

        public TabGroupLeaf AddNewLeaf()
        {
            TabGroupLeaf leaf = new TabGroupLeaf(TabbedGroups, this);
            _children.Add(leaf);
            TabbedGroups.LeafAdded(leaf);
            return leaf;
        }

        public void Remove(TabGroupBase group)
        {
            if (!_children.Remove(group)) return;
            TabGroupLeaf leaf = group as TabGroupLeaf;
            if (leaf != null) TabbedGroups.LeafRemoved(leaf);
            else RemoveLeaves(group as TabGroupSequence);
            TabbedGroups.EnsureLeaf();
        }

        /// <summary>Removes every group; with AtLeastOneLeaf a fresh empty leaf is added back.</summary>
        public void Clear()
        {
            List<TabGroupBase> old = new List<TabGroupBase>(_children);
            _children.Clear();
            foreach (TabGroupBase g in old)
            {
                if (g is TabGroupLeaf) TabbedGroups.LeafRemoved((TabGroupLeaf)g);
                else RemoveLeaves(g as TabGroupSequence);
            }
            TabbedGroups.EnsureLeaf();
        }

        private void RemoveLeaves(TabGroupSequence seq)
        {
            if (seq == null) return;
            foreach (TabGroupBase g in seq._children)
            {
                if (g is TabGroupLeaf) TabbedGroups.LeafRemoved((TabGroupLeaf)g);
                else RemoveLeaves(g as TabGroupSequence);
            }
        }

        internal void CollectLeaves(List<TabGroupLeaf> leaves)
        {
            foreach (TabGroupBase g in _children)
            {
                if (g is TabGroupLeaf) leaves.Add((TabGroupLeaf)g);
                else ((TabGroupSequence)g).CollectLeaves(leaves);
            }
        }
    }

    public class TabbedGroups : Panel, ISupportInitialize
    {
        public delegate void TabControlCreatedHandler(TabbedGroups tg, TabControl tc);
        public delegate void TabControlRemovedHandler(TabbedGroups tg, TabControl tc);
        public delegate void PageCloseRequestHandler(TabbedGroups tg, TGCloseRequestEventArgs e);

        public event TabControlCreatedHandler TabControlCreated;
        public event TabControlRemovedHandler TabControlRemoved;
        public event PageCloseRequestHandler PageCloseRequest;
        public event EventHandler ActiveLeafChanged;

        private readonly TabGroupSequence _root;
        private readonly List<TabControl> _pendingCreated = new List<TabControl>();
        private TabGroupLeaf _activeLeaf;
        private bool _atLeastOneLeaf = true;
        private VisualStyle _style = VisualStyle.IDE2005;
        private int _initCount;

        public TabbedGroups()
        {
            _root = new TabGroupSequence(this, null);
            EnsureLeaf();
        }

        public TabGroupSequence RootSequence { get { return _root; } }

        public bool AtLeastOneLeaf
        {
            get { return _atLeastOneLeaf; }
            set { _atLeastOneLeaf = value; EnsureLeaf(); }
        }

        public VisualStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                foreach (TabGroupLeaf l in Leaves()) l.TabControl.Style = value;
            }
        }

        public TabGroupLeaf ProminentLeaf { get; set; }

        public Color ResizeBarColor { get; set; }

        public TabGroupLeaf ActiveLeaf
        {
            get { return _activeLeaf; }
            set
            {
                if (_activeLeaf == value) return;
                if (value != null && !Leaves().Contains(value)) return;
                _activeLeaf = value;
                OnActiveLeafChanged(EventArgs.Empty);
            }
        }

        public TabGroupLeaf FirstLeaf()
        {
            List<TabGroupLeaf> leaves = Leaves();
            return leaves.Count > 0 ? leaves[0] : null;
        }

        public TabGroupLeaf LastLeaf()
        {
            List<TabGroupLeaf> leaves = Leaves();
            return leaves.Count > 0 ? leaves[leaves.Count - 1] : null;
        }

        public TabGroupLeaf NextLeaf(TabGroupLeaf current)
        {
            List<TabGroupLeaf> leaves = Leaves();
            int ix = leaves.IndexOf(current);
            return ix >= 0 && ix + 1 < leaves.Count ? leaves[ix + 1] : null;
        }

        public TabGroupLeaf PreviousLeaf(TabGroupLeaf current)
        {
            List<TabGroupLeaf> leaves = Leaves();
            int ix = leaves.IndexOf(current);
            return ix > 0 ? leaves[ix - 1] : null;
        }

        public void BeginInit() { _initCount++; }

        public void EndInit()
        {
            if (_initCount > 0) _initCount--;
            if (_initCount == 0) PerformLayout();
        }

        internal List<TabGroupLeaf> Leaves()
        {
            List<TabGroupLeaf> leaves = new List<TabGroupLeaf>();
            _root.CollectLeaves(leaves);
            return leaves;
        }

        internal void EnsureLeaf()
        {
            if (_atLeastOneLeaf && _root != null && _root.Count == 0)
                _root.AddNewLeaf();
        }

        internal void LeafAdded(TabGroupLeaf leaf)
        {
            TabControl tc = leaf.TabControl;
            tc.ClosePressed += TabControl_ClosePressed;
            tc.Click += TabControl_Activated;
            tc.SelectionChanged += TabControl_SelectionChanged;
            Controls.Add(tc);
            if (_activeLeaf == null) _activeLeaf = leaf;
            // The created event is raised once the group is live (its window exists), so handlers
            // attached after construction still see every leaf's tab control.
            if (IsHandleCreated) OnTabControlCreated(tc);
            else _pendingCreated.Add(tc);
            PerformLayout();
        }

        internal void LeafRemoved(TabGroupLeaf leaf)
        {
            TabControl tc = leaf.TabControl;
            tc.ClosePressed -= TabControl_ClosePressed;
            tc.Click -= TabControl_Activated;
            tc.SelectionChanged -= TabControl_SelectionChanged;
            Controls.Remove(tc);
            if (_pendingCreated.Remove(tc)) { }
            else OnTabControlRemoved(tc);
            if (_activeLeaf == leaf)
            {
                _activeLeaf = null;
                TabGroupLeaf first = FirstLeaf();
                if (first != null) _activeLeaf = first;
                OnActiveLeafChanged(EventArgs.Empty);
            }
            PerformLayout();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            List<TabControl> pending = new List<TabControl>(_pendingCreated);
            _pendingCreated.Clear();
            foreach (TabControl tc in pending) OnTabControlCreated(tc);
        }

        protected virtual void OnTabControlCreated(TabControl tc)
        {
            TabControlCreatedHandler h = TabControlCreated;
            if (h != null) h(this, tc);
        }

        protected virtual void OnTabControlRemoved(TabControl tc)
        {
            TabControlRemovedHandler h = TabControlRemoved;
            if (h != null) h(this, tc);
        }

        protected virtual void OnPageCloseRequest(TGCloseRequestEventArgs e)
        {
            PageCloseRequestHandler h = PageCloseRequest;
            if (h != null) h(this, e);
        }

        protected virtual void OnActiveLeafChanged(EventArgs e)
        {
            EventHandler h = ActiveLeafChanged;
            if (h != null) h(this, e);
        }

        private TabGroupLeaf LeafOf(TabControl tc)
        {
            foreach (TabGroupLeaf l in Leaves())
                if (l.TabControl == tc) return l;
            return null;
        }

        private void TabControl_Activated(object sender, EventArgs e)
        {
            TabGroupLeaf leaf = LeafOf(sender as TabControl);
            if (leaf != null) ActiveLeaf = leaf;
        }

        private void TabControl_SelectionChanged(TabControl sender, TabPage oldPage, TabPage newPage)
        {
            TabGroupLeaf leaf = LeafOf(sender);
            if (leaf != null && newPage != null) ActiveLeaf = leaf;
        }

        /// <summary>The close button asks the program first; unless it cancels, the page goes.</summary>
        private void TabControl_ClosePressed(object sender, EventArgs e)
        {
            TabControl tc = (TabControl)sender;
            TabGroupLeaf leaf = LeafOf(tc);
            TabPage page = tc.SelectedTab;
            if (leaf == null || page == null) return;
            ActiveLeaf = leaf;
            TGCloseRequestEventArgs args = new TGCloseRequestEventArgs(leaf, tc, page);
            OnPageCloseRequest(args);
            if (!args.Cancel && tc.TabPages.Contains(page))
                tc.TabPages.Remove(page);
        }

        /// <summary>Leaves share the width equally, side by side.</summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            List<TabGroupLeaf> leaves = Leaves();
            Rectangle r = DisplayRectangle;
            if (leaves.Count == 0) return;
            int w = r.Width / leaves.Count;
            for (int i = 0; i < leaves.Count; i++)
            {
                int x = r.X + i * w;
                int width = i == leaves.Count - 1 ? r.Right - x : w - 2;
                leaves[i].TabControl.SetBounds(x, r.Y, Math.Max(0, width), r.Height);
            }
        }
    }
}
