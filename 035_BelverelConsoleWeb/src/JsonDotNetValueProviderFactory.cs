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
        /// <summary>
        /// Returning null lets MVC fall back to the other providers, which happens for non-JSON
        /// content, an opted-out request or an empty body.
        /// </summary>
        public override IValueProvider GetValueProvider(ControllerContext controllerContext)
        {
            if (controllerContext == null)
                throw new ArgumentNullException("controllerContext");

            // ContentType is dereferenced directly, so the method relies on it being non-null.
            if (!controllerContext.HttpContext.Request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                return null;

            // A request can bypass this provider by setting the "SkipJsonValueProvider" key in
            // HttpContext.Items, for example when the body is read elsewhere.
            if (controllerContext.HttpContext.Items.Contains("SkipJsonValueProvider")) return null;

            // The request stream is read to its end here.
            var requestStream = new StreamReader(controllerContext.HttpContext.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrWhiteSpace(requestStream))
            {
                // Deserialising into ExpandoObject yields nested dictionaries, so names like "a.b"
                // or arrays can be resolved by the dictionary provider.
                object jsonData = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(requestStream, new ExpandoObjectConverter());
                return new DictionaryValueProvider<object>((System.Collections.Generic.IDictionary<string, object>)jsonData, CultureInfo.CurrentCulture);
            }

            return null;
        }
    }
}
