/*
 * Defines UI renderers in two inheritance chains, one for bars and one for document tab strips.
 * Each Light2 class sets fonts from UIFontHelper.Font, and each Blue class builds on it by
 * replacing fills, borders and text colours.
 */
using ActiproSoftware.Drawing;
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.TabStrip;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Changes only the bar default font; every other setting comes from MetroLightBarRenderer.
    /// </summary>
    internal class MetroLight2BarRenderer : MetroLightBarRenderer
    {
        public MetroLight2BarRenderer() : base()
        {
            this.BarDefaultFont = UIFontHelper.Font;
        }
    }

    internal class MetroBlueBarRenderer : MetroLight2BarRenderer
    {
        /// <summary>
        /// base() runs first, so the font set by MetroLight2BarRenderer is already in place before
        /// the colours below are applied.
        /// </summary>
        public MetroBlueBarRenderer() : base()
        {
            // One colour value is shared by the dock area and the toolbar background so that the
            // two surfaces match; each gets its own fill object.
            var dockAreaColor = System.Drawing.Color.FromArgb(214, 219, 233);

            this.DockAreaBackgroundFill = new SolidColorBackgroundFill(dockAreaColor);
            this.ToolBarDefaultBackgroundFill = new SolidColorBackgroundFill(dockAreaColor);

            this.ToolBarDefaultCommandLinkHotBackgroundFill = new SolidColorBackgroundFill(System.Drawing.Color.FromArgb(253, 244, 191));
            this.ToolBarDefaultCommandLinkHotBorder = new SimpleBorder(SimpleBorderStyle.Solid, System.Drawing.Color.FromArgb(229, 195, 101));

            // The menu hot fill and border use the same values as the toolbar hot state, so menus
            // and toolbars highlight alike.
            this.MenuDefaultCommandLinkHotBackgroundFill = new SolidColorBackgroundFill(System.Drawing.Color.FromArgb(253, 244, 191));
            this.MenuDefaultCommandLinkHotBorder = new SimpleBorder(SimpleBorderStyle.Solid, System.Drawing.Color.FromArgb(229, 195, 101));

            // The menu's image column and its main background get separate fills, so the column
            // stays visible as a distinct strip.
            this.MenuDefaultImageColumnBackgroundFill = new SolidColorBackgroundFill(System.Drawing.Color.FromArgb(242, 244, 254));
            this.MenuDefaultBackgroundFill = new SolidColorBackgroundFill(System.Drawing.Color.FromArgb(234, 240, 255));
        }
    }

    /// <summary>
    /// Selected and unselected tabs get the same font, so switching tabs changes colours but not
    /// the text size.
    /// </summary>
    internal class MetroLight2DocumentWindowTabStripRenderer : MetroLightDocumentWindowTabStripRenderer
    {
        public MetroLight2DocumentWindowTabStripRenderer()
            : base()
        {
            TabStripTabSelectedFont = UIFontHelper.Font;
            TabStripTabUnselectedFont = UIFontHelper.Font;
        }
    }

    internal class MetroBlueDocumentWindowTabStripRenderer : MetroLight2DocumentWindowTabStripRenderer
    {
        /// <summary>
        /// Only colours change here; the fonts come from MetroLight2DocumentWindowTabStripRenderer.
        /// </summary>
        public MetroBlueDocumentWindowTabStripRenderer()
            : base()
        {
            // Background Colours
            TabStripTabContainerBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.FromArgb(41, 57, 85));
            TabStripTabSelectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.FromArgb(255, 242, 157));
            // Foreground colours are set explicitly against their fills: black text on the
            // selected tab and white on unselected ones.
            TabStripTabSelectedForeColor = System.Drawing.Color.Black;
            TabStripTabUnselectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.FromArgb(54, 78, 111));
            TabStripTabUnselectedForeColor = System.Drawing.Color.White;
            TabStripTabHotBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.FromArgb(91, 113, 153));
            // Applies to the selected tab when its window lacks focus, giving a third look besides
            // selected and unselected.
            TabStripTabSelectedUnfocusedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.FromArgb(77, 96, 130));
            TabStripButtonGlyphColor = System.Drawing.Color.FromArgb(206, 212, 221);
            // The button hot fill reuses the tab hot value, so hovering looks the same on tabs and
            // strip buttons.
            TabStripButtonHotBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.FromArgb(91, 113, 153));
        }
    }
}
