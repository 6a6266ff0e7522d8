/*
 * Walks XML text or streams element by element and reads typed attribute values from the current
 * element. The ForEach methods hand each element's name and the positioned reader to a callback,
 * which can call the attribute getters to pull string, int or long values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

public static class XmlHelpers
{
    public static void ForEachElement(string xmlData, Action<string, XmlReader> action)
    {
        // Null or empty input invokes no callback.
        if (!string.IsNullOrEmpty(xmlData))
        {
            using (var xr = new StringReader(xmlData))
            {
                // A null XmlResolver keeps the reader from fetching external resources the
                // document refers to.
                XmlReader reader = new XmlTextReader(xr) { XmlResolver = null };

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        action(reader.Name, reader);
                    }
                }
            }
        }
    }

    public static void ForEachElementWhile(Stream xmlData, Func<string, XmlReader, bool> action)
    {
        XmlReader reader = new XmlTextReader(xmlData) { XmlResolver = null };

        while (reader.Read())
        {
            // Returning false from the callback ends the walk at that element; the stream is left
            // open for the caller.
            if (reader.NodeType == XmlNodeType.Element && !action(reader.Name, reader))
            {
                break;
            }
        }
    }

    /// <summary>
    /// A missing attribute yields default(T); only string, int and long are converted, and any
    /// other T gets default(T) even when the attribute exists. Numbers parse with the invariant
    /// culture, so "42" gives 42, and malformed text makes Convert throw.
    /// </summary>
    public static T GetAttributeOrDefault<T>(XmlReader reader, string att)
    {
        var attribute = reader.GetAttribute(att);

        if (attribute == null)
            return default(T);

        if (typeof(T) == typeof(string))
            return (T)(object)attribute;

        if (typeof(T) == typeof(int))
            return (T)(object)Convert.ToInt32(attribute, CultureInfo.InvariantCulture);

        if (typeof(T) == typeof(long))
            return (T)(object)Convert.ToInt64(attribute, CultureInfo.InvariantCulture);

        return default(T);
    }

    /// <summary>
    /// Uses the same conversion rules as GetAttributeOrDefault, but the caller's defaultValue
    /// replaces default(T) for missing attributes and unsupported types.
    /// </summary>
    public static T GetAttributeOrFallback<T>(XmlReader reader, string att, T defaultValue)
    {
        var attribute = reader.GetAttribute(att);

        if (attribute == null)
            return defaultValue;

        if (typeof(T) == typeof(string))
            return (T)(object)attribute;

        if (typeof(T) == typeof(int))
            return (T)(object)Convert.ToInt32(attribute, CultureInfo.InvariantCulture);

        if (typeof(T) == typeof(long))
            return (T)(object)Convert.ToInt64(attribute, CultureInfo.InvariantCulture);

        return defaultValue;
    }
}
