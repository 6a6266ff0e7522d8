/*
 * Creates objects by reflection from a Type or a type name, and builds "FullName,AssemblyName"
 * strings for types.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Belverel.DataSync.Core
{
    public static class InstanceHelper
    {
        public static T CreateInstance<T>(String typeName, params object[] args)
            where T : class
        {
            // Type.GetType is called with throwOnError true, so an unknown name throws instead of
            // yielding null.
            return CreateInstance<T>(Type.GetType(typeName, true), args);
        }

        public static T CreateInstance<T>(Type type, params object[] args)
            where T : class
        {
            // Invokes the public constructor that matches args. The result is cast with as, so an
            // instance that isn't a T comes back as null.
            return type.InvokeMember(type.Name,
                                     BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public, null, null,
                                     args, CultureInfo.CurrentCulture) as T;
        }

        public static string GetTypeNameString(Type type)
        {
            AssemblyName name = type.Assembly.GetName();
            return type.FullName + "," + name.Name;
        }
    }
}
