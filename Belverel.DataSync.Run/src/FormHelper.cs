/*
 * Static helpers that give a WinForms form a dialog look (no minimise or maximise box, hidden from
 * the taskbar, application icon). They also set a form's or control's font to the system menu font
 * for its current DPI.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class FormHelper
{
    public FormHelper()
    {
    }

    public static void ConfigureDialogStyle(Form frm)
    {
        frm.MinimizeBox = false;
        frm.MaximizeBox = false;
        frm.ShowInTaskbar = false;
        frm.ControlBox = true;
        frm.Icon = GetFormIcon();
    }


    public static void ApplyMenuFontToForm(Form frm)
    {
        frm.Font = SystemInformation.GetMenuFontForDpi(frm.DeviceDpi);
    }

    public static void ApplyMenuFont(Control ctl)
    {
        ctl.Font = SystemInformation.GetMenuFontForDpi(ctl.DeviceDpi);
    }

    public static Icon GetFormIcon()
    {
        // Every call creates a new Icon from the embedded resource stream. Callers each get their
        // own instance.
        return new Icon(typeof (FormHelper).Assembly.GetManifestResourceStream("Belverel.DataSync.Run.datasync.run.ico"));
    }
}
