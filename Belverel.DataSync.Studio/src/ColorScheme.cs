/*
 * Supplies a fixed set of colours through IColorScheme, each getter returning a constant or a new
 * RGB value and holding no state. Several roles share a colour: Foreground and Disabled match,
 * Hover and Link are white, Border and Header are black, and Pressed and Error match.
 */
using System.Drawing;

public sealed class ColorScheme : IColorScheme
{
    public ColorScheme()
    {
    }

    public Color Background
    {
        get { return Color.FromArgb(93, 107, 153); }
    }

    public Color Foreground
    {
        get { return Color.FromArgb(245, 204, 132); }
    }

    public Color Border
    {
        get { return Color.Black; }
    }

    public Color Selection
    {
        get { return Color.FromArgb(54, 78, 111); }
    }

    public Color Hover
    {
        get { return Color.White; }
    }

    public Color Pressed
    {
        get { return Color.FromArgb(206, 212, 221); }
    }

    public Color Disabled
    {
        get { return Color.FromArgb(245, 204, 132); }
    }

    public Color Header
    {
        get { return Color.Black; }
    }

    public Color Grid
    {
        // Lies between Background (93,107,153) and Selection (54,78,111) in every channel.
        get { return Color.FromArgb(64, 86, 141); }
    }

    public Color Link
    {
        get { return Color.White; }
    }

    public Color Error
    {
        get { return Color.FromArgb(206, 212, 221); }
    }

    public Color Warning
    {
        get { return Color.FromArgb(155, 167, 183); }
    }

    public Color Accent
    {
        get { return Color.FromArgb(70, 90, 125); }
    }
}
