/*
 * Registers BasicAuthorizeMiddleware into an OWIN pipeline through one IAppBuilder extension
 * method.
 */
using Owin;


namespace Belverel.Console.Web.Library.Middleware
{
    public static class BasicAuthorizeMiddlewareExtensions
    {
        public static IAppBuilder UseBasicAuthorizeMiddleware(this IAppBuilder builder) => builder.Use(typeof(BasicAuthorizeMiddleware));
    }
}
