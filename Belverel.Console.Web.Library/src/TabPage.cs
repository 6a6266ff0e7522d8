/*
 * Enumerates thirteen tab pages, Home through UserProfiles, as named values for selecting a
 * console tab.
 */
namespace Belverel.Console.Web.Library
{
    public enum TabPage
    {
        Home,
        Projects,
        Reporting,
        Triggers,
        Log,
        Services,
        Settings,
        Help,
        Dashboards,
        Apps,
        ProjectsTab,
        SystemServices,
        UserProfiles
    }
}
