using System;
using System.Reflection;
using System.Web.Mvc;
using Belverel.Console.Library;

namespace Belverel.Console.Web.Library.ModelBinders
{
    /// <summary>
    /// Builds view models whose constructor takes the handling controller's TimeZoneManager, so bound
    /// dates convert to local time (the generic form of RegistryItemViewModelBinder).
    /// </summary>
    public class TimezoneModelBinder<T> : DefaultModelBinder
    {
        protected override object CreateModel(ControllerContext controllerContext, ModelBindingContext bindingContext, Type modelType)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.Instance;

            var controller = controllerContext.Controller;

            var timeZoneManager = controller.GetType().InvokeMember("TimeZoneManager", flags, null, controller, null) as TimeZoneManager;

            if (timeZoneManager != null)
                return Activator.CreateInstance(typeof(T), timeZoneManager);

            // Default Behavior
            return base.CreateModel(controllerContext, bindingContext, modelType);
        }
    }
}
