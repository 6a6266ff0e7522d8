/*
 * Registers the "Settings" MVC area and its default route, mapping
 * "Settings/{controller}/{action}/{id}" with action defaulting to Index and id optional.
 */
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings
{
    public class SettingsAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Settings";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Settings_default",
                "Settings/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
