// Stand-in for Crownwood.DotNetMagic.Docking.DockingManager and Content of the commercial
// DotNetMagic library (not served by any registry). A real WinForms docking host: each shown
// content is placed in a docked zone (left by default) with a caption, a close button and a
// splitter; several contents on one side share the zone as tabs. The zones are inserted between
// the outer control and the inner (fill) control, and the layout (side, size, visibility per
// content title) is saved to / loaded from the XML file the program names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Docking
{
    public enum State
    {
        DockLeft,
        DockRight,
        DockTop,
        DockBottom
    }

    /// <summary>A control the docking manager can show in a docked window.</summary>
    public class Content
    {
        private readonly DockingManager _manager;

        internal Content(DockingManager manager, Control control, string title, ImageList imageList, int imageIndex)
        {
            _manager = manager;
            Control = control;
            Title = title;
            ImageList = imageList;
            ImageIndex = imageIndex;
            CloseButton = true;
            DisplaySize = new Size(150, 150);
            AutoHideSize = new Size(150, 150);
            DockState = State.DockLeft;
        }

        public Control Control { get; private set; }
        public string Title { get; set; }
        public ImageList ImageList { get; set; }
        public int ImageIndex { get; set; }
        public bool CloseButton { get; set; }
        public Size DisplaySize { get; set; }
        public Size AutoHideSize { get; set; }
        public State DockState { get; set; }

        public bool Visible
        {
            get { return _manager.IsShown(this); }
        }
    }

    public class ContentCollection : IEnumerable
    {
        private readonly List<Content> _list = new List<Content>();
        private readonly DockingManager _manager;

        internal ContentCollection(DockingManager manager) { _manager = manager; }

        public int Count { get { return _list.Count; } }

        public Content this[int index] { get { return _list[index]; } }

        /// <summary>The content with this title, or null.</summary>
        public Content this[string title]
        {
            get
            {
                foreach (Content c in _list)
                    if (c.Title == title) return c;
                return null;
            }
        }

        public Content Add(Control control, string title, ImageList imageList, int imageIndex)
        {
            Content c = new Content(_manager, control, title, imageList, imageIndex);
            _list.Add(c);
            return c;
        }

        public Content Add(Control control, string title)
        {
            return Add(control, title, null, -1);
        }

        public void Remove(Content c)
        {
            _manager.HideContent(c);
            _list.Remove(c);
        }

        public bool Contains(Content c) { return _list.Contains(c); }

        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    public class DockingManager
    {
        private readonly ContainerControl _container;
        private readonly ContentCollection _contents;
        private readonly Dictionary<State, Zone> _zones = new Dictionary<State, Zone>();
        private Control _innerControl;
        private Control _outerControl;

        public DockingManager(ContainerControl container, VisualStyle style)
        {
            _container = container;
            Style = style;
            AutoResize = true;
            _contents = new ContentCollection(this);
        }

        public ContentCollection Contents { get { return _contents; } }

        public VisualStyle Style { get; set; }

        public bool AutoResize { get; set; }

        /// <summary>The control docked windows arrange around (it keeps the middle).</summary>
        public Control InnerControl
        {
            get { return _innerControl; }
            set { _innerControl = value; Arrange(); }
        }

        /// <summary>The control docked windows stay inside of.</summary>
        public Control OuterControl
        {
            get { return _outerControl; }
            set { _outerControl = value; Arrange(); }
        }

        public event EventHandler ContentHidden;

        public void ShowAllContents()
        {
            foreach (Content c in _contents) ShowContent(c);
        }

        public void HideAllContents()
        {
            foreach (Content c in _contents) HideContent(c);
        }

        public void ShowContent(Content c)
        {
            if (c == null || !_contents.Contains(c)) return;
            Zone zone = ZoneFor(c.DockState);
            zone.Add(c);
            zone.Select(c);
            Arrange();
        }

        public void HideContent(Content c)
        {
            if (c == null) return;
            foreach (Zone z in _zones.Values)
            {
                if (z.Remove(c))
                {
                    EventHandler h = ContentHidden;
                    if (h != null) h(c, EventArgs.Empty);
                }
            }
            Arrange();
        }

        internal bool IsShown(Content c)
        {
            foreach (Zone z in _zones.Values)
                if (z.Holds(c)) return true;
            return false;
        }

        /// <summary>Writes side, size and visibility of every content, keyed by title.</summary>
        public void SaveConfigToFile(string filename)
        {
            XmlWriterSettings s = new XmlWriterSettings();
            s.Indent = true;
            using (XmlWriter w = XmlWriter.Create(filename, s))
            {
                w.WriteStartElement("DockingConfig");
                foreach (Content c in _contents)
                {
                    Zone zone;
                    int extent = _zones.TryGetValue(c.DockState, out zone) && zone.Holds(c) ? zone.Extent : -1;
                    if (extent > 0)
                    {
                        if (c.DockState == State.DockLeft || c.DockState == State.DockRight)
                            c.DisplaySize = new Size(extent, c.DisplaySize.Height);
                        else
                            c.DisplaySize = new Size(c.DisplaySize.Width, extent);
                    }
                    w.WriteStartElement("Content");
                    w.WriteAttributeString("Title", c.Title);
                    w.WriteAttributeString("State", c.DockState.ToString());
                    w.WriteAttributeString("Visible", IsShown(c) ? "True" : "False");
                    w.WriteAttributeString("Width", c.DisplaySize.Width.ToString());
                    w.WriteAttributeString("Height", c.DisplaySize.Height.ToString());
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }

        /// <summary>Applies a layout saved by SaveConfigToFile to the contents that exist now.</summary>
        public void LoadConfigFromFile(string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "DockingConfig")
                throw new ArgumentException("Not a docking configuration file", "filename");
            foreach (XmlElement e in root.SelectNodes("Content"))
            {
                Content c = _contents[e.GetAttribute("Title")];
                if (c == null) continue;
                HideContent(c);
                c.DockState = (State)Enum.Parse(typeof(State), e.GetAttribute("State"));
                c.DisplaySize = new Size(int.Parse(e.GetAttribute("Width")), int.Parse(e.GetAttribute("Height")));
                if (e.GetAttribute("Visible") == "True") ShowContent(c);
            }
            foreach (Zone z in _zones.Values) z.ApplySize();
            Arrange();
        }

        private Zone ZoneFor(State state)
        {
            Zone z;
            if (!_zones.TryGetValue(state, out z))
            {
                z = new Zone(this, state);
                _zones[state] = z;
            }
            return z;
        }

        /// <summary>
        /// Puts the zones in the container's z-order so that they dock after the outer control
        /// (and every other edge control) and before the inner control, which is docked last.
        /// </summary>
        private void Arrange()
        {
            Control.ControlCollection controls = _container.Controls;
            foreach (Zone z in _zones.Values)
            {
                bool used = z.Count > 0;
                if (used && z.Panel.Parent != _container)
                {
                    z.ApplySize();
                    controls.Add(z.Panel);
                    controls.Add(z.Splitter);
                }
                else if (!used && z.Panel.Parent == _container)
                {
                    controls.Remove(z.Splitter);
                    controls.Remove(z.Panel);
                }
            }
            int ix = 0;
            if (_innerControl != null && _innerControl.Parent == _container)
                controls.SetChildIndex(_innerControl, ix++);
            foreach (Zone z in _zones.Values)
            {
                if (z.Panel.Parent != _container) continue;
                controls.SetChildIndex(z.Splitter, ix++);
                controls.SetChildIndex(z.Panel, ix++);
            }
            if (_outerControl != null && _outerControl.Parent == _container && controls.GetChildIndex(_outerControl) < ix)
                controls.SetChildIndex(_outerControl, ix);
            _container.PerformLayout();
        }

        /// <summary>One docked side: caption with close button over the contents (tabbed when several).</summary>
        private class Zone
        {
            private readonly DockingManager _manager;
            private readonly State _state;
            private readonly List<Content> _shown = new List<Content>();
            private readonly ToolStripLabel _caption;
            private readonly ToolStripButton _close;
            private readonly Panel _body;
            private readonly ToolStrip _tabs;
            private Content _selected;

            public readonly Panel Panel;
            public readonly Splitter Splitter;

            public Zone(DockingManager manager, State state)
            {
                _manager = manager;
                _state = state;
                Panel = new Panel();
                Splitter = new Splitter();
                DockStyle dock = state == State.DockLeft ? DockStyle.Left : state == State.DockRight ? DockStyle.Right
                    : state == State.DockTop ? DockStyle.Top : DockStyle.Bottom;
                Panel.Dock = dock;
                Splitter.Dock = dock;

                _body = new Panel();
                _body.Dock = DockStyle.Fill;
                // One button per content along the bottom, as tabs.
                _tabs = new ToolStrip();
                _tabs.Dock = DockStyle.Bottom;
                _tabs.GripStyle = ToolStripGripStyle.Hidden;
                _tabs.RenderMode = ToolStripRenderMode.System;
                _tabs.LayoutStyle = ToolStripLayoutStyle.Flow;

                // Caption bar: the content's title and, at the right, its close button.
                ToolStrip top = new ToolStrip();
                top.Dock = DockStyle.Top;
                top.GripStyle = ToolStripGripStyle.Hidden;
                top.RenderMode = ToolStripRenderMode.System;
                top.BackColor = SystemColors.ActiveCaption;
                _caption = new ToolStripLabel();
                _caption.ForeColor = SystemColors.ActiveCaptionText;
                _close = new ToolStripButton("x");
                _close.Alignment = ToolStripItemAlignment.Right;
                _close.ForeColor = SystemColors.ActiveCaptionText;
                _close.ToolTipText = "Close";
                _close.Click += delegate { if (_selected != null) _manager.HideContent(_selected); };
                top.Items.Add(_caption);
                top.Items.Add(_close);

                Panel.Controls.Add(_body);
                Panel.Controls.Add(_tabs);
                Panel.Controls.Add(top);
            }

            public int Count { get { return _shown.Count; } }

            public int Extent
            {
                get { return _state == State.DockLeft || _state == State.DockRight ? Panel.Width : Panel.Height; }
            }

            public bool Holds(Content c) { return _shown.Contains(c); }

            public void Add(Content c)
            {
                if (_shown.Contains(c)) return;
                _shown.Add(c);
                c.Control.Dock = DockStyle.Fill;
                c.Control.Visible = false;
                _body.Controls.Add(c.Control);
                ToolStripButton tab = new ToolStripButton(c.Title);
                tab.Tag = c;
                tab.Click += delegate { Select(c); };
                _tabs.Items.Add(tab);
                _tabs.Visible = _shown.Count > 1;
                if (_shown.Count == 1) ApplySize();
            }

            public bool Remove(Content c)
            {
                int ix = _shown.IndexOf(c);
                if (ix < 0) return false;
                _shown.RemoveAt(ix);
                _body.Controls.Remove(c.Control);
                _tabs.Items.RemoveAt(ix);
                _tabs.Visible = _shown.Count > 1;
                if (_selected == c)
                {
                    _selected = null;
                    if (_shown.Count > 0) Select(_shown[Math.Min(ix, _shown.Count - 1)]);
                }
                return true;
            }

            public void Select(Content c)
            {
                if (!_shown.Contains(c)) return;
                _selected = c;
                foreach (Content s in _shown) s.Control.Visible = s == c;
                _caption.Text = c.Title;
                _close.Visible = c.CloseButton;
                foreach (ToolStripItem item in _tabs.Items)
                    ((ToolStripButton)item).Checked = item.Tag == c;
            }

            /// <summary>Sizes the zone from its first content's DisplaySize.</summary>
            public void ApplySize()
            {
                if (_shown.Count == 0) return;
                Size s = _shown[0].DisplaySize;
                if (_state == State.DockLeft || _state == State.DockRight) Panel.Width = s.Width;
                else Panel.Height = s.Height;
            }
        }
    }
}
