/*
 * Sets up global MVC behaviour at startup: the JSON error filter, Json.NET in place of the
 * built-in JSON value provider, an optional SSL filter, and trimming of bound string values.
 */
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new MyHandleErrorAttribute()); //Ensure JSON calls get back an correct JSON Error

            // The built-in JSON provider is removed so that JSON request bodies are only parsed by
            // JsonDotNetValueProviderFactory.
            ValueProviderFactories.Factories.Remove(ValueProviderFactories.Factories.OfType<JsonValueProviderFactory>().FirstOrDefault());
            ValueProviderFactories.Factories.Add(new JsonDotNetValueProviderFactory());

            // SSLFilterAttribute is added only when the "UseSSL" app setting reads as true.
            if (BooleanHelper.GetBoolValue(ConfigurationManager.AppSettings["UseSSL"]))
            {
                filters.Add(new SSLFilterAttribute());
            }

            ModelBinders.Binders.Add(typeof(string), new TrimModelBinder());
        }
    }
}
