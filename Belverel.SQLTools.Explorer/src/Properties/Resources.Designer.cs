using System.Globalization;
using System.Resources;

namespace Belverel.SQLTools.Explorer.Properties
{
    /// <summary>
    /// Strongly typed access to the strings of Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Belverel.SQLTools.Explorer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ApplicationName
        {
            get { return ResourceManager.GetString("ApplicationName", resourceCulture); }
        }

        internal static string SplashImage
        {
            get { return ResourceManager.GetString("SplashImage", resourceCulture); }
        }

        internal static string BelverelBuyLink
        {
            get { return ResourceManager.GetString("BelverelBuyLink", resourceCulture); }
        }

        internal static string BelverelWebLink
        {
            get { return ResourceManager.GetString("BelverelWebLink", resourceCulture); }
        }

        internal static string BelverelHelpLink
        {
            get { return ResourceManager.GetString("BelverelHelpLink", resourceCulture); }
        }

        internal static string BelverelHelpFile
        {
            get { return ResourceManager.GetString("BelverelHelpFile", resourceCulture); }
        }

        internal static string BelverelHelpReference
        {
            get { return ResourceManager.GetString("BelverelHelpReference", resourceCulture); }
        }

        internal static string BelverelWebServices
        {
            get { return ResourceManager.GetString("BelverelWebServices", resourceCulture); }
        }
    }
}
