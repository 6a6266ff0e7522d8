/*
 * Builds WinForms image lists from embedded PNG resources. The icon size and the resource set are
 * chosen by a DPI scale factor, where 1.0 means 96 DPI. CreateImageList takes the factor directly,
 * while GetImageStream first converts a raw DPI value. GetResourceStream looks up the scaled
 * resource names first and falls back to the unscaled set.
 */
using System.IO;
using System.Windows.Forms;

internal sealed class ImageListFactory
{
    public ImageListFactory()
    {
    }
    
    /// <summary>
    /// Factor up to 1 gives 16 px, above 1 gives 24 px, and 2 or more gives 32 px. For example, 144
    /// DPI is a factor of 1.5, which gives 24 px.
    /// </summary>
    public static ImageList CreateImageList(string[] fileNames, float dpi)
    {
        ImageList newList = new ImageList();
        newList.ColorDepth = ColorDepth.Depth32Bit;
        newList.ImageSize = new System.Drawing.Size(16, 16);

        if (dpi > 1f)
        {
            newList.ImageSize = new System.Drawing.Size(24, 24);
        }

        if (dpi >= 2f)
        {
            newList.ImageSize = new System.Drawing.Size(32, 32);
        }

        foreach (string filename in fileNames)
        {
            newList.Images.Add(System.Drawing.Image.FromStream(GetResourceStream(filename, dpi)));
        }

        return newList;
    }

    public static Stream GetImageStream(string fileName, int dpi)
    {
        // Integer DPI is divided by 96f, so 192 gives 2.0 and 120 gives 1.25.
        return GetResourceStream(fileName, dpi / 96f);
    }

    protected static Stream GetResourceStream(string fileName, float dpi)
    {
        // At a factor of 2 or more, the first name is tried, then the second (2 is also above 1),
        // then the unscaled name. If the last lookup also finds nothing, null is returned to the
        // caller.
        if (dpi >= 2f)
        {
            Stream resourceStream =
                typeof (ImageListFactory).Assembly.GetManifestResourceStream(
                    "Belverel.DataSync.Run.Resources.potrace_outline_100_colors_x2.png.dpi." + fileName);

            if (resourceStream != null && resourceStream != null)
            {
                return resourceStream;
            }
        }

        if (dpi > 1f)
        {
            Stream resourceStream2 =
                typeof (ImageListFactory).Assembly.GetManifestResourceStream(
                    "Belverel.DataSync.Run.Resources.potrace_outline_100_colors_x3.png.dpi." + fileName);

            if (resourceStream2 != null && resourceStream2 != null)
            {
                return resourceStream2;
            }
        }

        return typeof (ImageListFactory).Assembly.GetManifestResourceStream("Belverel.DataSync.Run.Resources.potrace_outline_100_colors.png." + fileName);
    }
}
