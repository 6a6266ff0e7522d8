// Stand-in for the dock renderers of the commercial ActiproSoftware UIStudio Dock library (ActiproSoftware.UIStudio.Dock.Net20.dll),
// which no package registry serves. They hold the colours, fills and fonts the programs set; the stand-in's tool window
// containers read the title bar and background ones.
using System.Drawing;
using ActiproSoftware.Drawing;
using ActiproSoftware.WinUICore;

namespace ActiproSoftware.UIStudio.Dock
{
    public abstract class DockRenderer : UIRendererBase
    {
        protected DockRenderer() { }
        protected DockRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }

        public Font DockContainerTitleBarFont { get; set; }
        public BackgroundFill DockContainerBackgroundFill { get; set; }
        public BackgroundFill DockObjectSplitterBackgroundFill { get; set; }
        public BackgroundFill DockContainerTitleBarActiveBackgroundFill { get; set; }
        public BackgroundFill DockContainerTitleBarInactiveBackgroundFill { get; set; }
        public Color DockContainerTitleBarActiveForeColor { get; set; } = SystemColors.ActiveCaptionText;
        public Color DockContainerTitleBarInactiveForeColor { get; set; } = SystemColors.InactiveCaptionText;
        public BackgroundFill DockContainerTitleBarButtonHotBackgroundFill { get; set; }
        public BackgroundFill DockContainerTitleBarButtonHotPressedBackgroundFill { get; set; }
        public Color DockContainerTitleBarActiveButtonNormalGlyphColor { get; set; } = SystemColors.ActiveCaptionText;
        public Color DockContainerTitleBarActiveButtonHotGlyphColor { get; set; } = SystemColors.ActiveCaptionText;
        public Color DockContainerTitleBarInactiveButtonNormalGlyphColor { get; set; } = SystemColors.InactiveCaptionText;
        public Color DockContainerTitleBarInactiveButtonHotGlyphColor { get; set; } = SystemColors.InactiveCaptionText;
        public BackgroundFill AutoHideTabStripPanelBackgroundFill { get; set; }
        public Font AutoHideTabSelectedFont { get; set; }
        public Font AutoHideTabUnselectedFont { get; set; }
        public BackgroundFill AutoHideTabSelectedBackgroundFill { get; set; }
        public BackgroundFill AutoHideTabUnselectedBackgroundFill { get; set; }
        public Color AutoHideTabSelectedForeColor { get; set; } = SystemColors.ControlText;
        public Color AutoHideTabUnselectedForeColor { get; set; } = SystemColors.ControlText;
        public Color AutoHideTabSelectedBorderColor { get; set; } = SystemColors.ControlDark;
        public Color AutoHideTabUnselectedBorderColor { get; set; } = SystemColors.ControlDark;
        public int AutoHideTabTextMargin { get; set; } = 2;
        public Color TabbedMdiRootContainerOuterBorderColor { get; set; } = SystemColors.ControlDark;
        public Color TabbedMdiRootContainerInnerBorderColor { get; set; } = SystemColors.ControlDark;
        public BackgroundFill TabbedMdiWindowBackgroundFill { get; set; }
    }

    public class Office2003DockRenderer : DockRenderer
    {
        public Office2003DockRenderer() { }
        public Office2003DockRenderer(WindowsColorSchemeType colorSchemeType) : base(colorSchemeType) { }
    }

    public class VisualStudio2005DockRenderer : DockRenderer
    {
        public VisualStudio2005DockRenderer() { }
    }

    public class MetroLightDockRenderer : DockRenderer
    {
        public MetroLightDockRenderer()
        {
            DockContainerBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(239, 239, 242));
            DockContainerTitleBarActiveBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(0, 122, 204));
            DockContainerTitleBarActiveForeColor = Color.White;
            DockContainerTitleBarInactiveBackgroundFill = new SolidColorBackgroundFill(Color.FromArgb(239, 239, 242));
            DockContainerTitleBarInactiveForeColor = Color.Black;
        }
    }
}
