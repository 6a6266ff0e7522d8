// Stand-in for System.Web.Optimization (bundles, Scripts/Styles.Render): the package is not served here.
// A bundle concatenates its files (in the order given, each item transform applied) and BundleModule serves the result at
// the bundle's virtual path; Render writes one tag per bundle pointing at that path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

[assembly: PreApplicationStartMethod(typeof(System.Web.Optimization.BundleModule), "Register")]

namespace System.Web.Optimization
{
    public interface IItemTransform
    {
        string Process(string includedVirtualPath, string input);
    }

    /// <summary>Makes relative url(...) references absolute, from the folder of the included css file.</summary>
    public class CssRewriteUrlTransform : IItemTransform
    {
        public string Process(string includedVirtualPath, string input)
        {
            var folder = VirtualPathUtility.GetDirectory(VirtualPathUtility.ToAbsolute(includedVirtualPath));
            return Regex.Replace(input, @"url\((['""]?)(?!data:|https?:|/)([^'""\)]+)\1\)", m =>
                "url(" + m.Groups[1].Value + VirtualPathUtility.Combine(folder, m.Groups[2].Value) + m.Groups[1].Value + ")", RegexOptions.IgnoreCase);
        }
    }

    public class Bundle
    {
        readonly List<KeyValuePair<string, IItemTransform[]>> _items = new List<KeyValuePair<string, IItemTransform[]>>();

        public string Path { get; }

        public virtual string ContentType => "text/plain";

        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public IEnumerable<string> Files => _items.Select(i => i.Key);

        public virtual Bundle Include(params string[] virtualPaths)
        {
            foreach (var p in virtualPaths)
                _items.Add(new KeyValuePair<string, IItemTransform[]>(p, new IItemTransform[0]));
            return this;
        }

        public virtual Bundle Include(string virtualPath, params IItemTransform[] transforms)
        {
            _items.Add(new KeyValuePair<string, IItemTransform[]>(virtualPath, transforms));
            return this;
        }

        /// <summary>The files' text joined in order; a missing file is skipped.</summary>
        public string GenerateContent()
        {
            var sb = new StringBuilder();
            foreach (var item in _items)
            {
                var file = HostingEnvironment.MapPath(item.Key);
                if (file == null || !File.Exists(file))
                    continue;
                var text = File.ReadAllText(file);
                foreach (var t in item.Value)
                    text = t.Process(item.Key, text);
                sb.Append(text);
                sb.AppendLine(ContentType == "text/css" ? "" : ";");
            }
            return sb.ToString();
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }

        public override string ContentType => "text/javascript";
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }

        public override string ContentType => "text/css";
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string virtualPath)
        {
            var appRelative = VirtualPathUtility.ToAppRelative(virtualPath);
            return this.FirstOrDefault(b => string.Equals(VirtualPathUtility.ToAppRelative(b.Path), appRelative, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        public static bool EnableOptimizations { get; set; } = true;
    }

    /// <summary>Answers requests for a bundle's path with the bundle's content.</summary>
    public class BundleModule : IHttpModule
    {
        public static void Register()
        {
            Microsoft.Web.Infrastructure.DynamicModuleHelper.DynamicModuleUtility.RegisterModule(typeof(BundleModule));
        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += (s, e) =>
            {
                var app = (HttpApplication)s;
                var bundle = BundleTable.Bundles.GetBundleFor(app.Request.AppRelativeCurrentExecutionFilePath);
                if (bundle != null)
                {
                    app.Response.ContentType = bundle.ContentType;
                    app.Response.Write(bundle.GenerateContent());
                    app.CompleteRequest();
                }
            };
        }

        public void Dispose()
        {
        }
    }

    static class BundleTags
    {
        public static IHtmlString Render(string format, string[] paths)
        {
            var sb = new StringBuilder();
            foreach (var p in paths)
            {
                var bundle = BundleTable.Bundles.GetBundleFor(p);
                string url;
                if (bundle != null)
                {
                    string hash;
                    using (var sha = SHA256.Create())
                        hash = HttpServerUtility.UrlTokenEncode(sha.ComputeHash(Encoding.UTF8.GetBytes(bundle.GenerateContent())));
                    url = VirtualPathUtility.ToAbsolute(bundle.Path) + "?v=" + hash;
                }
                else
                {
                    url = VirtualPathUtility.ToAbsolute(p);
                }
                sb.AppendLine(string.Format(format, HttpUtility.HtmlAttributeEncode(url)));
            }
            return new HtmlString(sb.ToString());
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths) => BundleTags.Render("<script src=\"{0}\"></script>", paths);
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths) => BundleTags.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
    }
}
