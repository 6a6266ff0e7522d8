/*
 * Razor helper extensions. They render a model property's metadata description, open POST forms
 * with multipart encoding for file uploads, show step property values with a badge style for
 * "{{…}}" placeholders, and draw a check or cross icon for a boolean.
 */
using Belverel.Console.Library;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;

namespace Belverel.Console.Web.Library.Helpers
{
    public static class HtmlHelperExtensions
    {
        public static IHtmlString DescriptionFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression)
        {
            // Wrapped in HtmlString, so the view writes the description without HTML encoding.
            return new HtmlString(ModelMetadata.FromLambdaExpression(expression, html.ViewData).Description);
        }

        public static MvcForm BeginMultipartForm(this HtmlHelper htmlHelper)
        {
            // Null action and controller make the form post back to the current route.
            return htmlHelper.BeginForm(null, null, FormMethod.Post, new Dictionary<string, object> { { "enctype", "multipart/form-data" } });
        }

        public static MvcForm BeginMultipartForm(this HtmlHelper htmlHelper, object htmlAttributes)
        {
            var _htmlAttributes = HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes);
            // This overrides any enctype given in htmlAttributes.
            _htmlAttributes["enctype"] = "multipart/form-data";
            return htmlHelper.BeginForm(null, null, FormMethod.Post, _htmlAttributes);
        }

        public static MvcForm BeginMultipartForm(this HtmlHelper htmlHelper, IDictionary<string, object> htmlAttributes)
        {
            if (htmlAttributes == null)
                htmlAttributes = new Dictionary<string, object>();
            // Mutates the caller's dictionary. A null argument gets a fresh one.
            htmlAttributes["enctype"] = "multipart/form-data";
            return htmlHelper.BeginForm(null, null, FormMethod.Post, htmlAttributes);
        }

        public static MvcHtmlString StepPropertyValue(this HtmlHelper helper, string value)
        {
            var builder = new TagBuilder("span");
            if (value != null)
            {
                // A value such as "{{Customer}}" (length 12) becomes the label text Substring(2,
                // 8) = "Customer". "{{}}" gives an empty label. A null value renders an empty
                // span.
                if (value.StartsWith("{{") && value.EndsWith("}}"))
                {
                    builder.AddCssClass("label");
                    builder.AddCssClass("label-default");
                    builder.SetInnerText(value.Substring(2, value.Length - 4));
                }
                else
                {
                    builder.SetInnerText(value);
                }
            }

            return new MvcHtmlString(builder.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString CheckedValue(this HtmlHelper helper, bool value)
        {
            var builder = new TagBuilder("i");

            if (value)
            {
                builder.AddCssClass("fa fa-check");
            }
            else
            {
                builder.AddCssClass("fa fa-times");
            }

            return new MvcHtmlString(builder.ToString(TagRenderMode.Normal));
        }
    }
}
