/*
 * Returns the exception message as a JSON error result for JSON requests and marks the exception
 * handled. Other requests get the standard HandleErrorAttribute behaviour.
 */
using System.Web.Mvc;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web
{
    public class MyHandleErrorAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            if (HttpContextHelper.IsJsonRequest(context.HttpContext.Request))
            {
                context.Result = new JsonErrorResult(context?.Exception?.Message);
                context.ExceptionHandled = true;
            }
            else base.OnException(context);
        }
    }
}
