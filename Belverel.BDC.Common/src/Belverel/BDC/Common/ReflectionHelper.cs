/*
 * Inspects a loaded assembly by reflection to find a SOAP client proxy type, the web methods it
 * exposes and the other types it defines. GetServiceMethods(Assembly) chains GetServiceMethod to
 * locate the proxy type and then GetServiceMethods(Type) to list its methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Services.Protocols;
using System.ComponentModel;

namespace Belverel.BDC.Common
{
    public class ReflectionHelper
    {
        public ReflectionHelper()
        {

        }

        public bool IsServiceType(Type type)
        {
            // IsSubclassOf is strict, so SoapHttpClientProtocol itself does not count, only types
            // deriving from it.
            return type.IsSubclassOf(typeof(SoapHttpClientProtocol));
        }

        public Type GetServiceMethod(Assembly assembly)
        {
            // Returns the first match in GetTypes order, so further proxy types in the same
            // assembly are ignored; null when there is none.
            foreach (Type type in assembly.GetTypes())
            {
                if (IsServiceType(type))
                {
                    return type;
                }
            }

            return null;
        }

        public List<MethodInfo> GetServiceMethods(Assembly assembly)
        {
            Type service = GetServiceMethod(assembly);

            return GetServiceMethods(service);
        }

        public List<MethodInfo> GetServiceMethods(Type type)
        {
            List<MethodInfo> l = new List<MethodInfo>();

            foreach (MethodInfo mi in type.GetMethods())
            {
                // inherit is false, so only the attribute declared on that method counts;
                // GetMethods() covers public instance and static methods, inherited ones included.
                object[] attribList = mi.GetCustomAttributes(typeof(SoapDocumentMethodAttribute), false);
                if ((attribList != null) && (attribList.Length > 0))
                {
                    l.Add(mi);
                }
            }

            return l;
        }

        public List<PropertyInfo> GetObjectProperties(Type type)
        {
            List<PropertyInfo> l = new List<PropertyInfo>();

            foreach (PropertyInfo pi in type.GetProperties())
            {
                l.Add(pi);
            }

            return l;
        }

        public List<Type> GetObjects(Assembly assembly)
        {
            List<Type> l = new List<Type>();

            foreach (Type type in assembly.GetTypes())
            {
                // Excludes types derived from AsyncCompletedEventArgs and every delegate type; all
                // other types, the proxy class included, are returned.
                if (!type.IsSubclassOf(typeof(AsyncCompletedEventArgs))
                    && !type.IsSubclassOf(typeof(MulticastDelegate)))
                {
                    l.Add(type);
                }
            }

            return l;
        }
    }
}
