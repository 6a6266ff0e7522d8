/*
 * Builds ImageLists from embedded resources, with the image size and resource-name prefix chosen
 * by a DPI scale factor. The padded variant draws each icon into a wider bitmap. SaveImages writes
 * every image in a list to files under a fixed folder.
 */
using System.IO;
using System.Windows.Forms;
using System.Drawing;

internal sealed class ImageListLoader
{
    public static void SaveImages(ImageList imageList)
    {
        for (int index = 0; index < imageList.Images.Count; index++)
        {
            Image image = imageList.Images[index];
            // Each file name is built from the format string and the image's index, so image 0 and
            // image 1 land in different files.
            image.Save(Path.Combine(StringLookup.o(-85515720), string.Format(StringLookup.o(-85515584), index)));
        }
    }

    public static ImageList LoadImageList(string[] names, float scale)
    {
        ImageList imageList = new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit,
            ImageSize = new Size(16, 16)
        };
        // Sizes step from 16 to 24 above scale 1 and to 32 at scale 2 or more. For example, 1.5
        // gives 24x24, and 2.0 passes both checks and ends at 32x32.
        if (scale > 1f)
        {
            imageList.ImageSize = new Size(24, 24);
        }
        if (scale >= 2f)
        {
            imageList.ImageSize = new Size(32, 32);
        }
        foreach (string name in names)
        {
            imageList.Images.Add(Image.FromStream(ImageListLoader.OpenImageStream(name, scale)));
        }
        return imageList;
    }

    public static ImageList LoadImageListWithPadding(string[] names, int padding, float scale)
    {
        ImageList imageList = new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit,
            ImageSize = new Size(16 + padding, 16)
        };
        // The 16-pixel width above uses the unscaled padding. For larger sizes the padding is
        // scaled by DpiScaler, and that scaled value is also the drawing offset below.
        padding = DpiScaler.ScaleInt(padding, scale);
        if (scale > 1f)
        {
            imageList.ImageSize = new Size(24 + padding, 24);
        }
        if (scale >= 2f)
        {
            imageList.ImageSize = new Size(32 + padding, 32);
        }
        foreach (string name in names)
        {
            Bitmap bitmap = new Bitmap(imageList.ImageSize.Width, imageList.ImageSize.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // The icon is drawn offset right by the padding inside a new, initially
                // transparent 32-bit ARGB bitmap, which leaves an empty strip on the left.
                graphics.DrawImage(Image.FromStream(ImageListLoader.OpenImageStream(name, scale)), new Rectangle(padding, 0, imageList.ImageSize.Width - padding, imageList.ImageSize.Height));
            }
            imageList.Images.Add(bitmap);
        }
        return imageList;
    }

    /// <summary>
    /// Turns dpi into a scale against 96; for example, 144 gives 1.5.
    /// </summary>
    public static Stream OpenImageStream(string name, int dpi)
    {
        return ImageListLoader.OpenImageStream(name, (float)dpi / 96f);
    }

    /// <summary>
    /// Tries the largest resource prefix first and falls back step by step. At scale 2 the order is
    /// large, then medium, then base.
    /// </summary>
    public static Stream OpenImageStream(string name, float scale)
    {
        if (scale >= 2f)
        {
            Stream largeStream = typeof(ImageListLoader).Assembly.GetManifestResourceStream(StringLookup.o(-85515562) + name);
            if (largeStream != null && largeStream != null)
            {
                return largeStream;
            }
        }
        if (scale > 1f)
        {
            Stream mediumStream = typeof(ImageListLoader).Assembly.GetManifestResourceStream(StringLookup.o(-85515639) + name);
            if (mediumStream != null && mediumStream != null)
            {
                return mediumStream;
            }
        }
        // GetManifestResourceStream returns null when no resource has this name.
        return typeof(ImageListLoader).Assembly.GetManifestResourceStream(StringLookup.o(-85474699) + name);
    }
}
