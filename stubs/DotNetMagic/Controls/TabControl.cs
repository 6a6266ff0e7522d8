// Stand-in for Crownwood.DotNetMagic.Controls.TabControl of the commercial DotNetMagic library
// (not served by any registry). A real WinForms control: a ToolStrip header with one button per
// page (plus an optional close button) above a content area in which the selected page's control
// is shown. Page controls are direct children, so ControlAdded/ControlRemoved fire for them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Controls
{
    public enum HideTabsModes
    {
        ShowAlways,
        HideAlways,
        HideUsingLogic,
        HideWithoutMouse
    }

    public delegate void SelectTabHandler(TabControl sender, TabPage oldPage, TabPage newPage);

    public class TabControl : Control
    {
        private readonly ToolStrip _header;
        private readonly ToolStripButton _closeButton;
        private readonly TabPageCollection _pages;
        private readonly Dictionary<TabPage, ToolStripButton> _buttons = new Dictionary<TabPage, ToolStripButton>();
        private TabPage _selected;
        private HideTabsModes _hideTabsMode = HideTabsModes.HideUsingLogic;
        private VisualStyle _style = VisualStyle.IDE2005;
        private ImageList _imageList;
        private int _controlTopOffset, _controlBottomOffset, _controlLeftOffset, _controlRightOffset;

        public event SelectTabHandler SelectionChanged;

        /// <summary>Raised when the header's close button is pressed.</summary>
        public event EventHandler ClosePressed;

        public TabControl()
        {
            _pages = new TabPageCollection(this);
            _header = new ToolStrip();
            _header.GripStyle = ToolStripGripStyle.Hidden;
            _header.RenderMode = ToolStripRenderMode.System;
            _header.CanOverflow = true;
            _header.ShowItemToolTips = false;
            _closeButton = new ToolStripButton("\u00D7");
            _closeButton.Alignment = ToolStripItemAlignment.Right;
            _closeButton.ToolTipText = "Close";
            _closeButton.Visible = false;
            _closeButton.Click += delegate { OnClosePressed(EventArgs.Empty); };
            _header.Items.Add(_closeButton);
            _header.Click += delegate { OnClick(EventArgs.Empty); };
            Controls.Add(_header);
        }

        public TabPageCollection TabPages
        {
            get { return _pages; }
        }

        public TabPage SelectedTab
        {
            get { return _selected; }
            set
            {
                if (value != null && !_pages.Contains(value)) return;
                if (value == _selected) return;
                TabPage old = _selected;
                _selected = value;
                foreach (TabPage page in _pages)
                    page.ShownControl.Visible = page == _selected;
                foreach (KeyValuePair<TabPage, ToolStripButton> kv in _buttons)
                    kv.Value.Checked = kv.Key == _selected;
                PerformLayout();
                OnSelectionChanged(old, _selected);
            }
        }

        public int SelectedIndex
        {
            get { return _selected == null ? -1 : _pages.IndexOf(_selected); }
            set
            {
                if (value >= 0 && value < _pages.Count) SelectedTab = _pages[value];
                else if (value < 0) SelectedTab = null;
            }
        }

        public HideTabsModes HideTabsMode
        {
            get { return _hideTabsMode; }
            set { _hideTabsMode = value; UpdateHeaderVisible(); }
        }

        public VisualStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; foreach (TabPage p in _pages) RefreshHeader(p); }
        }

        /// <summary>Shows a close button at the right of the tab header.</summary>
        public bool ShowClose
        {
            get { return _closeButton.Visible; }
            set { _closeButton.Visible = value; }
        }

        public bool OfficeDockSides { get; set; }

        /// <summary>The header scrolls its tabs through the ToolStrip overflow when they do not fit.</summary>
        public bool ShowArrows { get; set; }

        public bool ShowDropSelect { get; set; }

        public bool ShrinkPagesToFit { get; set; }

        /// <summary>Show each page's title as its tab tooltip.</summary>
        public bool TextTips
        {
            get { return _textTips; }
            set { _textTips = value; _header.ShowItemToolTips = _textTips || _toolTips; foreach (TabPage p in _pages) RefreshHeader(p); }
        }
        private bool _textTips;

        /// <summary>Show each page's ToolTip text as its tab tooltip.</summary>
        public bool ToolTips
        {
            get { return _toolTips; }
            set { _toolTips = value; _header.ShowItemToolTips = _textTips || _toolTips; foreach (TabPage p in _pages) RefreshHeader(p); }
        }
        private bool _toolTips;

        public int ControlTopOffset { get { return _controlTopOffset; } set { _controlTopOffset = value; PerformLayout(); } }
        public int ControlBottomOffset { get { return _controlBottomOffset; } set { _controlBottomOffset = value; PerformLayout(); } }
        public int ControlLeftOffset { get { return _controlLeftOffset; } set { _controlLeftOffset = value; PerformLayout(); } }
        public int ControlRightOffset { get { return _controlRightOffset; } set { _controlRightOffset = value; PerformLayout(); } }

        protected virtual void OnSelectionChanged(TabPage oldPage, TabPage newPage)
        {
            SelectTabHandler h = SelectionChanged;
            if (h != null) h(this, oldPage, newPage);
        }

        protected virtual void OnClosePressed(EventArgs e)
        {
            EventHandler h = ClosePressed;
            if (h != null) h(this, e);
        }

        internal void PageAdded(TabPage page, int index)
        {
            page.Owner = this;
            ToolStripButton b = new ToolStripButton();
            b.Tag = page;
            b.Click += HeaderButton_Click;
            _buttons[page] = b;
            // Item 0 is the right-aligned close button; page buttons follow in page order.
            _header.Items.Insert(index + 1, b);
            RefreshHeader(page);

            Control shown = page.ShownControl;
            shown.Visible = false;
            Controls.Add(shown);
            UpdateHeaderVisible();
            if (_selected == null) SelectedTab = page;
            else PerformLayout();
        }

        internal void PageRemoved(TabPage page, int index)
        {
            ToolStripButton b;
            if (_buttons.TryGetValue(page, out b))
            {
                _buttons.Remove(page);
                _header.Items.Remove(b);
                b.Dispose();
            }
            if (page == _selected)
            {
                TabPage next = _pages.Count == 0 ? null : _pages[Math.Min(index, _pages.Count - 1)];
                TabPage old = _selected;
                _selected = null;
                Controls.Remove(page.ShownControl);
                page.Owner = null;
                if (next != null) SelectedTab = next;
                else OnSelectionChanged(old, null);
            }
            else
            {
                Controls.Remove(page.ShownControl);
                page.Owner = null;
            }
            page.ShownControl.Visible = true;
            UpdateHeaderVisible();
            PerformLayout();
        }

        internal void RefreshHeader(TabPage page)
        {
            ToolStripButton b;
            if (!_buttons.TryGetValue(page, out b)) return;
            b.Text = page.Title;
            b.Image = page.HeaderImage;
            b.DisplayStyle = b.Image != null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
            b.Checked = page == _selected;
            b.ToolTipText = _toolTips && !string.IsNullOrEmpty(page.ToolTip) ? page.ToolTip : (_textTips ? page.Title : null);
        }

        private void HeaderButton_Click(object sender, EventArgs e)
        {
            TabPage page = ((ToolStripButton)sender).Tag as TabPage;
            SelectedTab = page;
            if (page != null && page.ShownControl.CanFocus) page.ShownControl.Focus();
            OnClick(EventArgs.Empty);
        }

        private void UpdateHeaderVisible()
        {
            bool show;
            switch (_hideTabsMode)
            {
                case HideTabsModes.HideAlways: show = false; break;
                case HideTabsModes.HideUsingLogic: show = _pages.Count > 1 || _closeButton.Visible; break;
                default: show = true; break;
            }
            _header.Visible = show;
            PerformLayout();
        }

        /// <summary>Header across the top, the selected page's control in the rest (less the offsets).</summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            Rectangle r = ClientRectangle;
            int top = 0;
            if (_header.Visible)
            {
                _header.SetBounds(0, 0, r.Width, _header.PreferredSize.Height);
                top = _header.Height;
            }
            Rectangle content = new Rectangle(_controlLeftOffset, top + _controlTopOffset,
                Math.Max(0, r.Width - _controlLeftOffset - _controlRightOffset),
                Math.Max(0, r.Height - top - _controlTopOffset - _controlBottomOffset));
            if (_selected != null)
                _selected.ShownControl.Bounds = content;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            OnClick(EventArgs.Empty);
        }

        /// <summary>The pages of one TabControl, kept in tab order.</summary>
        public class TabPageCollection : IEnumerable
        {
            private readonly List<TabPage> _list = new List<TabPage>();
            private readonly TabControl _owner;

            internal TabPageCollection(TabControl owner) { _owner = owner; }

            public int Count { get { return _list.Count; } }

            public TabPage this[int index] { get { return _list[index]; } }

            /// <summary>The first page with this title, or null.</summary>
            public TabPage this[string title]
            {
                get
                {
                    foreach (TabPage p in _list)
                        if (p.Title == title) return p;
                    return null;
                }
            }

            public TabPage Add(TabPage page)
            {
                Insert(_list.Count, page);
                return page;
            }

            public void AddRange(TabPage[] pages)
            {
                foreach (TabPage p in pages) Add(p);
            }

            public void Insert(int index, TabPage page)
            {
                if (page == null) throw new ArgumentNullException("page");
                if (page.Owner != null) page.Owner.TabPages.Remove(page);
                _list.Insert(index, page);
                _owner.PageAdded(page, index);
            }

            public void Remove(TabPage page)
            {
                int ix = _list.IndexOf(page);
                if (ix >= 0) RemoveAt(ix);
            }

            public void RemoveAt(int index)
            {
                TabPage page = _list[index];
                _list.RemoveAt(index);
                _owner.PageRemoved(page, index);
            }

            public void Clear()
            {
                while (_list.Count > 0) RemoveAt(_list.Count - 1);
            }

            public bool Contains(TabPage page) { return _list.Contains(page); }

            public int IndexOf(TabPage page) { return _list.IndexOf(page); }

            /// <summary>Enumerates a copy, so a page can be removed (e.g. by closing its control) while looping.</summary>
            public IEnumerator GetEnumerator() { return _list.ToArray().GetEnumerator(); }
        }
    }
}
