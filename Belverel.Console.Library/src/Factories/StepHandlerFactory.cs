/*
 * Creates a step handler by reflection from a type name, initialises it with the container's
 * services and returns it.
 */
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;


namespace Belverel.Console.Library.Factories
{
    public static class StepHandlerFactory
    {
        public static StepHandler GetHandler(IServiceContainer container, string name)
        {
            // With throwOnError set to true, a name that cannot be resolved throws rather than
            // returning null. Types outside the calling assembly and the core library need an
            // assembly-qualified name.
            var handlerType = System.Type.GetType(name, true);

            if (handlerType != null)
            {
                // CreateInstance with non-public binding runs the parameterless constructor even
                // if it is not public. A type that is not a StepHandler casts to null, and the
                // next line then throws.
                var handler = handlerType.InvokeMember(handlerType.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.CreateInstance, null, null, null, System.Globalization.CultureInfo.CurrentCulture) as StepHandler;
                // Init passes nine services from the container and must run before the handler is
                // used.
                handler.Init(container.SettingsService, container.DataService, container.LogService, container.ConnectionLibraryService, container.SecurityService, container.SecurityServiceForDataSync, container.ConsoleControlService, container.ChangeSetService, container.EmailService);
                return handler;
            }

            return null;
        }
    }
}
