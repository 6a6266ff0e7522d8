// Stand-in for the tab strip of the commercial ActiproSoftware UIStudio library (namespace ActiproSoftware.UIStudio.TabStrip,
// shipped in ActiproSoftware.UIStudio.Dock.Net20.dll), which no package registry serves. TabStrip is a real WinForms
// TabControl whose pages are keyed TabStripPages; the tab-strip renderers hold colours, fills and fonts only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.Drawing;
using ActiproSoftware.WinUICore;

namespace ActiproSoftware.UIStudio.TabStrip
{
    public enum TabStripTabAlignment
    {
        Top,
        Bottom,
        Left,
        Right,
    }

    /// <summary>Colours, fills and fonts of tab strips (document tabs, tool window tabs, TabStrip controls).</summary>
    public abstract class TabStripRenderer : UIRendererBase
    {
        protected TabStripRenderer() { }
        protected TabStripRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }

        public Font TabStripTabSelectedFont { get; set; }
        public Font TabStripTabUnselectedFont { get; set; }
        public Color TabStripTabSelectedForeColor { get; set; } = SystemColors.ControlText;
        public Color TabStripTabUnselectedForeColor { get; set; } = SystemColors.ControlText;
        public BackgroundFill TabStripTabSelectedBackgroundFill { get; set; }
        public BackgroundFill TabStripTabSelectedUnfocusedBackgroundFill { get; set; }
        public BackgroundFill TabStripTabUnselectedBackgroundFill { get; set; }
        public BackgroundFill TabStripTabHotBackgroundFill { get; set; }
        public BackgroundFill TabStripTabContainerBackgroundFill { get; set; }
        public BackgroundFill TabStripButtonHotBackgroundFill { get; set; }
        public BackgroundFill TabStripButtonHotPressedBackgroundFill { get; set; }
        public Color TabStripButtonGlyphColor { get; set; } = SystemColors.ControlText;
    }

    public class Office2003DocumentWindowTabStripRenderer : TabStripRenderer
    {
        public Office2003DocumentWindowTabStripRenderer() { }
        public Office2003DocumentWindowTabStripRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }
    }

    public class Office2003ToolWindowTabStripRenderer : TabStripRenderer
    {
        public Office2003ToolWindowTabStripRenderer() { }
        public Office2003ToolWindowTabStripRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }
    }

    public class VisualStudio2005DocumentWindowTabStripRenderer : TabStripRenderer
    {
        public VisualStudio2005DocumentWindowTabStripRenderer() { }
    }

    public class VisualStudio2005ToolWindowTabStripRenderer : TabStripRenderer
    {
        public VisualStudio2005ToolWindowTabStripRenderer() { }
    }

    public class MetroLightDocumentWindowTabStripRenderer : TabStripRenderer
    {
        public MetroLightDocumentWindowTabStripRenderer()
        {
            TabStripTabSelectedBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(0, 122, 204));
            TabStripTabSelectedForeColor = Color.White;
        }
    }

    public class MetroLightToolWindowTabStripRenderer : TabStripRenderer
    {
        public MetroLightToolWindowTabStripRenderer() { }
    }

    /// <summary>A keyed page of a TabStrip: a TabPage.</summary>
    public class TabStripPage : TabPage
    {
        public TabStripPage() { }

        public TabStripPage(string key, string text, int imageIndex) : base(text)
        {
            Key = key;
            ImageIndex = imageIndex;
        }

        public TabStripPage(string key, string text, Image image) : base(text)
        {
            Key = key;
            Image = image;
        }

        public string Key { get; set; }
        public Image Image { get; set; }
        public string ToolTipText { get { return base.ToolTipText; } set { base.ToolTipText = value; } }
    }

    /// <summary>The pages of a TabStrip, by index or Key.</summary>
    public class TabStripPageCollection : IEnumerable<TabStripPage>, IEnumerable
    {
        private readonly TabStrip owner;

        internal TabStripPageCollection(TabStrip owner) { this.owner = owner; }

        public int Count => owner.TabPages.Count;
        public TabStripPage this[int index] => owner.TabPages[index] as TabStripPage;

        public TabStripPage this[string key]
        {
            get
            {
                foreach (TabPage p in owner.TabPages)
                    if (p is TabStripPage sp && string.Equals(sp.Key, key, StringComparison.OrdinalIgnoreCase))
                        return sp;
                return null;
            }
        }

        public void Add(TabStripPage page) => owner.TabPages.Add(page);
        public void AddRange(TabStripPage[] pages) { foreach (var p in pages) Add(p); }
        public void Insert(int index, TabStripPage page) => owner.TabPages.Insert(index, page);
        public void Remove(TabStripPage page) => owner.TabPages.Remove(page);
        public void RemoveAt(int index) => owner.TabPages.RemoveAt(index);
        public bool Contains(TabStripPage page) => owner.TabPages.Contains(page);
        public int IndexOf(TabStripPage page) => owner.TabPages.IndexOf(page);

        public void Clear()
        {
            var pages = new List<TabPage>();
            foreach (TabPage p in owner.TabPages) pages.Add(p);
            owner.TabPages.Clear();
            foreach (var p in pages) p.Dispose();
        }

        public IEnumerator<TabStripPage> GetEnumerator()
        {
            foreach (TabPage p in owner.TabPages)
                if (p is TabStripPage sp) yield return sp;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A tab control of keyed pages.</summary>
    public class TabStrip : TabControl, System.ComponentModel.ISupportInitialize
    {
        /// <summary>Designer code brackets its settings with BeginInit/EndInit: layout waits until EndInit.</summary>
        public void BeginInit() => SuspendLayout();

        public void EndInit() => ResumeLayout(true);

        private TabStripTabAlignment tabAlignment;
        private TabStripRenderer renderer;

        public TabStrip()
        {
            Pages = new TabStripPageCollection(this);
        }

        public TabStripPageCollection Pages { get; }

        /// <summary>A click on a tab moves the focus into its page.</summary>
        public bool AutoSetFocusOnClick { get; set; }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (AutoSetFocusOnClick && SelectedTab != null && Focused)
                SelectedTab.SelectNextControl(null, true, true, true, false);
        }

        public TabStripPage SelectedPage
        {
            get { return SelectedTab as TabStripPage; }
            set { SelectedTab = value; }
        }

        public TabStripTabAlignment TabAlignment
        {
            get { return tabAlignment; }
            set
            {
                tabAlignment = value;
                switch (value)
                {
                    case TabStripTabAlignment.Bottom: Alignment = System.Windows.Forms.TabAlignment.Bottom; break;
                    case TabStripTabAlignment.Left: Multiline = true; Alignment = System.Windows.Forms.TabAlignment.Left; break;
                    case TabStripTabAlignment.Right: Multiline = true; Alignment = System.Windows.Forms.TabAlignment.Right; break;
                    default: Alignment = System.Windows.Forms.TabAlignment.Top; break;
                }
            }
        }

        public TabStripRenderer Renderer
        {
            get { return renderer ?? (renderer = new VisualStudio2005DocumentWindowTabStripRenderer()); }
            set
            {
                renderer = value;
                if (value?.TabStripTabUnselectedFont != null) Font = value.TabStripTabUnselectedFont;
            }
        }
    }
}
