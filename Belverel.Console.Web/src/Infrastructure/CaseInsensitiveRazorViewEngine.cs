using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;

[assembly: PreApplicationStartMethod(typeof(Belverel.Console.Web.CaseInsensitiveRazorViewEngine), nameof(Belverel.Console.Web.CaseInsensitiveRazorViewEngine.Register))]

namespace Belverel.Console.Web
{
    /// <summary>
    /// The Razor view engine, finding views whatever the case of the URL they come from: the routes
    /// give lowercase controller and action names, and file names are case-sensitive on this host.
    /// </summary>
    public class CaseInsensitiveRazorViewEngine : RazorViewEngine
    {
        public static void Register()
        {
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new CaseInsensitiveRazorViewEngine());
        }

        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            return Resolve(virtualPath) != null;
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return base.CreateView(controllerContext, Resolve(viewPath) ?? viewPath, string.IsNullOrEmpty(masterPath) ? masterPath : Resolve(masterPath) ?? masterPath);
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return base.CreatePartialView(controllerContext, Resolve(partialPath) ?? partialPath);
        }

        /// <summary>
        /// The stored path of an app-relative file path ("~/Views/home/index.cshtml"), matching each
        /// part without regard to case; null when there is no such file.
        /// </summary>
        public static string Resolve(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath) || !virtualPath.StartsWith("~/", StringComparison.Ordinal))
                return null;

            var physical = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
            var parts = virtualPath.Substring(2).Split('/');
            var resolved = new string[parts.Length];

            for (var i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(physical))
                    return null;

                var last = i == parts.Length - 1;
                var entries = last ? Directory.GetFiles(physical) : Directory.GetDirectories(physical);
                var match = entries.Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, parts[i], StringComparison.Ordinal))
                    ?? entries.Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, parts[i], StringComparison.OrdinalIgnoreCase));

                if (match == null)
                    return null;

                resolved[i] = match;
                physical = Path.Combine(physical, match);
            }

            return "~/" + string.Join("/", resolved);
        }
    }
}
