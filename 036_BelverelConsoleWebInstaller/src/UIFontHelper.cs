using System.Windows.Forms;

namespace Belverel.Console.Web.Installer
{
    // To get .Net 5 or later WinForm app to use the new font.
    public static class UIFontHelper
    {
        /// <summary>
        /// Uses the system menu font at the form's own DPI so the text matches the OS font on
        /// high-DPI displays.
        /// </summary>
        public static void SetFont(Form form)
        {
            form.Font = SystemInformation.GetMenuFontForDpi(form.DeviceDpi);
        }

        public static void SetFont(Control control)
        {
            control.Font = SystemInformation.GetMenuFontForDpi(control.DeviceDpi);
        }
    }
}
