/*
 * Typed lookups in ASP.NET global resources. Overloads without a file name use the "Resources"
 * class, ResourceKey overloads look up the key by its ToString name, and the string overloads call
 * the generic ones with T as string.
 */
using System;
using System.Web;

namespace Belverel.Console.Web.Library
{
    public static class Resources
    {
        public static T GetResource<T>(ResourceKey key)
        {
            return GetResource<T>("Resources", key.ToString());
        }

        public static T GetResource<T>(string file, ResourceKey key)
        {
            // The returned object is cast directly to T, so asking for a type the resource does
            // not hold throws InvalidCastException.
            return (T)HttpContext.GetGlobalResourceObject(file, key.ToString());
        }

        public static string GetResource(string file, ResourceKey key)
        {
            return GetResource<string>(file, key.ToString());
        }

        public static string GetResource(ResourceKey key)
        {
            return GetResource<string>(key.ToString());
        }

        public static T GetResource<T>(string name)
        {
            return GetResource<T>("Resources", name);
        }

        public static T GetResource<T>(string file, string name)
        {
            return (T)HttpContext.GetGlobalResourceObject(file, name);
        }

        public static string GetResource(string file, string name)
        {
            return GetResource<string>(file, name);
        }

        public static string GetResource(string name)
        {
            return GetResource<string>(name);
        }
    }
}
