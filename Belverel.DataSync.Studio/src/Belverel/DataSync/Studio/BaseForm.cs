/*
 * Defines custom renderers for the Actipro UIStudio dock, bar, tab strip and status bar controls.
 * Each constructor first runs the library base constructor, then replaces fonts with
 * UIFontHelper.Font and fills, borders and text colours with fixed RGB values. Nothing here
 * assigns the renderers to controls, and the instances share no state beyond that font property.
 * MetroBlueDockRenderer builds on MetroLight2DockRenderer's font setup, while
 * MetroDefaultDockRenderer repeats both sets of assignments on its own. The two status bar
 * renderers differ in background colour and gripper: one paints a small checkered triangle pixel
 * by pixel, the other paints none.
 */
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.TabStrip;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Providers.Ado;
using System.Drawing;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Changes only the dock title bar font and the auto-hide tab fonts. All colours stay those of
    /// the base MetroLight renderer.
    /// </summary>
    internal class MetroLight2DockRenderer : ActiproSoftware.UIStudio.Dock.MetroLightDockRenderer
    {
        public MetroLight2DockRenderer() : base()
        {
            DockContainerTitleBarFont = UIFontHelper.Font;
            AutoHideTabUnselectedFont = UIFontHelper.Font;
            AutoHideTabSelectedFont = UIFontHelper.Font;
        }
    }

    internal class MetroBlueDockRenderer : MetroLight2DockRenderer
    {
        public MetroBlueDockRenderer() : base()
        {
            // This runs after the MetroLight2DockRenderer constructor, so the fonts set there are
            // kept. The container, splitter, MDI borders and MDI window share one RGB value, and
            // the auto-hide strip and both tab states share another, so change each group together
            // to keep those regions matching.
            DockContainerBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x35,0x49, 0x6a));
            DockObjectSplitterBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x35, 0x49, 0x6a));
            AutoHideTabStripPanelBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x29, 0x39, 0x55));
            TabbedMdiRootContainerOuterBorderColor = Color.FromArgb(0x35, 0x49, 0x6a);
            TabbedMdiRootContainerInnerBorderColor = Color.FromArgb(0x35, 0x49, 0x6a);
            TabbedMdiWindowBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x35, 0x49, 0x6a));
            DockContainerTitleBarActiveBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0xff, 0xf2, 0x9d));
            DockContainerTitleBarActiveForeColor = Color.Black;
            DockContainerTitleBarActiveButtonNormalGlyphColor = Color.Black;
            DockContainerTitleBarInactiveBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x4d, 0x60, 0x82));
            DockContainerTitleBarInactiveForeColor = Color.White;
            DockContainerTitleBarInactiveButtonNormalGlyphColor = Color.FromArgb(0xce, 0xd4, 0xdd);
            AutoHideTabSelectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x29, 0x39, 0x55));
            AutoHideTabSelectedForeColor = Color.White;
            AutoHideTabSelectedBorderColor = Color.FromArgb(0x9b, 0xa7, 0xb7);
            AutoHideTabUnselectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x29, 0x39, 0x55));
            AutoHideTabUnselectedBorderColor = Color.FromArgb(0x46, 0x5a, 0x7d);
            AutoHideTabUnselectedForeColor = Color.White;
            AutoHideTabTextMargin = 1;
            DockContainerTitleBarButtonHotBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0xff, 0xfc, 0xf4));
            DockContainerTitleBarInactiveButtonHotGlyphColor = Color.Black;
            DockContainerTitleBarActiveButtonHotGlyphColor = Color.Black;
        }
    }

    /// <summary>
    /// Only the default bar font differs from MetroLightBarRenderer.
    /// </summary>
    internal class MetroDefaultBarRenderer : MetroLightBarRenderer
    {
        public MetroDefaultBarRenderer() : base()
        {
            BarDefaultFont = UIFontHelper.Font;
        }
    }

    internal class MetroDefaultDocumentWindowTabStripRenderer : VisualStudio2005DocumentWindowTabStripRenderer
    {
        public MetroDefaultDocumentWindowTabStripRenderer() : base()
        {
            TabStripTabSelectedFont = UIFontHelper.Font;
            TabStripTabUnselectedFont = UIFontHelper.Font;
            // The selected-tab fill equals the active dock title bar fill, and the container fill
            // equals the inactive title bar fill, so these values track the dock renderers below.
            TabStripTabSelectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0xff, 0xf2, 0x9d));
            TabStripTabContainerBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x4d, 0x60, 0x82));
        }
    }

    /// <summary>
    /// This derives directly from MetroLightDockRenderer, so it sets the fonts itself and then
    /// assigns the same values as MetroBlueDockRenderer. An edit to one class is not picked up by
    /// the other.
    /// </summary>
    internal class MetroDefaultDockRenderer : ActiproSoftware.UIStudio.Dock.MetroLightDockRenderer
    {
        public MetroDefaultDockRenderer() : base()
        {
            DockContainerTitleBarFont = UIFontHelper.Font;
            AutoHideTabUnselectedFont = UIFontHelper.Font;
            AutoHideTabSelectedFont = UIFontHelper.Font;
            DockContainerBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x35, 0x49, 0x6a));
            DockObjectSplitterBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x35, 0x49, 0x6a));
            AutoHideTabStripPanelBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x29, 0x39, 0x55));
            TabbedMdiRootContainerOuterBorderColor = Color.FromArgb(0x35, 0x49, 0x6a);
            TabbedMdiRootContainerInnerBorderColor = Color.FromArgb(0x35, 0x49, 0x6a);
            TabbedMdiWindowBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x35, 0x49, 0x6a));
            DockContainerTitleBarActiveBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0xff, 0xf2, 0x9d));
            DockContainerTitleBarActiveForeColor = Color.Black;
            DockContainerTitleBarActiveButtonNormalGlyphColor = Color.Black;
            DockContainerTitleBarInactiveBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x4d, 0x60, 0x82));
            DockContainerTitleBarInactiveForeColor = Color.White;
            DockContainerTitleBarInactiveButtonNormalGlyphColor = Color.FromArgb(0xce, 0xd4, 0xdd);
            AutoHideTabSelectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x29, 0x39, 0x55));
            AutoHideTabSelectedForeColor = Color.White;
            AutoHideTabSelectedBorderColor = Color.FromArgb(0x9b, 0xa7, 0xb7);
            AutoHideTabUnselectedBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0x29, 0x39, 0x55));
            AutoHideTabUnselectedBorderColor = Color.FromArgb(0x46, 0x5a, 0x7d);
            AutoHideTabUnselectedForeColor = Color.White;
            AutoHideTabTextMargin = 1;
            DockContainerTitleBarButtonHotBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(Color.FromArgb(0xff, 0xfc, 0xf4));
            DockContainerTitleBarInactiveButtonHotGlyphColor = Color.Black;
            DockContainerTitleBarActiveButtonHotGlyphColor = Color.Black;
        }
    }

    internal class MetroLightStatusBarRenderer : VisualStudio2002StatusBarRenderer
    {
        public MetroLightStatusBarRenderer() : base()
        {
            Color blueColor = Color.FromArgb(0x00, 0x7a, 0xcc);
            //set font
            StatusBarPanelDefaultFont = UIFontHelper.Font;
            // Set properties just like setting style properties
            this.StatusBarBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(blueColor);
            this.StatusBarPanelDefaultForeColor = Color.White;
            // A None border style with a transparent colour removes the panel outlines, so the
            // panels show only the bar fill.
            this.StatusBarPanelDefaultBorder = new ActiproSoftware.Drawing.SimpleBorder(ActiproSoftware.Drawing.SimpleBorderStyle.None, Color.Transparent);
        }
        /// <summary>
        /// Paints the gripper one pixel at a time with FillRectangle calls of size 1x1. The result
        /// is a nine-row staircase whose filled run grows by one pixel per row, alternating the two
        /// brushes.
        /// </summary>
        public override void DrawStatusBarGripper(System.Windows.Forms.PaintEventArgs e, Rectangle bounds, ActiproSoftware.UIStudio.Bar.StatusBar statusBar)
        {
            //Adjust the color to be whatever suits your taste
            var dkBlue = new SolidBrush(Color.FromArgb(0x00, 0x5c, 0x99));
            var ltBlue = new SolidBrush(Color.FromArgb(0x7f, 0xbc, 0xe5));

            const int myRows = 8;
            int myCol = 7;
            // curY starts at bounds.Y plus the initial myCol of 7, and curX starts 6 pixels in
            // from the left edge. The nine rows therefore cover y offsets 7 to 15 and x offsets 6
            // to 13.
            int curX = bounds.X + 6, curY = bounds.Y + myCol;
            for (int i = 0; i <= myRows; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Only columns to the right of myCol are filled. Because myCol falls from 7 to
                    // -1, row 0 draws nothing, row 1 draws column 7 alone, and row 8 draws all
                    // eight columns, giving a triangle with its square corner at bottom right.
                    if (j > myCol)
                    {
                        // When i and j have the same parity (i+j even), dkBlue is used; otherwise
                        // ltBlue is used, which gives a checkerboard. For example, i=2 and j=7
                        // gives an odd sum, so that pixel uses ltBlue.
                        if ((i % 2) == 0)
                        {
                            if ((j % 2) == 0)
                            {
                                e.Graphics.FillRectangle(dkBlue, curX, curY, 1, 1);
                            }
                            else
                            {
                                e.Graphics.FillRectangle(ltBlue, curX, curY, 1, 1);
                            }
                        }
                        else
                        {
                            if ((j % 2) == 0)
                            {
                                e.Graphics.FillRectangle(ltBlue, curX, curY, 1, 1);
                            }
                            else
                            {
                                e.Graphics.FillRectangle(dkBlue, curX, curY, 1, 1);
                            }
                        }
                    }
                    curX += 1;
                }
                // This undoes the eight steps of the inner loop so every row starts at the same x.
                // Then the row moves down one pixel and myCol drops, widening the filled run by
                // one.
                curX -= 8;
                curY += 1;
                myCol -= 1;
            }
        }
    }

    /// <summary>
    /// Same as the light status bar renderer except for the background fill and a gripper that is
    /// never painted.
    /// </summary>
    internal class MetroLightRunningStatusBarRenderer : VisualStudio2002StatusBarRenderer
    {
        public MetroLightRunningStatusBarRenderer() : base()
        {
            var orangeColor = Color.FromArgb(0xca, 0x51, 0x00);
            //set font
            StatusBarPanelDefaultFont = UIFontHelper.Font;
            // Set properties just like setting style properties
            this.StatusBarBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(orangeColor);
            this.StatusBarPanelDefaultForeColor = Color.White;
            this.StatusBarPanelDefaultBorder = new ActiproSoftware.Drawing.SimpleBorder(ActiproSoftware.Drawing.SimpleBorderStyle.None, Color.Transparent);
        }
        /// <summary>
        /// The empty override replaces the base gripper drawing, so no gripper appears while this
        /// renderer is in use.
        /// </summary>
        public override void DrawStatusBarGripper(System.Windows.Forms.PaintEventArgs e, Rectangle bounds, ActiproSoftware.UIStudio.Bar.StatusBar statusBar)
        {
           // Suppres Draw.
        }
    }
}
