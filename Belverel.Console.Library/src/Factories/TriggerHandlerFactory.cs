/*
 * Creates a trigger handler by reflection from a type name and initialises it with six of the
 * container's services.
 */
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System.Globalization;
using System.Reflection;

namespace Belverel.Console.Library.Factories
{
    public static class TriggerHandlerFactory
    {
        public static TriggerHandler GetHandler(IServiceContainer container, string name)
        {
            // Without throwOnError, an unresolved name gives null, and the method then returns
            // null.
            var handlerType = System.Type.GetType(name);

            if (handlerType != null)
            {
                // Runs the parameterless constructor, public or not. A type that is not a
                // TriggerHandler becomes null, and the Init call then throws.
                var handler = handlerType.InvokeMember(handlerType.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null, CultureInfo.InvariantCulture) as TriggerHandler;

                handler.Init(container.SettingsService, container.DataService, container.LogService, container.ConnectionLibraryService, container.SecurityService, container.SecurityServiceForDataSync);
                return handler;
            }

            return null;
        }
    }
}
