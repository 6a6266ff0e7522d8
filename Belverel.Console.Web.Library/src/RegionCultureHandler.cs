/*
 * Sets the current thread's culture and UI culture from a culture name such as "en-GB". A null or
 * empty name changes nothing, and an unknown name is ignored because the exception is caught.
 */
using System.Globalization;
using System.Threading;

namespace Belverel.Console.Web.Library
{
    public class RegionCultureHandler
    {
        public static void SetRegionCulture(string region)
        {
            if (!string.IsNullOrEmpty(region))
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(region);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(region);
                }
                catch (System.SystemException)
                {}
            }
        }
    }
}
