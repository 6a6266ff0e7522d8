// Stand-in for Microsoft.Owin.Host.SystemWeb: the package is not served here. At application start it finds the class named
// by [assembly: OwinStartup] in the site's assemblies, runs its Configuration(IAppBuilder), and then runs the OwinMiddleware
// chain it built on every request (after authentication), with the OWIN environment keys the middlewares read
// ("System.Web.HttpContextBase", owin.Request*/owin.Response*). A middleware that ends the request without calling Next gets
// its status code written and the request completed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Owin;

[assembly: PreApplicationStartMethod(typeof(Microsoft.Owin.Host.SystemWeb.PreApplicationStart), "Initialize")]

namespace Microsoft.Owin.Host.SystemWeb
{
    public static class PreApplicationStart
    {
        public static void Initialize()
        {
            Microsoft.Web.Infrastructure.DynamicModuleHelper.DynamicModuleUtility.RegisterModule(typeof(OwinHttpModule));
        }
    }

    /// <summary>IAppBuilder that composes OwinMiddleware types into a chain.</summary>
    public class AppBuilder : IAppBuilder
    {
        readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create(middleware, args ?? new object[0]));
            return this;
        }

        public IAppBuilder New() => new AppBuilder();

        public object Build(Type returnType) => Build(new EndOfPipeline());

        /// <summary>Builds the chain ending in last; each middleware type is created with (next, args...).</summary>
        public OwinMiddleware Build(OwinMiddleware last)
        {
            var next = last;
            for (var i = _middleware.Count - 1; i >= 0; i--)
            {
                var type = _middleware[i].Item1 as Type ?? throw new NotSupportedException("Only OwinMiddleware types are supported: " + _middleware[i].Item1);
                next = (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(_middleware[i].Item2).ToArray());
            }
            return next;
        }
    }

    /// <summary>The end of the chain: the request goes on to System.Web's handler.</summary>
    class EndOfPipeline : OwinMiddleware
    {
        public const string ReachedKey = "host.PipelineCompleted";

        public EndOfPipeline() : base(null)
        {
        }

        public override Task Invoke(IOwinContext context)
        {
            context.Set(ReachedKey, true);
            return Task.FromResult(0);
        }
    }

    public class OwinHttpModule : IHttpModule
    {
        static readonly object _lock = new object();
        static OwinMiddleware _pipeline;

        public static OwinMiddleware Pipeline
        {
            get
            {
                lock (_lock)
                {
                    if (_pipeline == null)
                        _pipeline = BuildPipeline();
                    return _pipeline;
                }
            }
        }

        static OwinMiddleware BuildPipeline()
        {
            var app = new AppBuilder();
            var startup = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .SelectMany(a => a.GetCustomAttributes(typeof(OwinStartupAttribute), false).Cast<OwinStartupAttribute>())
                .FirstOrDefault();

            if (startup != null)
            {
                var instance = Activator.CreateInstance(startup.StartupType);
                var method = startup.StartupType.GetMethod(string.IsNullOrEmpty(startup.MethodName) ? "Configuration" : startup.MethodName, new[] { typeof(IAppBuilder) });
                method.Invoke(instance, new object[] { app });
            }

            return app.Build(new EndOfPipeline());
        }

        public void Init(HttpApplication context)
        {
            var helper = new EventHandlerTaskAsyncHelper(RunPipeline);
            context.AddOnPostAuthenticateRequestAsync(helper.BeginEventHandler, helper.EndEventHandler);
        }

        static async Task RunPipeline(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var httpContext = new HttpContextWrapper(application.Context);
            var request = application.Request;

            var env = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.Version"] = "1.0",
                ["owin.RequestMethod"] = request.HttpMethod,
                ["owin.RequestScheme"] = request.Url.Scheme,
                ["owin.RequestPathBase"] = request.ApplicationPath == "/" ? string.Empty : request.ApplicationPath,
                ["owin.RequestPath"] = request.AppRelativeCurrentExecutionFilePath.Substring(1) + request.PathInfo,
                ["owin.RequestQueryString"] = request.Url.Query.TrimStart('?'),
                ["owin.RequestProtocol"] = request.ServerVariables["SERVER_PROTOCOL"],
                ["owin.RequestHeaders"] = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers.GetValues(k), StringComparer.OrdinalIgnoreCase),
                ["owin.RequestBody"] = request.InputStream,
                ["owin.ResponseHeaders"] = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase),
                ["owin.ResponseBody"] = application.Response.OutputStream,
                ["owin.ResponseStatusCode"] = 200,
                ["server.RemoteIpAddress"] = request.UserHostAddress,
                [typeof(HttpContextBase).FullName] = httpContext,
            };

            var context = new OwinContext(env);

            await Pipeline.Invoke(context);

            // A middleware ended the request: pass on its status and headers.
            if (!context.Get<bool>(EndOfPipeline.ReachedKey))
            {
                application.Response.StatusCode = context.Response.StatusCode;
                foreach (var header in (IDictionary<string, string[]>)env["owin.ResponseHeaders"])
                    foreach (var value in header.Value)
                        application.Response.AppendHeader(header.Key, value);
                application.CompleteRequest();
            }
        }

        public void Dispose()
        {
        }
    }
}
