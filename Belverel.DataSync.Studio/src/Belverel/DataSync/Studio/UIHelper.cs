/*
 * Shared WinForms helpers that give dialogs uniform window chrome, the application icon and the
 * shared UI font.
 */
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Studio.Controls;

namespace Belverel.DataSync.Studio
{
    class UIHelper
    {
        /// <summary>
        /// Leaves only the close box, keeps the dialog out of the taskbar and applies the embedded
        /// application icon.
        /// </summary>
        public static void SetDialogDefaults(Form form)
        {
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.ControlBox = true;
            form.Icon = AppIcon;
        }

        public static void SetFont(Form form)
        {
            Belverel.DataSync.UIFontHelper.SetFont(form);
        }

        public static void SetMenuFont(Control control)
        {
            Belverel.DataSync.UIFontHelper.SetFont(control);
        }

        /// <summary>
        /// Each read builds a new Icon from the embedded resource stream.
        /// </summary>
        public static Icon AppIcon
        {
            get
            {
                return new Icon(typeof(UIHelper).Assembly.GetManifestResourceStream("Belverel.DataSync.Studio.App.ico"));
            }
        }
    }

}
