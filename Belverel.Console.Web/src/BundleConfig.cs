/*
 * Registers the script and style bundles that views reference by virtual path, such as
 * "~/bundles/jquery" or "~/Content/css". Each bundle serves its listed files under one path, and
 * the site stylesheet bundle combines three CSS files in the order listed.
 */
using System.Web;
using System.Web.Optimization;

namespace Belverel.Console.Web
{
    public class BundleConfig
    {
        // For more information on bundling, visit http://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-3.7.1.min.js"));

            bundles.Add(new ScriptBundle("~/bundles/jqueryval").Include(
                        "~/Scripts/jquery.validate.min.js"));

            bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                      "~/Scripts/bootstrap.min.js"));

            bundles.Add(new ScriptBundle("~/bundles/inspinia").Include(
                      "~/Scripts/app/inspinia.js"));

            bundles.Add(new ScriptBundle("~/plugins/sparkline").Include(
                      "~/Scripts/plugins/sparkline/jquery.sparkline.min.js"));

            bundles.Add(new StyleBundle("~/Content/css").Include(
                      "~/Content/bootstrap.min.css",
                      "~/Content/style.css",
                      "~/Content/ouvvi-style.css"));

            // CssRewriteUrlTransform rewrites relative url() references inside the stylesheet, so
            // font and image paths still resolve when the CSS is served from the bundle's virtual
            // path instead of its own folder.
            bundles.Add(new StyleBundle("~/font-awesome/css").Include("~/fonts/font-awesome/css/font-awesome.min.css", new CssRewriteUrlTransform()));

            bundles.Add(new StyleBundle("~/plugins/jqteStyles")
                          .Include("~/Content/plugins/jqte/jquery-te-1.4.0.css",
                            "~/Content/plugins/jqte/jqte-custom.css"));

            bundles.Add(new ScriptBundle("~/plugins/jqte")
                          .Include("~/Scripts/plugins/jqte/jquery-te-1.4.0.min.js"));

        }
    }
}
