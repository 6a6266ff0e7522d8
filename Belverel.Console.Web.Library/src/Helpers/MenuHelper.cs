/*
 * Razor helpers that build anchor and span markup for menus and action links. The href comes from
 * a given URL or a named route. The change-set count links only when it is positive. A form-submit
 * link uses jQuery to set a hidden field and submit the form. A marker comment renders only for
 * users holding the "User" role claim.
 */
using Belverel.Console.Library;
using System.Text;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.Helpers
{
    public static class MenuHelper
    {
        public static MvcHtmlString CreateActionLinkUrl(this HtmlHelper htmlHelper, MvcHtmlString name, string targetUrl, object htmlAttributes = null)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            var anchor = new TagBuilder("a");
            // MergeAttribute does not replace existing keys, and it runs before htmlAttributes is
            // merged, so an href in htmlAttributes cannot override targetUrl.
            anchor.MergeAttribute("href", targetUrl);
            anchor.MergeAttributes(htmlAttributes != null ? HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes) : null);
            // This overload inserts the name as raw HTML. The string overload below HTML-encodes
            // it through SetInnerText.
            anchor.InnerHtml = name.ToString();
            return new MvcHtmlString(anchor.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString CreateActionLinkUrl(this HtmlHelper htmlHelper, string name, string targetUrl, object htmlAttributes = null)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            var anchor = new TagBuilder("a");
            anchor.MergeAttribute("href", targetUrl);
            anchor.MergeAttributes(htmlAttributes != null ? HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes) : null);
            anchor.SetInnerText(name);
            return new MvcHtmlString(anchor.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString CreateChangeSetActionLinkUrl(this HtmlHelper htmlHelper, int count, string targetUrl, object htmlAttributes = null)
        {
            // A positive count links to targetUrl in a new tab. Zero or a negative count renders
            // as a plain span with no href.
            if (count > 0)
            {
                var anchor = new TagBuilder("a");
                anchor.MergeAttribute("href", targetUrl);
                anchor.MergeAttribute("target", "_blank");
                anchor.MergeAttributes(htmlAttributes != null ? HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes) : null);
                anchor.SetInnerText(count.ToString());
                return new MvcHtmlString(anchor.ToString(TagRenderMode.Normal));
            }
            else
            {
                var anchor = new TagBuilder("span");
                anchor.MergeAttributes(htmlAttributes != null ? HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes) : null);
                anchor.SetInnerText(count.ToString());
                return new MvcHtmlString(anchor.ToString(TagRenderMode.Normal));
            }
        }

        public static MvcHtmlString CreateMenuFor(this HtmlHelper htmlHelper, string name, string routeName, object routeValues = null, object htmlAttributes = null)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            var anchor = new TagBuilder("a");
            // The href is resolved from the named route and routeValues against the current
            // request.
            anchor.MergeAttribute("href", urlHelper.RouteUrl(routeName, routeValues));
            anchor.MergeAttributes(htmlAttributes != null ? HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes) : null);
            anchor.SetInnerText(name);
            return new MvcHtmlString(anchor.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString CreateFormSubmitActionLink(this HtmlHelper htmlHelper, string name, object htmlAttributes = null)
        {
            // Passing null for value makes the script target the element with id "false".
            return CreateFormSubmitActionLink(htmlHelper, name, null, htmlAttributes);
        }

        public static MvcHtmlString CreateFormSubmitActionLink(this HtmlHelper htmlHelper, string name, string value, object htmlAttributes = null)
        {
            var anchor = new TagBuilder("a");
            anchor.MergeAttribute("href", "javascript:void(0)");
            // On click, the script sets the element whose id is value to 'true', then submits the
            // nearest enclosing form. The href does nothing, so the anchor acts as a submit
            // button.
            anchor.MergeAttribute("onclick", string.Format("javascript:$('#{0}').val('true');$(this).closest('form')[0].submit();", value ?? "false"));
            anchor.MergeAttributes(htmlAttributes != null ? HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes) : null);
            anchor.SetInnerText(name);

            // The tag is assembled by hand from the TagBuilder's name, attributes and encoded
            // inner text, not through TagBuilder.ToString.
            var sb = new StringBuilder();
            sb.Append("<");
            sb.Append(anchor.TagName);

            foreach (string key in anchor.Attributes.Keys)
            {
                sb.AppendFormat(" {0}=\"{1}\"", key, anchor.Attributes[key]);
            }

            sb.Append(">");
            sb.Append(anchor.InnerHtml);
            sb.Append("</");
            sb.Append(anchor.TagName);
            sb.Append(">");

            return new MvcHtmlString(sb.ToString());
        }

        public static MvcHtmlString UserAuthOK(this HtmlHelper htmlHelper)
        {
            var userClaims = HttpContextHelper.UserClaims;

            // Returns the marker comment only when the current claims include the role claim type
            // with value "User". Otherwise it returns null, which Razor renders as nothing.
            if (userClaims != null && userClaims.HasClaim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "User"))
            {
                return new MvcHtmlString("<!-- USER_AUTH_OK -->");
            }

            return null;
        }
    }
}
