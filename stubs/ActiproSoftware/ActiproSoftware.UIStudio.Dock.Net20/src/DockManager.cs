// Stand-in for the dock manager of the commercial ActiproSoftware UIStudio Dock library (ActiproSoftware.UIStudio.Dock.Net20.dll),
// which no package registry serves. The DockManager really hosts its windows in the host form: tool windows sit in
// edge containers (with a title bar, tabs when several share a side, and a splitter), document windows are keyed tabs
// of a tabbed document area; activation and close raise events, and the tool window layout (side, size, hidden) is
// saved to and loaded from the XML file the program names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ActiproSoftware.ComponentModel;
using ActiproSoftware.Drawing;
using ActiproSoftware.UIStudio.TabStrip;

namespace ActiproSoftware.UIStudio.Dock
{
    public enum DocumentMdiStyle
    {
        Standard,
        Tabbed,
        MdiTabGroup,
    }

    public enum DockOperationType
    {
        LeftOuter,
        RightOuter,
        TopOuter,
        BottomOuter,
        LeftInner,
        RightInner,
        TopInner,
        BottomInner,
    }

    public delegate void TabbedMdiWindowEventHandler(object sender, TabbedMdiWindowEventArgs e);

    public class TabbedMdiWindowEventArgs : EventArgs
    {
        public TabbedMdiWindowEventArgs(TabbedMdiWindow window) { TabbedMdiWindow = window; }
        public TabbedMdiWindow TabbedMdiWindow { get; }
    }

    public delegate void TabbedMdiWindowCancelEventHandler(object sender, TabbedMdiWindowCancelEventArgs e);

    public class TabbedMdiWindowCancelEventArgs : CancelEventArgs
    {
        public TabbedMdiWindowCancelEventArgs(TabbedMdiWindow window) { TabbedMdiWindow = window; }
        public TabbedMdiWindow TabbedMdiWindow { get; }
    }

    /// <summary>Base of tool and document windows: a panel holding the program's control.</summary>
    public abstract class TabbedMdiWindow : Panel
    {
        private string title;
        private DockManager dockManager;

        protected TabbedMdiWindow()
        {
            Dock = DockStyle.Fill;
        }

        protected TabbedMdiWindow(DockManager dockManager, string key, string title, int imageIndex, Control control) : this()
        {
            Key = key;
            Name = key;
            this.title = title;
            base.Text = title;
            ImageIndex = imageIndex;
            if (control != null)
            {
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
            }
            DockManager = dockManager;
        }

        public event TabbedMdiWindowEventHandler Activated;
        public event TabbedMdiWindowCancelEventHandler Closing;
        public event TabbedMdiWindowEventHandler Closed;

        public string Key { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Image Image { get; set; }
        public DefaultableBoolean CanClose { get; set; }
        public DefaultableBoolean CanFloat { get; set; }
        public DefaultableBoolean CanDrag { get; set; }
        public string ToolTipText { get; set; }

        public DockManager DockManager
        {
            get { return dockManager; }
            set
            {
                if (dockManager == value) return;
                dockManager?.Unregister(this);
                dockManager = value;
                dockManager?.Register(this);
            }
        }

        /// <summary>The text on the tab / title bar.</summary>
        public string Title
        {
            get { return title ?? base.Text; }
            set { title = value; base.Text = value; dockManager?.UpdateTitle(this); }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; if (title == null || title != value) { title = value; dockManager?.UpdateTitle(this); } }
        }

        public string TabText { get { return Title; } set { Title = value; } }

        /// <summary>Shows and selects the window and gives it focus.</summary>
        public void Activate() => Activate(true);

        public void Activate(bool focus)
        {
            dockManager?.ActivateWindow(this, focus);
        }

        /// <summary>Closes the window unless a Closing handler cancels; a tool window is hidden, a document removed.</summary>
        public bool Close()
        {
            var e = new TabbedMdiWindowCancelEventArgs(this);
            Closing?.Invoke(this, e);
            if (e.Cancel) return false;
            dockManager?.CloseWindow(this);
            OnClosed();
            return true;
        }

        internal void OnActivated() => Activated?.Invoke(this, new TabbedMdiWindowEventArgs(this));
        internal void OnClosed() => Closed?.Invoke(this, new TabbedMdiWindowEventArgs(this));

        internal bool EffectiveCanClose(bool managerDefault) => DefaultableBooleanHelper.Resolve(CanClose, managerDefault);

        protected override void Dispose(bool disposing)
        {
            if (disposing && dockManager != null)
            {
                var dm = dockManager;
                dockManager = null;
                dm.Unregister(this);
            }
            base.Dispose(disposing);
        }

        public override string ToString() => Key;
    }

    /// <summary>A window of the tabbed document area.</summary>
    public class DocumentWindow : TabbedMdiWindow
    {
        public DocumentWindow() { }

        public DocumentWindow(DockManager dockManager, string key, string title, int imageIndex, Control control)
            : base(dockManager, key, title, imageIndex, control) { }

        public bool Modified { get; set; }
        public string FileName { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>A tool window docked at an edge of the host.</summary>
    public class ToolWindow : TabbedMdiWindow
    {
        private string titleBarText;

        public ToolWindow() { }

        public ToolWindow(DockManager dockManager, string key, string title, int imageIndex, Control control)
            : base(dockManager, key, title, imageIndex, control) { }

        public Size DockedSize { get; set; } = new Size(250, 200);
        public DockStyle DockedSide { get; internal set; } = DockStyle.Left;

        /// <summary>The text of the title bar (the tab keeps Title).</summary>
        public string TitleBarText
        {
            get { return titleBarText ?? Title; }
            set { titleBarText = value; DockManager?.UpdateTitle(this); }
        }

        /// <summary>True while the window is shown (not closed/hidden).</summary>
        public bool IsOpen => HostContainer != null && HostContainer.Windows.Contains(this);

        internal ToolWindowContainer HostContainer { get; set; }

        /// <summary>Docks the window at an edge of the manager's host.</summary>
        public void DockTo(DockManager dockManager, DockOperationType operation)
        {
            if (DockManager != dockManager) DockManager = dockManager;
            dockManager?.DockToolWindow(this, SideOf(operation), true);
        }

        public void Open() => DockManager?.DockToolWindow(this, DockedSide, false);

        internal static DockStyle SideOf(DockOperationType op)
        {
            switch (op)
            {
                case DockOperationType.RightOuter:
                case DockOperationType.RightInner: return DockStyle.Right;
                case DockOperationType.TopOuter:
                case DockOperationType.TopInner: return DockStyle.Top;
                case DockOperationType.BottomOuter:
                case DockOperationType.BottomInner: return DockStyle.Bottom;
                default: return DockStyle.Left;
            }
        }
    }

    /// <summary>Keyed list of windows; the indexer gives null for a key it does not hold.</summary>
    public class TabbedMdiWindowCollection<T> : IEnumerable<T>, IEnumerable where T : TabbedMdiWindow
    {
        private readonly List<T> items = new List<T>();

        public int Count => items.Count;
        public T this[int index] => items[index];

        public T this[string key]
        {
            get
            {
                foreach (var w in items)
                    if (string.Equals(w.Key, key, StringComparison.OrdinalIgnoreCase))
                        return w;
                return null;
            }
        }

        public bool Contains(string key) => this[key] != null;
        public bool Contains(T window) => items.Contains(window);
        internal void Add(T w) { if (!items.Contains(w)) items.Add(w); }
        internal void Remove(T w) => items.Remove(w);
        public T[] ToArray() => items.ToArray();

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class DocumentWindowCollection : TabbedMdiWindowCollection<DocumentWindow> { }
    public class ToolWindowCollection : TabbedMdiWindowCollection<ToolWindow> { }
    public class TabbedMdiWindowList : TabbedMdiWindowCollection<TabbedMdiWindow> { }

    public class DockManager : Component, ISupportInitialize
    {
        private Control hostContainerControl;
        private bool initializing;
        private TabControl documentTabs;
        private readonly Dictionary<DockStyle, ToolWindowContainer> sideContainers = new Dictionary<DockStyle, ToolWindowContainer>();
        private readonly Dictionary<string, LayoutEntry> pendingLayout = new Dictionary<string, LayoutEntry>(StringComparer.OrdinalIgnoreCase);
        private DockRenderer dockRenderer;

        private class LayoutEntry
        {
            public DockStyle Side;
            public int Size;
            public bool Hidden;
        }

        public DockManager() { }

        public DockManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event TabbedMdiWindowEventHandler WindowActivated;
        public event TabbedMdiWindowEventHandler WindowClosed;
        public event EventHandler SelectedDocumentChanged;

        public DocumentWindowCollection DocumentWindows { get; } = new DocumentWindowCollection();
        public ToolWindowCollection ToolWindows { get; } = new ToolWindowCollection();

        /// <summary>The document windows now open in the tabbed area.</summary>
        public TabbedMdiWindowList ActiveDocuments { get; } = new TabbedMdiWindowList();

        public DocumentMdiStyle DocumentMdiStyle { get; set; } = DocumentMdiStyle.Tabbed;
        private bool toolWindowsCanClose = true;

        public bool ToolWindowsCanClose
        {
            get { return toolWindowsCanClose; }
            set
            {
                toolWindowsCanClose = value;
                foreach (var tool in ToolWindows) tool.HostContainer?.RefreshTitles();
            }
        }
        public bool DocumentWindowsCanClose { get; set; } = true;
        public ImageList ImageList { get; set; }
        public TabStripRenderer TabbedMdiContainerTabStripRenderer { get; set; }
        public TabStripRenderer ToolWindowContainerTabStripRenderer { get; set; }

        public DockRenderer DockRenderer
        {
            get { return dockRenderer ?? (dockRenderer = new VisualStudio2005DockRenderer()); }
            set
            {
                dockRenderer = value;
                foreach (var tool in ToolWindows) tool.HostContainer?.RefreshTitles();
            }
        }

        /// <summary>The form or control the windows are docked in. Windows created before it is set are placed when it is.</summary>
        public Control HostContainerControl
        {
            get { return hostContainerControl; }
            set
            {
                if (hostContainerControl == value) return;
                hostContainerControl = value;
                if (value == null) return;
                if (documentTabs != null && !documentTabs.IsDisposed && documentTabs.Parent == null)
                {
                    value.Controls.Add(documentTabs);
                    documentTabs.BringToFront();
                }
                foreach (var pending in pendingDocks.ToArray())
                    DockToolWindow(pending.Key, pending.Value, false);
                pendingDocks.Clear();
            }
        }

        private readonly List<KeyValuePair<ToolWindow, DockStyle>> pendingDocks = new List<KeyValuePair<ToolWindow, DockStyle>>();

        /// <summary>The document whose tab is selected.</summary>
        public TabbedMdiWindow SelectedDocument
        {
            get
            {
                var page = documentTabs?.SelectedTab;
                if (page == null || page.Controls.Count == 0) return null;
                return page.Controls[0] as TabbedMdiWindow;
            }
        }

        /// <summary>The window that last received focus.</summary>
        public TabbedMdiWindow ActiveWindow { get; private set; }

        public void BeginInit() { initializing = true; }
        public void EndInit() { initializing = false; }

        // ---- registration -------------------------------------------------------------------

        internal void Register(TabbedMdiWindow window)
        {
            if (window is DocumentWindow doc)
            {
                DocumentWindows.Add(doc);
                if (doc.Key != null) OpenDocument(doc);
            }
            else if (window is ToolWindow tool)
            {
                ToolWindows.Add(tool);
            }
            window.Enter += (s, e) => SetActive((TabbedMdiWindow)s);
        }

        internal void Unregister(TabbedMdiWindow window)
        {
            if (window is DocumentWindow doc)
            {
                RemoveDocumentTab(doc);
                DocumentWindows.Remove(doc);
            }
            else if (window is ToolWindow tool)
            {
                tool.HostContainer?.RemoveWindow(tool);
                tool.HostContainer = null;
                ToolWindows.Remove(tool);
            }
            if (ActiveWindow == window) ActiveWindow = null;
        }

        private void SetActive(TabbedMdiWindow window)
        {
            if (ActiveWindow == window) return;
            ActiveWindow = window;
            window.OnActivated();
            WindowActivated?.Invoke(this, new TabbedMdiWindowEventArgs(window));
        }

        // ---- documents ------------------------------------------------------------------------

        private TabControl EnsureDocumentTabs()
        {
            if (documentTabs != null && !documentTabs.IsDisposed) return documentTabs;
            documentTabs = new TabControl { Dock = DockStyle.Fill, Name = "TabbedMdiContainer", ShowToolTips = true };
            documentTabs.SelectedIndexChanged += (s, e) =>
            {
                SelectedDocumentChanged?.Invoke(this, EventArgs.Empty);
                var doc = SelectedDocument;
                if (doc != null) SetActive(doc);
            };
            documentTabs.MouseUp += DocumentTabs_MouseUp;
            if (TabbedMdiContainerTabStripRenderer?.TabStripTabUnselectedFont != null)
                documentTabs.Font = TabbedMdiContainerTabStripRenderer.TabStripTabUnselectedFont;
            if (hostContainerControl != null)
            {
                hostContainerControl.Controls.Add(documentTabs);
                documentTabs.BringToFront();
            }
            return documentTabs;
        }

        /// <summary>Middle click on a document tab, or right click and "Close", closes the document.</summary>
        private void DocumentTabs_MouseUp(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < documentTabs.TabCount; i++)
            {
                if (!documentTabs.GetTabRect(i).Contains(e.Location)) continue;
                var doc = documentTabs.TabPages[i].Controls.Count > 0 ? documentTabs.TabPages[i].Controls[0] as DocumentWindow : null;
                if (doc == null) return;
                bool canClose = doc.EffectiveCanClose(DocumentWindowsCanClose);
                if (e.Button == MouseButtons.Middle && canClose)
                    doc.Close();
                else if (e.Button == MouseButtons.Right)
                {
                    var menu = new ContextMenuStrip();
                    var close = new ToolStripMenuItem("Close") { Enabled = canClose };
                    close.Click += (s2, e2) => doc.Close();
                    menu.Items.Add(close);
                    menu.Show(documentTabs, e.Location);
                }
                return;
            }
        }

        private void OpenDocument(DocumentWindow doc)
        {
            var tabs = EnsureDocumentTabs();
            if (FindPage(doc) != null) return;
            var page = new TabPage(doc.Title) { ToolTipText = doc.ToolTipText ?? doc.Title };
            page.Controls.Add(doc);
            tabs.TabPages.Add(page);
            ActiveDocuments.Add(doc);
        }

        private TabPage FindPage(TabbedMdiWindow window)
        {
            if (documentTabs == null) return null;
            foreach (TabPage p in documentTabs.TabPages)
                if (p.Controls.Contains(window)) return p;
            return null;
        }

        private void RemoveDocumentTab(DocumentWindow doc)
        {
            var page = FindPage(doc);
            if (page != null)
            {
                page.Controls.Remove(doc);
                documentTabs.TabPages.Remove(page);
                page.Dispose();
            }
            ActiveDocuments.Remove(doc);
        }

        // ---- tool windows ---------------------------------------------------------------------

        internal void DockToolWindow(ToolWindow tool, DockStyle side, bool fromDockTo)
        {
            if (hostContainerControl == null)
            {
                pendingDocks.RemoveAll(p => p.Key == tool);
                pendingDocks.Add(new KeyValuePair<ToolWindow, DockStyle>(tool, side));
                return;
            }
            LayoutEntry saved;
            bool hidden = false;
            if (fromDockTo && tool.Key != null && pendingLayout.TryGetValue(tool.Key, out saved))
            {
                // The first docking after a layout load follows the saved layout.
                pendingLayout.Remove(tool.Key);
                side = saved.Side;
                if (saved.Size > 0) tool.DockedSize = side == DockStyle.Left || side == DockStyle.Right
                    ? new Size(saved.Size, tool.DockedSize.Height) : new Size(tool.DockedSize.Width, saved.Size);
                hidden = saved.Hidden;
            }
            if (tool.HostContainer != null && tool.HostContainer.Side != side)
            {
                tool.HostContainer.RemoveWindow(tool);
                tool.HostContainer = null;
            }
            tool.DockedSide = side;
            if (hidden)
            {
                tool.HostContainer?.RemoveWindow(tool);
                return;
            }
            var container = EnsureSideContainer(side, tool.DockedSize);
            tool.HostContainer = container;
            container.AddWindow(tool);
        }

        private ToolWindowContainer EnsureSideContainer(DockStyle side, Size size)
        {
            ToolWindowContainer c;
            if (sideContainers.TryGetValue(side, out c) && !c.IsDisposed)
            {
                if (!c.Visible) c.Visible = true;
                return c;
            }
            c = new ToolWindowContainer { DockManager = this, Dock = side };
            if (side == DockStyle.Left || side == DockStyle.Right) c.Width = size.Width; else c.Height = size.Height;
            var splitter = new Splitter { Dock = side, MinSize = 40 };
            c.Splitter = splitter;
            sideContainers[side] = c;
            // Lay out inside the bars and earlier containers but outside the fill content:
            // [fill, splitter, container, ...older edge controls].
            var controls = hostContainerControl.Controls;
            controls.Add(c);
            controls.Add(splitter);
            int fillIndex = -1;
            for (int i = 0; i < controls.Count; i++)
                if (controls[i].Dock == DockStyle.Fill && !(controls[i] is ToolWindowContainer)) { fillIndex = i; break; }
            int baseIndex = fillIndex >= 0 ? fillIndex + 1 : 0;
            controls.SetChildIndex(c, baseIndex);
            controls.SetChildIndex(splitter, baseIndex);
            return c;
        }

        internal void ContainerEmptied(ToolWindowContainer c)
        {
            c.Visible = false;
            if (c.Splitter != null) c.Splitter.Visible = false;
        }

        // ---- activation / close / titles --------------------------------------------------------

        internal void ActivateWindow(TabbedMdiWindow window, bool focus)
        {
            if (window is DocumentWindow doc)
            {
                OpenDocument(doc);
                var page = FindPage(doc);
                if (page != null) documentTabs.SelectedTab = page;
            }
            else if (window is ToolWindow tool)
            {
                if (!tool.IsOpen) DockToolWindow(tool, tool.DockedSide, false);
                tool.HostContainer?.Select(tool);
            }
            if (focus)
            {
                var first = window.Controls.Count > 0 ? window.Controls[0] : window;
                if (!first.Focus()) window.Focus();
            }
            SetActive(window);
        }

        internal void CloseWindow(TabbedMdiWindow window)
        {
            if (window is DocumentWindow doc)
            {
                RemoveDocumentTab(doc);
                DocumentWindows.Remove(doc);
            }
            else if (window is ToolWindow tool)
            {
                tool.HostContainer?.RemoveWindow(tool);
            }
            if (ActiveWindow == window) ActiveWindow = null;
            WindowClosed?.Invoke(this, new TabbedMdiWindowEventArgs(window));
        }

        internal void UpdateTitle(TabbedMdiWindow window)
        {
            var page = FindPage(window);
            if (page != null) page.Text = window.Title;
            if (window is ToolWindow tool) tool.HostContainer?.RefreshTitles();
        }

        // ---- layout ---------------------------------------------------------------------------

        /// <summary>Writes side, size and open/hidden state of every tool window as XML.</summary>
        public void SaveToolWindowLayoutToFile(string path)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("ToolWindowLayout"));
            ((XmlElement)root).SetAttribute("Version", "1.0");
            var data = root.AppendChild(doc.CreateElement("LayoutData"));
            var docked = data.AppendChild(doc.CreateElement("Docked"));
            var hidden = data.AppendChild(doc.CreateElement("Hidden"));
            foreach (var tool in ToolWindows)
            {
                if (string.IsNullOrEmpty(tool.Key)) continue;
                var e = doc.CreateElement("ToolWindow");
                e.SetAttribute("Key", tool.Key);
                e.SetAttribute("Side", tool.DockedSide.ToString());
                int size = tool.HostContainer != null
                    ? (tool.DockedSide == DockStyle.Left || tool.DockedSide == DockStyle.Right ? tool.HostContainer.Width : tool.HostContainer.Height)
                    : (tool.DockedSide == DockStyle.Left || tool.DockedSide == DockStyle.Right ? tool.DockedSize.Width : tool.DockedSize.Height);
                e.SetAttribute("Size", size.ToString(CultureInfo.InvariantCulture));
                (tool.IsOpen ? docked : hidden).AppendChild(e);
            }
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            doc.Save(path);
        }

        /// <summary>Applies a layout saved by SaveToolWindowLayoutToFile; windows not yet created take it when first docked.</summary>
        public void LoadToolWindowLayoutFromFile(string path)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            foreach (XmlElement e in doc.SelectNodes("/ToolWindowLayout/LayoutData/*/ToolWindow"))
            {
                var entry = new LayoutEntry
                {
                    Side = (DockStyle)Enum.Parse(typeof(DockStyle), e.GetAttribute("Side")),
                    Size = int.Parse(e.GetAttribute("Size"), CultureInfo.InvariantCulture),
                    Hidden = e.ParentNode.Name == "Hidden",
                };
                var key = e.GetAttribute("Key");
                var tool = ToolWindows[key];
                if (tool == null)
                {
                    pendingLayout[key] = entry;
                    continue;
                }
                pendingLayout[key] = entry;
                DockToolWindow(tool, entry.Side, true);
                if (entry.Hidden) tool.HostContainer?.RemoveWindow(tool);
            }
        }
    }

    /// <summary>An edge container: a title bar over the tool window, or tabs when several share the side.</summary>
    public class ToolWindowContainer : Panel
    {
        private readonly Label titleBar;
        private readonly Button closeButton;
        private readonly TabControl tabs;
        private readonly Panel body;

        public ToolWindowContainer()
        {
            body = new Panel { Dock = DockStyle.Fill };
            tabs = new TabControl { Dock = DockStyle.Fill, Alignment = TabAlignment.Bottom, Visible = false };
            tabs.SelectedIndexChanged += (s, e) => RefreshTitles();
            titleBar = new Label { Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4, 0, 0, 0) };
            closeButton = new Button { Text = "x", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat, TabStop = false };
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.Click += (s, e) => Current?.Close();
            titleBar.Controls.Add(closeButton);
            body.Controls.Add(tabs);
            Controls.Add(body);
            Controls.Add(titleBar);
            Padding = new Padding(2);
        }

        private DockManager dockManager;

        public DockManager DockManager
        {
            get { return dockManager; }
            set { dockManager = value; RefreshTitles(); }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RefreshTitles();
        }

        internal Splitter Splitter { get; set; }
        internal DockStyle Side => Dock;
        internal List<ToolWindow> Windows { get; } = new List<ToolWindow>();

        /// <summary>The tool window shown (the selected tab when several).</summary>
        internal ToolWindow Current
        {
            get
            {
                if (Windows.Count == 0) return null;
                if (Windows.Count == 1) return Windows[0];
                var page = tabs.SelectedTab;
                return page != null && page.Controls.Count > 0 ? page.Controls[0] as ToolWindow : Windows[0];
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Designer code adds a ToolWindow straight into the container.
            if (e.Control is ToolWindow tool && !Windows.Contains(tool))
            {
                Controls.Remove(tool);
                tool.HostContainer = this;
                tool.DockedSide = Dock;
                AddWindow(tool);
            }
        }

        internal void AddWindow(ToolWindow tool)
        {
            if (Windows.Contains(tool)) { Select(tool); return; }
            Windows.Add(tool);
            Relayout();
            Visible = true;
            if (Splitter != null) Splitter.Visible = true;
        }

        internal void RemoveWindow(ToolWindow tool)
        {
            if (!Windows.Remove(tool)) return;
            tool.Parent?.Controls.Remove(tool);
            Relayout();
            if (Windows.Count == 0) DockManager?.ContainerEmptied(this);
        }

        internal void Select(ToolWindow tool)
        {
            foreach (TabPage p in tabs.TabPages)
                if (p.Controls.Contains(tool)) tabs.SelectedTab = p;
            RefreshTitles();
        }

        private void Relayout()
        {
            SuspendLayout();
            foreach (var w in Windows) w.Parent?.Controls.Remove(w);
            foreach (TabPage p in tabs.TabPages) p.Dispose();
            tabs.TabPages.Clear();
            if (Windows.Count == 1)
            {
                tabs.Visible = false;
                body.Controls.Add(Windows[0]);
            }
            else if (Windows.Count > 1)
            {
                foreach (var w in Windows)
                {
                    var page = new TabPage(w.Title);
                    page.Controls.Add(w);
                    tabs.TabPages.Add(page);
                }
                tabs.Visible = true;
                tabs.BringToFront();
            }
            RefreshTitles();
            ResumeLayout(true);
        }

        internal void RefreshTitles()
        {
            foreach (TabPage p in tabs.TabPages)
                if (p.Controls.Count > 0 && p.Controls[0] is ToolWindow w) p.Text = w.Title;
            var current = Current;
            var manager = DockManager ?? current?.DockManager;
            titleBar.Text = current?.TitleBarText ?? string.Empty;
            closeButton.Visible = current != null && current.EffectiveCanClose(manager == null || manager.ToolWindowsCanClose);
            var r = manager?.DockRenderer;
            if (r != null)
            {
                titleBar.BackColor = DockRenderer.ColorOf(r.DockContainerTitleBarInactiveBackgroundFill, SystemColors.InactiveCaption);
                titleBar.ForeColor = r.DockContainerTitleBarInactiveForeColor;
                if (r.DockContainerTitleBarFont != null) titleBar.Font = r.DockContainerTitleBarFont;
                BackColor = DockRenderer.ColorOf(r.DockContainerBackgroundFill, SystemColors.Control);
            }
        }
    }

    /// <summary>Edge strip where auto-hidden tool windows show their tabs. The stand-in does not auto-hide, so it stays empty.</summary>
    public class AutoHideTabStripPanel : Control
    {
        public AutoHideTabStripPanel() { Size = Size.Empty; }
        public DockManager DockManager { get; set; }
    }

    /// <summary>The slide-out container of an auto-hide strip. Empty in the stand-in (no auto-hide).</summary>
    public class AutoHideContainer : Control
    {
        public AutoHideContainer() { Size = Size.Empty; Visible = false; }
        public DockManager DockManager { get; set; }
        public AutoHideTabStripPanel AutoHideTabStripPanel { get; set; }
    }
}
