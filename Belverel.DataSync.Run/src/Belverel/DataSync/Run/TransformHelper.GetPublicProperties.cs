/*
 * Lazily yields the public properties of a type that are marked with HandlerPropertyAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;

namespace Belverel.DataSync.Run
{
    public static partial class TransformHelper
    {
      public static IEnumerable<PropertyInfo> GetPublicProperties( Type type )
      {
        // The parameterless GetProperties covers public properties only.
        var props = type.GetProperties();

        foreach(var p in props)
        {
          if (p.GetCustomAttributes(typeof(Handlers.HandlerPropertyAttribute)).Any())
            yield return p;
        }
      }
    }
}
