// Stand-in for the ActiproSoftware.WinUICore part of the commercial ActiproSoftware.WinUICore.Net20.dll, which no
// package registry serves. UIRendererManager keeps the application-wide colour scheme the programs choose, and
// UIRendererBase is the common base of the renderer property holders of the bar, dock and tab-strip stand-ins.
using System;
using System.Drawing;
using ActiproSoftware.Drawing;

namespace ActiproSoftware.WinUICore
{
    public static class UIRendererManager
    {
        private static WindowsColorScheme colorScheme = WindowsColorScheme.WindowsDefault;

        /// <summary>Raised when the application colour scheme changes, so open controls can repaint.</summary>
        public static event EventHandler ColorSchemeChanged;

        public static WindowsColorScheme ColorScheme
        {
            get { return colorScheme; }
            set
            {
                colorScheme = value ?? WindowsColorScheme.WindowsDefault;
                ColorSchemeChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }

    /// <summary>Base of the renderers: a property holder that controls read colours and fonts from.</summary>
    public abstract class UIRendererBase
    {
        protected UIRendererBase() : this(WindowsColorSchemeType.WindowsDefault) { }
        protected UIRendererBase(WindowsColorSchemeType colorSchemeType) { ColorSchemeType = colorSchemeType; }

        public WindowsColorSchemeType ColorSchemeType { get; set; }

        /// <summary>Whether the colours are reset when Windows' system colours change (kept for the programs that set it).</summary>
        public bool ResetAllPropertiesOnSystemColorChange { get; set; } = true;

        /// <summary>Raised when a property changes so the control using this renderer repaints.</summary>
        public event EventHandler PropertyChanged;

        protected void OnPropertyChanged() => PropertyChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>The colour of a fill, or the fallback when the fill is not set.</summary>
        public static Color ColorOf(BackgroundFill fill, Color fallback)
        {
            return fill != null && !fill.PrimaryColor.IsEmpty ? fill.PrimaryColor : fallback;
        }
    }
}

namespace ActiproSoftware.UIStudio
{
    // Imported by BDC Studio and Data Sync Run action files; no type of it is used, the namespace only has to exist.
    internal static class NamespaceHolder { }
}

namespace ActiproSoftware.UIStudio.Actions
{
    // Imported by BDC Studio's ActionFileSaveXml.cs; no type of it is used, the namespace only has to exist.
    internal static class NamespaceHolder { }
}
