/*
 * Creates objects through reflection from a Type or an assembly-qualified type name, and builds a
 * "FullName, AssemblyName" string for a type.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Belverel.DataSync
{
    public static class InstanceHelper
    {
        public static T CreateInstance<T>(string typeName, params object[] args) where T : class
        {
            // Passing true to Type.GetType makes it throw when the name cannot be resolved,
            // instead of returning null.
            return CreateInstance<T>(Type.GetType(typeName, true), args);
        }

        public static T CreateInstance<T>(Type type, params object[] args) where T : class
        {
            // The public constructor that matches args is invoked, and the "as T" cast yields null
            // when the created object is not a T.
            return type.InvokeMember(type.Name,
                BindingFlags.CreateInstance |
                BindingFlags.Instance |
                BindingFlags.Public,
                null, null, args,
                CultureInfo.CurrentCulture) as T;
        }

        public static string GetTypeNameString(Type type)
        {
            AssemblyName name = type.Assembly.GetName();
            return type.FullName + ", " + name.Name;
        }

    }
}
