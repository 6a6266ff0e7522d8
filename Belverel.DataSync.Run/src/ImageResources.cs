using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ImageResources
{
    private static System.Resources.ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal ImageResources()
    {
    }

    internal static System.Resources.ResourceManager ResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new System.Resources.ResourceManager(ResourceStrings.GetString(-1051511140), typeof(ImageResources).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static Bitmap GetBitmapOne()
    {
        return (Bitmap)ResourceManager().GetObject(ResourceStrings.GetString(-1051511159), resourceCulture);
    }

    internal static Bitmap GetBitmapTwo()
    {
        return (Bitmap)ResourceManager().GetObject(ResourceStrings.GetString(-1051511111), resourceCulture);
    }

    internal static Bitmap GetBitmapThree()
    {
        return (Bitmap)ResourceManager().GetObject(ResourceStrings.GetString(-1051511128), resourceCulture);
    }

    internal static Bitmap GetBitmapFour()
    {
        return (Bitmap)ResourceManager().GetObject(ResourceStrings.GetString(-1051511077), resourceCulture);
    }
}
