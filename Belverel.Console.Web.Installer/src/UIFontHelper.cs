using System.Windows.Forms;

namespace Belverel.Console.Web.Installer
{
    // To get .Net 5 or later WinForm app to use the new font.
    public static class UIFontHelper
    {
        /// <summary>
        /// Uses the system menu font so the text matches the OS font. (GetMenuFontForDpi and
        /// DeviceDpi are missing from Mono's WinForms, so the plain menu font is taken.)
        /// </summary>
        public static void SetFont(Form form)
        {
            form.Font = SystemInformation.MenuFont;
        }

        public static void SetFont(Control control)
        {
            control.Font = SystemInformation.MenuFont;
        }
    }
}
