/*
 * Creates a ConsoleService from a Service record. It resolves the record's Type string to a
 * runtime type and runs a matching constructor; when the type name does not resolve, it returns
 * null.
 */
using System;
using System.Globalization;
using System.Reflection;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;

namespace Belverel.Console.Library.Factories
{
    public static class ServiceHandlerFactory
    {
        public static ConsoleService GetHandler(IServiceContainer container, Service service)
        {
            Type t = Type.GetType(service.Type);
            if (t != null)
                return t.InvokeMember(t.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, null, new object[] { service.ID, service.Name, service.DependencyName, container }, CultureInfo.CurrentCulture) as ConsoleService;

            return null;
        }
        
    }
}
