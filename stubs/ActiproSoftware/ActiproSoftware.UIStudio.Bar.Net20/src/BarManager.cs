// Stand-in for the BarManager, tool bars and dock areas of the commercial ActiproSoftware UIStudio Bar library
// (ActiproSoftware.UIStudio.Bar.Net20.dll), which no package registry serves. The manager turns its MenuBar into a real
// MenuStrip and each DockableToolBar into a ToolStrip, placed in the host's top BarDockArea (or on the host itself),
// raises CommandClick with the clicked command, and handles the commands' keyboard shortcuts on the host form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.ComponentModel;

namespace ActiproSoftware.UIStudio.Bar
{
    public delegate void BarCommandLinkEventHandler(object sender, BarCommandLinkEventArgs e);

    public class BarCommandLinkEventArgs : EventArgs
    {
        public BarCommandLinkEventArgs(BarManager barManager, BarCommand command) : this(barManager, command, null) { }

        public BarCommandLinkEventArgs(BarManager barManager, BarCommand command, BarCommandLink commandLink)
        {
            BarManager = barManager;
            Command = command;
            CommandLink = commandLink;
        }

        public BarManager BarManager { get; }
        public BarCommand Command { get; }
        public BarCommandLink CommandLink { get; }
    }

    /// <summary>A menu bar or tool bar that a BarManager docks; its links become a MenuStrip or ToolStrip.</summary>
    public class DockableToolBar
    {
        private bool active = true;

        public DockableToolBar(string key)
        {
            Key = key;
            Text = key;
            CommandLinks.Changed += (s, e) => Manager?.RebuildBar(this);
        }

        public string Key { get; set; }
        public string Text { get; set; }
        public BarCommandLinkCollection CommandLinks { get; } = new BarCommandLinkCollection();
        /// <summary>The links a reset would restore; the stand-in keeps them but shows CommandLinks.</summary>
        public BarCommandLinkCollection DefaultCommandLinks { get; } = new BarCommandLinkCollection();
        public int DockedRow { get; set; }
        public int DockedColumn { get; set; }
        public DockStyle DockStyle { get; set; } = DockStyle.Top;
        public bool RequiresFullRow { get; set; }
        public DefaultableBoolean HasOptionsButton { get; set; }
        public DefaultableBoolean CanClose { get; set; }
        public DefaultableBoolean CanDrag { get; set; }
        public DefaultableBoolean CanFloat { get; set; }
        public DefaultableBoolean CanDockHostTop { get; set; }
        public DefaultableBoolean CanDockHostBottom { get; set; }
        public DefaultableBoolean CanDockHostLeft { get; set; }
        public DefaultableBoolean CanDockHostRight { get; set; }
        public DefaultableBoolean CanCustomize { get; set; }
        public object Tag { get; set; }

        /// <summary>An inactive bar is not shown.</summary>
        public bool Active
        {
            get { return active; }
            set { active = value; if (Strip != null) Strip.Visible = value; }
        }

        public BarManager BarManager => Manager;

        internal BarManager Manager { get; set; }
        internal ToolStrip Strip { get; set; }
        internal virtual bool IsMenuBar => false;

        public override string ToString() => Key;
    }

    public class MenuBar : DockableToolBar
    {
        public MenuBar(string key) : base(key)
        {
            RequiresFullRow = true;
        }

        internal override bool IsMenuBar => true;
    }

    public class DockableToolBarCollection : IEnumerable<DockableToolBar>, IEnumerable
    {
        private readonly List<DockableToolBar> items = new List<DockableToolBar>();
        private readonly BarManager owner;

        internal DockableToolBarCollection(BarManager owner) { this.owner = owner; }

        public int Count => items.Count;
        public DockableToolBar this[int index] => items[index];

        public DockableToolBar this[string key]
        {
            get
            {
                foreach (var b in items)
                    if (string.Equals(b.Key, key, StringComparison.OrdinalIgnoreCase))
                        return b;
                return null;
            }
        }

        public void Add(DockableToolBar bar)
        {
            if (items.Contains(bar)) return;
            bar.Manager = owner;
            items.Add(bar);
            owner.RebuildBar(bar);
        }

        public void AddRange(DockableToolBar[] bars)
        {
            foreach (var b in bars) Add(b);
        }

        public void Remove(DockableToolBar bar)
        {
            if (!items.Remove(bar)) return;
            owner.RemoveStrip(bar);
            bar.Manager = null;
        }

        public bool Contains(string key) => this[key] != null;

        public IEnumerator<DockableToolBar> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    internal class BarStrip : ToolStrip
    {
        internal BarManager Manager;

        // Mono scales a tool strip with its form's auto-scaling and then clips its items; bars keep their own size.
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) { }

        // Mono's ToolStrip leaves an item that comes back from the overflow at its overflow-menu bounds until the
        // next layout (its label then overlaps the first one): each layout runs twice.
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            base.OnLayout(e);
        }
    }

    internal class BarMenuStrip : MenuStrip
    {
        internal BarManager Manager;

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) { }
    }

    public class BarManager : Component, ISupportInitialize, IBarLinkOwner
    {
        private Control hostContainerControl;
        private bool initializing;
        private BarRenderer renderer;
        private Form keyForm;
        private readonly List<BarDockArea> dockAreas = new List<BarDockArea>();

        public BarManager()
        {
            Commands = new BarCommandCollection(this);
            DockableToolBars = new DockableToolBarCollection(this);
        }

        public BarManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public BarManager(Control hostContainerControl) : this()
        {
            HostContainerControl = hostContainerControl;
        }

        public event BarCommandLinkEventHandler CommandClick;

        public BarCommandCollection Commands { get; }
        public DockableToolBarCollection DockableToolBars { get; }
        public ImageList ImageList { get; set; }
        public bool CustomizeEnabled { get; set; }

        /// <summary>The first MenuBar among the dockable tool bars.</summary>
        public MenuBar MenuBar
        {
            get
            {
                foreach (var b in DockableToolBars)
                    if (b is MenuBar m) return m;
                return null;
            }
        }

        public BarRenderer Renderer
        {
            get { return renderer ?? (renderer = new Office2003BarRenderer()); }
            set { renderer = value; ApplyRendererToAll(); }
        }

        /// <summary>The form or control the bars are docked in.</summary>
        public Control HostContainerControl
        {
            get { return hostContainerControl; }
            set
            {
                if (hostContainerControl == value) return;
                hostContainerControl = value;
                if (value != null)
                {
                    value.HandleCreated += (s, e) => HookKeyboard();
                    value.ParentChanged += (s, e) => HookKeyboard();
                }
                RebuildAll();
            }
        }

        public void BeginInit() { initializing = true; }

        public void EndInit()
        {
            initializing = false;
            RebuildAll();
        }

        /// <summary>Raises CommandClick for a command, as a click on one of its links would.</summary>
        public void RaiseCommand(BarCommand command)
        {
            if (command == null) return;
            command.ApplyClickCheck();
            OnCommandClick(new BarCommandLinkEventArgs(this, command));
        }

        protected virtual void OnCommandClick(BarCommandLinkEventArgs e) => CommandClick?.Invoke(this, e);

        void IBarLinkOwner.OnLinkClick(BarCommandLink link)
        {
            OnCommandClick(new BarCommandLinkEventArgs(this, link.CommandCore, link));
        }

        /// <summary>Drops the links to a command from every bar and submenu of this manager.</summary>
        internal void RemoveLinksOf(BarCommand command)
        {
            foreach (var bar in DockableToolBars)
            {
                RemoveLinksOf(bar.CommandLinks, command);
                RemoveLinksOf(bar.DefaultCommandLinks, command);
            }
            foreach (var other in Commands)
                if (other is BarPopupButtonCommand popup)
                    RemoveLinksOf(popup.DefaultCommandLinks, command);
        }

        private static void RemoveLinksOf(BarCommandLinkCollection links, BarCommand command)
        {
            foreach (var link in new List<BarCommandLink>(links))
            {
                if (link.CommandCore == command)
                {
                    links.Remove(link);
                    link.Dispose();
                }
                else if (link is BarPopupButtonLink popupLink)
                    RemoveLinksOf(popupLink.CommandLinks, command);
            }
        }

        internal void RegisterDockArea(BarDockArea area)
        {
            if (!dockAreas.Contains(area)) dockAreas.Add(area);
            RebuildAll();
        }

        internal void UnregisterDockArea(BarDockArea area) => dockAreas.Remove(area);

        /// <summary>The dock area of the bar's side that sits in the host (an area never added to a form is passed over).</summary>
        private Control ContainerFor(DockableToolBar bar)
        {
            foreach (var a in dockAreas)
                if (a.Dock == bar.DockStyle && !a.IsDisposed && a.Parent == hostContainerControl) return a;
            foreach (var a in dockAreas)
                if (a.Dock == bar.DockStyle && !a.IsDisposed && a.Parent != null) return a;
            return hostContainerControl;
        }

        internal void RebuildAll()
        {
            if (initializing || hostContainerControl == null) return;
            foreach (var bar in DockableToolBars)
                BuildStrip(bar);
            ArrangeStrips();
            HookKeyboard();
        }

        internal void RebuildBar(DockableToolBar bar)
        {
            if (initializing || hostContainerControl == null) return;
            BuildStrip(bar);
            ArrangeStrips();
        }

        internal void RemoveStrip(DockableToolBar bar)
        {
            if (bar.Strip == null) return;
            var parent = bar.Strip.Parent;
            bar.Strip.Parent?.Controls.Remove(bar.Strip);
            bar.Strip.Dispose();
            bar.Strip = null;
            (parent as BarDockArea)?.UpdateExtent();
        }

        private void BuildStrip(DockableToolBar bar)
        {
            ToolStrip strip = bar.Strip;
            if (strip == null || strip.IsDisposed)
            {
                if (bar.IsMenuBar)
                    strip = new BarMenuStrip { Manager = this };
                else
                    strip = new BarStrip { Manager = this, GripStyle = ToolStripGripStyle.Hidden };
                strip.Name = bar.Key;
                strip.Text = bar.Text;
                strip.Dock = bar.DockStyle;
                strip.Stretch = true;
                strip.CanOverflow = true;
                bar.Strip = strip;
            }
            else
            {
                var old = new List<ToolStripItem>();
                foreach (ToolStripItem i in strip.Items) old.Add(i);
                strip.Items.Clear();
                foreach (var i in old) i.Dispose();
            }
            BarLinkBuilder.AddLinks(strip.Items, bar.CommandLinks, this, this, bar.IsMenuBar);
            strip.Visible = bar.Active;
            ApplyRenderer(strip);
            var container = ContainerFor(bar);
            if (strip.Parent != container)
            {
                strip.Parent?.Controls.Remove(strip);
                container.Controls.Add(strip);
            }
            // The host form's own menu bar is its main menu (Alt and mnemonics go to it).
            if (bar.IsMenuBar && hostContainerControl is Form form && form.MainMenuStrip == null)
                form.MainMenuStrip = (MenuStrip)strip;
        }

        /// <summary>Orders the strips: menu bar on top, then tool bars by DockedRow and DockedColumn.</summary>
        private void ArrangeStrips()
        {
            var bars = new List<DockableToolBar>();
            foreach (var b in DockableToolBars)
                if (b.Strip != null) bars.Add(b);
            bars.Sort((a, b) =>
            {
                if (a.IsMenuBar != b.IsMenuBar) return a.IsMenuBar ? -1 : 1;
                int c = a.DockedRow.CompareTo(b.DockedRow);
                return c != 0 ? c : a.DockedColumn.CompareTo(b.DockedColumn);
            });
            // A docked control that comes last in z-order is laid out first, i.e. nearest the edge:
            // sending the bars to the back from the innermost to the outermost puts the menu bar at the edge.
            for (int i = bars.Count - 1; i >= 0; i--)
                bars[i].Strip.SendToBack();
            foreach (var a in dockAreas)
                a.UpdateExtent();
        }

        private void ApplyRendererToAll()
        {
            foreach (var b in DockableToolBars)
                if (b.Strip != null) ApplyRenderer(b.Strip);
            foreach (var a in dockAreas)
                a.Invalidate();
        }

        internal void ApplyRenderer(ToolStrip strip)
        {
            var r = Renderer;
            strip.Renderer = new BarToolStripRenderer(r);
            if (r.BarDefaultFont != null) strip.Font = r.BarDefaultFont;
        }

        internal Color DockAreaBackColor => BarRenderer.ColorOf(Renderer.DockAreaBackgroundFill, SystemColors.Control);

        /// <summary>The managers with a keyboard hook, so a form's own manager can defer to one hosted in the focused control.</summary>
        private static readonly List<BarManager> keyManagers = new List<BarManager>();

        private bool HasShortcut(Keys pressed)
        {
            foreach (var command in Commands)
                foreach (var sc in command.KeyboardShortcuts)
                    if (sc.Key == pressed) return true;
            return false;
        }

        private void HookKeyboard()
        {
            var form = hostContainerControl?.FindForm();
            if (form == null || form == keyForm) return;
            if (keyForm != null) keyForm.KeyDown -= Form_KeyDown;
            keyForm = form;
            form.KeyPreview = true;
            form.KeyDown += Form_KeyDown;
            if (!keyManagers.Contains(this)) keyManagers.Add(this);
        }

        private Keys pendingChord = Keys.None;

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled || hostContainerControl == null || hostContainerControl.IsDisposed) return;
            // A manager hosted in a user control only answers keys typed inside that control.
            if (!(hostContainerControl is Form) && !hostContainerControl.ContainsFocus) return;
            Keys pressed = e.KeyData;
            if (hostContainerControl is Form)
            {
                foreach (var other in keyManagers)
                    if (other != this && other.keyForm == keyForm && other.hostContainerControl != null
                        && other.hostContainerControl.ContainsFocus && other.HasShortcut(pressed))
                        return;
            }
            Control focused = FindFocused(keyForm);
            bool textFocused = focused is TextBoxBase || focused is ComboBox;
            foreach (var command in Commands)
            {
                foreach (var sc in command.KeyboardShortcuts)
                {
                    if (sc.Key != pressed) continue;
                    if (sc.ChordKey != Keys.None && sc.ChordKey != pendingChord) continue;
                    if (!sc.ProcessWhenTextControlFocused && textFocused) continue;
                    if (sc.ControlType != null && (focused == null || !sc.ControlType.IsInstanceOfType(focused))) continue;
                    if (!command.Enabled) return;
                    pendingChord = Keys.None;
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    RaiseCommand(command);
                    return;
                }
            }
            // Remember a key that starts a chord.
            pendingChord = Keys.None;
            foreach (var command in Commands)
                foreach (var sc in command.KeyboardShortcuts)
                    if (sc.ChordKey != Keys.None && sc.ChordKey == pressed)
                    {
                        pendingChord = pressed;
                        e.Handled = true;
                        return;
                    }
        }

        private static Control FindFocused(Control root)
        {
            Control c = root;
            while (c is ContainerControl cc && cc.ActiveControl != null && cc.ActiveControl != c)
                c = cc.ActiveControl;
            return c;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) keyManagers.Remove(this);
            if (disposing && keyForm != null)
            {
                keyForm.KeyDown -= Form_KeyDown;
                keyForm = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>An edge area of the host in which the manager docks its bars; sized to the bars it holds.</summary>
    public class BarDockArea : Control
    {
        private BarManager barManager;

        public BarDockArea()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public BarManager BarManager
        {
            get { return barManager; }
            set
            {
                if (barManager == value) return;
                barManager?.UnregisterDockArea(this);
                barManager = value;
                barManager?.RegisterDockArea(this);
            }
        }

        /// <summary>Sets the height (top/bottom) or width (left/right) to the sum of the visible bars.</summary>
        internal void UpdateExtent()
        {
            int extent = 0;
            foreach (Control c in Controls)
            {
                if (!c.Visible && c.IsHandleCreated) continue;
                var pref = c.GetPreferredSize(Size.Empty);
                extent += (Dock == DockStyle.Left || Dock == DockStyle.Right) ? pref.Width : pref.Height;
            }
            if (Dock == DockStyle.Left || Dock == DockStyle.Right)
                Width = extent;
            else
                Height = extent;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.VisibleChanged += (s, a) => UpdateExtent();
            UpdateExtent();
        }

        /// <summary>A form's auto-scaling leaves the area at the extent of its bars, as the bars themselves are not scaled.</summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            UpdateExtent();
        }

        /// <summary>An area put into (or taken out of) the host after the bars were built makes the manager place them again.</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            barManager?.RebuildAll();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            using (var b = new SolidBrush(barManager != null ? barManager.DockAreaBackColor : SystemColors.Control))
                pevent.Graphics.FillRectangle(b, ClientRectangle);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) barManager?.UnregisterDockArea(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>A standalone tool bar control (no manager): its links become a ToolStrip filling it.</summary>
    public class ToolBar : Control, IBarLinkOwner
    {
        private readonly BarStrip strip;
        private BarRenderer renderer;

        public ToolBar()
        {
            strip = new BarStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, CanOverflow = true };
            Controls.Add(strip);
            Height = strip.PreferredSize.Height;
            CommandLinks.Changed += (s, e) => Rebuild();
            Renderer = new Office2003BarRenderer();
        }

        public event BarCommandLinkEventHandler CommandClick;

        public BarCommandLinkCollection CommandLinks { get; } = new BarCommandLinkCollection();
        public BarCommandLinkCollection DefaultCommandLinks { get; } = new BarCommandLinkCollection();
        public BarManager BarManager { get; set; }
        public DefaultableBoolean HasOptionsButton { get; set; }

        public BarRenderer Renderer
        {
            get { return renderer; }
            set
            {
                renderer = value ?? new Office2003BarRenderer();
                strip.Renderer = new BarToolStripRenderer(renderer);
                if (renderer.BarDefaultFont != null) strip.Font = renderer.BarDefaultFont;
            }
        }

        private void Rebuild()
        {
            var old = new List<ToolStripItem>();
            foreach (ToolStripItem i in strip.Items) old.Add(i);
            strip.Items.Clear();
            foreach (var i in old) i.Dispose();
            BarLinkBuilder.AddLinks(strip.Items, CommandLinks, BarManager, this, false);
            Height = Math.Max(strip.PreferredSize.Height, 23);
        }

        void IBarLinkOwner.OnLinkClick(BarCommandLink link)
        {
            var e = new BarCommandLinkEventArgs(BarManager, link.CommandCore, link);
            CommandClick?.Invoke(this, e);
        }
    }
}
