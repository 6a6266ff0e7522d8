using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    internal static class ControlExtensions
    {
        /// <summary>
        /// Gives a control the system font (UIFontHelper).
        /// </summary>
        public static void SetFont(this Control control)
        {
            UIFontHelper.SetFont(control);
        }
    }
}
