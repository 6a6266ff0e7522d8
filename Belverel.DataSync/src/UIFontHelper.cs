using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync
{
    /// <summary>
    /// Gives forms and controls the system menu font so their text matches the OS font (the same body as
    /// 036's Belverel.Console.Web.Installer.UIFontHelper; GetMenuFontForDpi is missing from Mono's WinForms).
    /// </summary>
    public static class UIFontHelper
    {
        public static Font Font => SystemInformation.MenuFont;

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
