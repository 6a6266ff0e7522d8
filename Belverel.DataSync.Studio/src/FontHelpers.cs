/*
 * Returns a newly created 10-point regular Font of a looked-up family on every call. The three
 * Apply methods each assign such a fresh Font to the given form or control.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Drawing;

public static class FontHelpers
{
    public static Font DefaultFont()
    {
        return new Font(StringLookup.Get(-85471302), 10f, FontStyle.Regular);
    }

    public static void ApplyDefaultFont(Form form)
    {
        form.Font = FontHelpers.DefaultFont();
    }

    public static void ApplyDefaultFont(Control control)
    {
        control.Font = FontHelpers.DefaultFont();
    }

    public static void ApplyFontToControl(Control control)
    {
        control.Font = FontHelpers.DefaultFont();
    }
}
