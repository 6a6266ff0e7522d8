/*
 * Reads one XML attribute as a string, an int or a long, parsing numbers with the invariant
 * culture.
 */
using System;
using System.Xml;
using System.Linq.Expressions;
using System.Xml.XPath;

namespace Belverel.DataSync.Run
{
    public static class XmlHelper
    {
        public static T GetAttributeVal<T>(XmlReader reader, String name)
        {
            object v = reader.GetAttribute(name);

            // A missing attribute gives default(T): null for string and 0 for the number types.
            // Any other T also gets default(T).
            if (v == null) { return default(T); }

            if (typeof(T) == typeof(string))
            {
                return (T)v;
            }
            else if (typeof(T) == typeof(System.Int32))
            {
                // Boxed to object first so it can be cast to T. For example, "42" with T as int
                // yields 42, while non-numeric text throws FormatException.
                object iv = System.Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture);
                return (T)iv;
            }
            else if (typeof(T) == typeof(System.Int64))
            {
                object iv = System.Convert.ToInt64(v, System.Globalization.CultureInfo.InvariantCulture);
                return (T)iv;
            }
            return default(T);
        }
    }
}
