// Stand-in for the status bar and the bar renderers of the commercial ActiproSoftware UIStudio Bar library
// (ActiproSoftware.UIStudio.Bar.Net20.dll), which no package registry serves. StatusBar is a real StatusStrip with keyed
// label panels; the renderers hold colours, fills and fonts, which a ToolStripRenderer reads to paint the strips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.Drawing;
using ActiproSoftware.WinUICore;

namespace ActiproSoftware.UIStudio.Bar
{
    /// <summary>Colours, fills and fonts of menus, tool bars, dock areas and status bars.</summary>
    public abstract class BarRenderer : UIRendererBase
    {
        protected BarRenderer() { }
        protected BarRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }

        public Font BarDefaultFont { get; set; }
        public BackgroundFill DockAreaBackgroundFill { get; set; }
        public BackgroundFill ToolBarDefaultBackgroundFill { get; set; }
        public BackgroundFill ToolBarDefaultOptionsButtonBackgroundFill { get; set; }
        public BackgroundFill ToolBarDefaultCommandLinkHotBackgroundFill { get; set; }
        public BackgroundFill ToolBarDefaultCommandLinkSelectedBackgroundFill { get; set; }
        public SimpleBorder ToolBarDefaultCommandLinkHotBorder { get; set; }
        public BackgroundFill MenuDefaultBackgroundFill { get; set; }
        public BackgroundFill MenuDefaultImageColumnBackgroundFill { get; set; }
        public BackgroundFill MenuDefaultCommandLinkHotBackgroundFill { get; set; }
        public SimpleBorder MenuDefaultCommandLinkHotBorder { get; set; }

        public BackgroundFill StatusBarBackgroundFill { get; set; }
        public Font StatusBarPanelDefaultFont { get; set; }
        public Color StatusBarPanelDefaultForeColor { get; set; } = SystemColors.ControlText;
        public SimpleBorder StatusBarPanelDefaultBorder { get; set; }

        /// <summary>Draws the size grip at the right end of a status bar.</summary>
        public virtual void DrawStatusBarGripper(PaintEventArgs e, Rectangle bounds, StatusBar statusBar)
        {
            ControlPaint.DrawSizeGrip(e.Graphics, BarRenderer.ColorOf(StatusBarBackgroundFill, SystemColors.Control), bounds);
        }
    }

    public class Office2003BarRenderer : BarRenderer
    {
        public Office2003BarRenderer() { }
        public Office2003BarRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }
    }

    public class VisualStudio2002BarRenderer : BarRenderer
    {
        public VisualStudio2002BarRenderer() { }
    }

    public class VisualStudio2005BarRenderer : BarRenderer
    {
        public VisualStudio2005BarRenderer() { }
    }

    public class MetroLightBarRenderer : BarRenderer
    {
        public MetroLightBarRenderer()
        {
            DockAreaBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(239, 239, 242));
            ToolBarDefaultBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(239, 239, 242));
            MenuDefaultBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(246, 246, 246));
        }
    }

    public class StatusBarRenderer : BarRenderer
    {
        public StatusBarRenderer() { }
    }

    public class VisualStudio2002StatusBarRenderer : StatusBarRenderer
    {
        public VisualStudio2002StatusBarRenderer() { }
    }

    public class VisualStudio2005StatusBarRenderer : StatusBarRenderer
    {
        public VisualStudio2005StatusBarRenderer() { }
    }

    /// <summary>Paints ToolStrips with the fills of a BarRenderer, falling back to the professional look.</summary>
    internal class BarToolStripRenderer : ToolStripProfessionalRenderer
    {
        private readonly BarRenderer renderer;

        internal BarToolStripRenderer(BarRenderer renderer)
        {
            this.renderer = renderer;
            RoundedEdges = false;
        }

        internal StatusBar StatusBar { get; set; }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            BackgroundFill fill;
            if (e.ToolStrip is StatusStrip) fill = renderer.StatusBarBackgroundFill;
            else if (e.ToolStrip is ToolStripDropDown) fill = renderer.MenuDefaultBackgroundFill;
            else if (e.ToolStrip is MenuStrip) fill = renderer.DockAreaBackgroundFill;
            else fill = renderer.ToolBarDefaultBackgroundFill;
            if (fill != null)
                fill.Draw(e.Graphics, new Rectangle(Point.Empty, e.ToolStrip.Size));
            else
                base.OnRenderToolStripBackground(e);
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            if (renderer.MenuDefaultImageColumnBackgroundFill != null)
                renderer.MenuDefaultImageColumnBackgroundFill.Draw(e.Graphics, e.AffectedBounds);
            else
                base.OnRenderImageMargin(e);
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            var item = e.Item;
            if ((item.Selected || item.Pressed) && renderer.ToolBarDefaultCommandLinkHotBackgroundFill != null)
            {
                var rect = new Rectangle(Point.Empty, item.Size);
                renderer.ToolBarDefaultCommandLinkHotBackgroundFill.Draw(e.Graphics, rect);
                renderer.ToolBarDefaultCommandLinkHotBorder?.Draw(e.Graphics, rect);
            }
            else
                base.OnRenderButtonBackground(e);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            var item = e.Item;
            if (item.Selected && item.Enabled && renderer.MenuDefaultCommandLinkHotBackgroundFill != null)
            {
                var rect = new Rectangle(2, 0, item.Width - 4, item.Height);
                renderer.MenuDefaultCommandLinkHotBackgroundFill.Draw(e.Graphics, rect);
                renderer.MenuDefaultCommandLinkHotBorder?.Draw(e.Graphics, rect);
            }
            else
                base.OnRenderMenuItemBackground(e);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (e.ToolStrip is StatusStrip && e.Item.Enabled)
                e.TextColor = renderer.StatusBarPanelDefaultForeColor;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderStatusStripSizingGrip(ToolStripRenderEventArgs e)
        {
            var strip = e.ToolStrip as StatusStrip;
            if (strip == null || StatusBar == null) { base.OnRenderStatusStripSizingGrip(e); return; }
            var grip = strip.SizeGripBounds;
            renderer.DrawStatusBarGripper(new PaintEventArgs(e.Graphics, grip), grip, StatusBar);
        }
    }

    /// <summary>Base of status bar panels, found in StatusBar.Panels by Key.</summary>
    public abstract class StatusBarPanel
    {
        public string Key { get; set; }
        public object Tag { get; set; }
        internal abstract ToolStripItem Item { get; }
    }

    /// <summary>A text/image panel: a ToolStripStatusLabel.</summary>
    public class StatusBarLabelPanel : StatusBarPanel
    {
        private readonly ToolStripStatusLabel label = new ToolStripStatusLabel();
        private StatusBarPanelAutoSize autoSize = StatusBarPanelAutoSize.None;
        private int width = 100;

        public StatusBarLabelPanel()
        {
            label.AutoSize = false;
            label.Width = width;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.ImageAlign = ContentAlignment.MiddleCenter;
            label.DoubleClickEnabled = true;
            label.DoubleClick += (s, e) => DoubleClick?.Invoke(this, e);
            label.Click += (s, e) => Click?.Invoke(this, e);
        }

        public StatusBarLabelPanel(string key, string text) : this()
        {
            Key = key;
            Text = text;
        }

        public event EventHandler DoubleClick;
        public event EventHandler Click;

        internal override ToolStripItem Item => label;

        public string Text { get { return label.Text; } set { label.Text = value; } }
        public Image Image { get { return label.Image; } set { label.Image = value; } }
        public string ToolTipText { get { return label.ToolTipText; } set { label.ToolTipText = value; } }
        public bool Visible { get { return label.Available; } set { label.Available = value; } }
        public Color ForeColor { get { return label.ForeColor; } set { label.ForeColor = value; } }

        public int Width
        {
            get { return label.Width; }
            set { width = value; if (autoSize == StatusBarPanelAutoSize.None) label.Width = value; }
        }

        public StatusBarPanelAutoSize AutoSize
        {
            get { return autoSize; }
            set
            {
                autoSize = value;
                label.Spring = value == StatusBarPanelAutoSize.Spring;
                label.AutoSize = value == StatusBarPanelAutoSize.Contents;
                if (value == StatusBarPanelAutoSize.None) label.Width = width;
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                switch (label.TextAlign)
                {
                    case ContentAlignment.MiddleCenter: return HorizontalAlignment.Center;
                    case ContentAlignment.MiddleRight: return HorizontalAlignment.Right;
                    default: return HorizontalAlignment.Left;
                }
            }
            set
            {
                label.TextAlign = value == HorizontalAlignment.Center ? ContentAlignment.MiddleCenter
                    : value == HorizontalAlignment.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
        }
    }

    public class StatusBarPanelCollection : IEnumerable<StatusBarPanel>, IEnumerable
    {
        private readonly List<StatusBarPanel> items = new List<StatusBarPanel>();
        private readonly StatusBar owner;

        internal StatusBarPanelCollection(StatusBar owner) { this.owner = owner; }

        public int Count => items.Count;
        public StatusBarPanel this[int index] => items[index];

        public StatusBarPanel this[string key]
        {
            get
            {
                foreach (var p in items)
                    if (string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase))
                        return p;
                return null;
            }
        }

        public void Add(StatusBarPanel panel)
        {
            items.Add(panel);
            owner.Strip.Items.Add(panel.Item);
        }

        public void AddRange(StatusBarPanel[] panels)
        {
            foreach (var p in panels) Add(p);
        }

        public void Remove(StatusBarPanel panel)
        {
            if (items.Remove(panel)) owner.Strip.Items.Remove(panel.Item);
        }

        public void Clear()
        {
            items.Clear();
            owner.Strip.Items.Clear();
        }

        public bool Contains(string key) => this[key] != null;

        public IEnumerator<StatusBarPanel> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A status bar docked at the bottom of its parent: a StatusStrip holding keyed panels.</summary>
    public class StatusBar : Control
    {
        private StatusBarRenderer renderer;

        public StatusBar()
        {
            Strip = new StatusStrip { Dock = DockStyle.Fill, SizingGrip = true, ShowItemToolTips = true };
            Controls.Add(Strip);
            Dock = DockStyle.Bottom;
            Height = 24;
            Panels = new StatusBarPanelCollection(this);
            Renderer = new VisualStudio2005StatusBarRenderer();
        }

        internal StatusStrip Strip { get; }

        public StatusBarPanelCollection Panels { get; }

        public bool SizingGrip { get { return Strip.SizingGrip; } set { Strip.SizingGrip = value; } }

        public StatusBarRenderer Renderer
        {
            get { return renderer; }
            set
            {
                renderer = value ?? new VisualStudio2005StatusBarRenderer();
                Strip.Renderer = new BarToolStripRenderer(renderer) { StatusBar = this };
                if (renderer.StatusBarPanelDefaultFont != null) Strip.Font = renderer.StatusBarPanelDefaultFont;
                Strip.Invalidate();
            }
        }
    }
}
