using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Belverel.DataSync.Studio.Properties
{
    /// <summary>
    /// The program's strings and images (the .resx was not in the tree): the strings the code reads
    /// come from Properties/Resources.resx; images are blank placeholders.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Belverel.DataSync.Studio.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string ApplicationName => ResourceManager.GetString("ApplicationName", Culture);
        internal static string CreateScheduledTask => ResourceManager.GetString("CreateScheduledTask", Culture);
        internal static string DateTimeFormat => ResourceManager.GetString("DateTimeFormat", Culture);
        internal static string DSSTAT_ABORTED => ResourceManager.GetString("DSSTAT_ABORTED", Culture);
        internal static string DSSTAT_READY => ResourceManager.GetString("DSSTAT_READY", Culture);
        internal static string ImportConnectionMessage => ResourceManager.GetString("ImportConnectionMessage", Culture);

        private static Bitmap Blank(int width, int height) => new Bitmap(width, height);

        internal static Bitmap Help => Blank(16, 16);
        internal static Bitmap Tools => Blank(16, 16);
        internal static Bitmap StartPageHeader => Blank(800, 80);
        internal static Bitmap data_table => Blank(48, 48);
        internal static Bitmap loader => Blank(16, 16);
        internal static Bitmap newProject => Blank(32, 32);
        internal static Bitmap openProject => Blank(32, 32);
        internal static Bitmap toolbar_function_delete_icon => Blank(16, 16);
        internal static Bitmap toolbar_function_icon => Blank(16, 16);
        internal static Bitmap toolbar_lookup_delete_icon => Blank(16, 16);
        internal static Bitmap toolbar_lookup_icon => Blank(16, 16);
    }
}
