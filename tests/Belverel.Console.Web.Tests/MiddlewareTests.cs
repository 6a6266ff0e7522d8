using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Xunit;

namespace Belverel.Console.Web.Tests
{
    /// <summary>
    /// The OWIN pipeline the site's Startup builds (IP filter, basic, bearer, roles), run on requests.
    /// </summary>
    public class MiddlewareTests
    {
        [Fact]
        public async Task RequestPassesEveryMiddlewareWhileNoDatabaseIsSetUp()
        {
            DependencyResolver.SetResolver(new ServiceContainerDependencyResolver());

            var app = new AppBuilder();
            new Startup().Configuration(app);
            var pipeline = (OwinMiddleware)app.Build(typeof(OwinMiddleware));

            var httpContext = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://127.0.0.1/projects", ""), new HttpResponse(TextWriter.Null)));
            var env = new Dictionary<string, object>
            {
                [typeof(HttpContextBase).FullName] = httpContext,
                ["owin.ResponseHeaders"] = new Dictionary<string, string[]>(),
                ["owin.ResponseStatusCode"] = 200
            };
            var context = new OwinContext(env);

            await pipeline.Invoke(context);

            // The request reached the end of the pipeline, still anonymous and not refused.
            Assert.True(context.Get<bool>("host.PipelineCompleted"));
            Assert.Equal(200, context.Response.StatusCode);
            Assert.False(httpContext.Request.IsAuthenticated);
        }
    }
}
