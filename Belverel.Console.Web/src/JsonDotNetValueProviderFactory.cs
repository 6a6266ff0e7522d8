/*
 * Lets MVC actions bind JSON request bodies parsed by Json.NET. A body is deserialised into nested
 * dictionaries and lists, flattened into dotted and indexed keys, and served through a
 * case-insensitive dictionary value provider. A null result tells MVC to use the other factories.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belverel.Console.Web
{
    /// <summary>
    /// Uses JSON.Net instead of the native .NET JSON deserializer
    /// </summary>
    public sealed class JsonDotNetValueProviderFactory : ValueProviderFactory
    {
        public override IValueProvider GetValueProvider(ControllerContext controllerContext)
        {
            if (controllerContext == null)
                throw new ArgumentNullException("controllerContext");

            // Requests whose content type does not start with "application/json" are left to other
            // providers.
            if (!controllerContext.HttpContext.Request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                return null;

            // A "SkipJsonValueProvider" entry in the request's Items turns this provider off for
            // that request.
            if (controllerContext.HttpContext.Items.Contains("SkipJsonValueProvider")) return null;

            // The whole input stream is read as text, and an empty or whitespace-only body yields
            // null.
            var requestStream = new StreamReader(controllerContext.HttpContext.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrWhiteSpace(requestStream))
            {
                // Deserialising into ExpandoObject yields nested dictionaries, which are flattened
                // into names like "a.b" or "a[0]" so the dictionary provider can resolve them.
                object jsonData = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(requestStream, new ExpandoObjectConverter());
                // Keys compare without regard to case, so "userName" and "UserName" bind the same
                // value.
                var backingStore = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                AddToBackingStore(backingStore, string.Empty, jsonData);
                return new DictionaryValueProvider<object>(backingStore, CultureInfo.CurrentCulture);
            }

            return null;
        }

        /// <summary>
        /// Recurses through dictionaries and lists and stores leaf values under their full path.
        /// Example: {"a":{"b":[1,2]}} gives "a.b[0]" = 1 and "a.b[1]" = 2. A top-level array gets
        /// keys like "[0]", null leaves are stored as null, and a repeated key keeps the last
        /// value.
        /// </summary>
        private static void AddToBackingStore(System.Collections.Generic.IDictionary<string, object> backingStore, string prefix, object value)
        {
            var dictionary = value as System.Collections.Generic.IDictionary<string, object>;
            if (dictionary != null)
            {
                foreach (var entry in dictionary)
                    AddToBackingStore(backingStore, string.IsNullOrEmpty(prefix) ? entry.Key : prefix + "." + entry.Key, entry.Value);
                return;
            }

            var list = value as System.Collections.IList;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                    AddToBackingStore(backingStore, prefix + "[" + i.ToString(CultureInfo.InvariantCulture) + "]", list[i]);
                return;
            }

            backingStore[prefix] = value;
        }
    }
}
