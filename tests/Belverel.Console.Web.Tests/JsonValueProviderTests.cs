using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Xunit;

namespace Belverel.Console.Web.Tests
{
    /// <summary>
    /// The JSON body value provider the site registers for application/json posts.
    /// </summary>
    public class JsonValueProviderTests
    {
        [Fact]
        public void NestedObjectsAndArraysOfAJsonBodyAreFoundByTheirFullNames()
        {
            var context = new ControllerContext { HttpContext = new JsonContext("{\"Request\":{\"ProjectID\":5,\"Branch\":\"main\"},\"Ids\":[3,4]}") };

            var provider = new JsonDotNetValueProviderFactory().GetValueProvider(context);

            Assert.Equal("5", provider.GetValue("Request.ProjectID").AttemptedValue);
            Assert.Equal("main", provider.GetValue("Request.Branch").AttemptedValue);
            Assert.Equal("4", provider.GetValue("Ids[1]").AttemptedValue);
        }

        private class JsonContext : HttpContextBase
        {
            private readonly HttpRequestBase request;
            private readonly IDictionary items = new Hashtable();

            public JsonContext(string json)
            {
                request = new JsonRequest(json);
            }

            public override HttpRequestBase Request => request;
            public override IDictionary Items => items;
        }

        private class JsonRequest : HttpRequestBase
        {
            private readonly Stream body;

            public JsonRequest(string json)
            {
                body = new MemoryStream(Encoding.UTF8.GetBytes(json));
            }

            public override string ContentType { get => "application/json"; set { } }
            public override Stream InputStream => body;
        }
    }
}
