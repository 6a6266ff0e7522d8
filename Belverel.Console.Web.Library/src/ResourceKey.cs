/*
 * Declares a single resource key, ApplicationName, as an enum member.
 */
namespace Belverel.Console.Web.Library
{
    public enum ResourceKey
    {
        ApplicationName
    }
}
