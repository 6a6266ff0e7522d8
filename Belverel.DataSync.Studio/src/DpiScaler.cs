/*
 * Maps layout values to a display scale factor in two fixed steps: they stay unchanged up to 1,
 * are multiplied by 1.5 above 1, and are doubled from 2 upward.
 */
using System.Drawing;
using System.Windows.Forms;
using System;

internal sealed class DpiScaler {
    public static int ScaleInt(int value, float scale) {
        var result = value;
        if (value == 0) return result;
        // Any scale between 1 and 2 uses 1.5. For 75 at scale 1.25 this gives 112.5, which
        // Math.Round takes to the even 112.
        if (scale > 1f) result = (int)Math.Round(value * 1.5f);
        if (scale >= 2f) result = value * 2;
        return result;
    }

    public static Size ScaleSize(Size size, float scale) {
        var result = size;
        if (scale > 1f) result = new Size((int)Math.Round(size.Width * 1.5f), (int)Math.Round(size.Height * 1.5f));
        if (scale >= 2f) result = new Size((int)Math.Round(size.Width * 2f), (int)Math.Round(size.Height * 2f));
        return result;
    }

    public static Point ScalePoint(Point point, float scale) {
        var result = point;
        if (scale > 1f) result = new Point((int)Math.Round(point.X * 1.5f), (int)Math.Round(point.Y * 1.5f));
        if (scale >= 2f) result = new Point((int)Math.Round(point.X * 2f), (int)Math.Round(point.Y * 2f));
        return result;
    }

    /// <summary>
    /// Rewrites each column width in place, so calling this twice scales the widths twice.
    /// </summary>
    public static void ScaleColumns(ListView listView, float scale) {
        foreach (ColumnHeader column in listView.Columns) column.Width = ScaleInt(column.Width, scale);
    }
}
