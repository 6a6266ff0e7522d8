using System.Windows.Forms;

namespace Belverel.BDC.Studio
{
    class UIHelper
    {
        /// <summary>
        /// Gives a fixed dialog look with only the close box shown, kept off the taskbar, in the
        /// application font.
        /// </summary>
        public static void SetDialogDefaults(Form form)
        {
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.ControlBox = true;
            form.Font = Global.Instance.DefaultFont;
        }

        /// <summary>
        /// Uses the application font for a page or control.
        /// </summary>
        public static void SetControlDefaults(Control control)
        {
            control.Font = Global.Instance.DefaultFont;
        }
    }
}
