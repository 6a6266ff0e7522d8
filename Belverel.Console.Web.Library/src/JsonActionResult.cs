/*
 * Three MVC action results that write JSON. JsonActionResult serializes Data with Json.NET using
 * indented formatting, and JsonHttpStatusActionResult sets a chosen status code before delegating
 * to it. JsonErrorResult wraps a message in a { success = false, message } object and sends it
 * through MVC's own JsonResult with a status code, 500 unless one is given.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library
{
    public class JsonActionResult : ActionResult
    {
        public const string CONTENT_TYPE_JSON = "application/json";

        public object Data { get; set; }

        public Encoding ContentEncoding { get; set; } = new UTF8Encoding();

        public string ContentType { get; set; } = CONTENT_TYPE_JSON;

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var response = context.HttpContext.Response;

            // An empty or null ContentType falls back to application/json; a null ContentEncoding
            // leaves the response's encoding as it was.
            response.ContentType = string.IsNullOrEmpty(ContentType) ? CONTENT_TYPE_JSON : ContentType;

            if (ContentEncoding != null)
            {
                response.ContentEncoding = ContentEncoding;
            }

            response.Write(JsonConvert.SerializeObject(Data, Formatting.Indented));
        }
    }

    //HttpStatusCode result
    public class JsonHttpStatusActionResult : JsonActionResult
    {
        private readonly HttpStatusCode _httpStatus;

        public JsonHttpStatusActionResult(HttpStatusCode httpStatus)
        {
            _httpStatus = httpStatus;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            // The status is set before the base class writes the body.
            context.RequestContext.HttpContext.Response.StatusCode = (int) _httpStatus;
            base.ExecuteResult(context);
        }
    }

    //Custom error message result
    public class JsonErrorResult : JsonResult
    {
        public JsonErrorResult(string message) : this(message, (int)HttpStatusCode.InternalServerError)
        {
        }

        /// <summary>
        /// The initializer runs first, but both constructors reach the two-argument one, which
        /// overwrites it.
        /// </summary>
        private readonly int responseStatusCode = (int)HttpStatusCode.InternalServerError;

        public JsonErrorResult(string message, int statusCode)
        {
            responseStatusCode = statusCode;
            // MVC's JsonResult throws for GET requests unless this is AllowGet, so errors on GET
            // calls would not be written as JSON.
            JsonRequestBehavior = JsonRequestBehavior.AllowGet;

            Data = new { success = false, message };
        }

        public override void ExecuteResult(ControllerContext context)
        {
            context.RequestContext.HttpContext.Response.StatusCode = responseStatusCode;
            // Keeps IIS from replacing this JSON body with its own page for the error status.
            context.RequestContext.HttpContext.Response.TrySkipIisCustomErrors = true;

            base.ExecuteResult(context);
        }
    }
}
