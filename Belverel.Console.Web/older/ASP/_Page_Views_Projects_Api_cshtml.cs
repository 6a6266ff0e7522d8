/*
 * Renders the API help page for one project as HTML. It shows a heading with breadcrumb links, a
 * panel explaining how to start and query the project over REST, and a metadata panel linking to
 * the project, its steps and its instances. Execute writes the markup in order, mixing fixed
 * literal text with localized resource strings, the model's ID and Name, and the authority part of
 * the current request URL. Each example endpoint joins that authority, a fixed path and Model.ID,
 * so the URLs shown follow whatever host and port the page was requested on.
 */
namespace ASP
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Optimization;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    using Belverel.Console.Library;
    using Belverel.Console.Web;
    
    #line 2 "..\..\Views\Projects\Api.cshtml"
    using Belverel.Console.Web.Library;
    
    #line default
    #line hidden
    using Belverel.Console.Web.Library.ViewModels;
    
    #line 3 "..\..\Views\Projects\Api.cshtml"
    using Belverel.Console.Web.Library.Helpers;
    
    #line default
    #line hidden
    
    #line 4 "..\..\Views\Projects\Api.cshtml"
    using Belverel.Console.Web.Library.Views.Action;
    
    #line default
    #line hidden
    
    /// <summary>
    /// View page typed to ProjectViewModel. Execute reads Model.ID and Model.Name without null
    /// checks, so a null model throws once the third breadcrumb is written.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public class _Page_Views_Projects_Api_cshtml : System.Web.Mvc.WebViewPage<ProjectViewModel>
    {
        /// <summary>
        /// Does no setup; all output comes from Execute.
        /// </summary>
        public _Page_Views_Projects_Api_cshtml()
        {
        }
        /// <summary>
        /// Casts the current HttpContext's application object to global_asax. The cast throws
        /// InvalidCastException if the running application instance is of another type.
        /// </summary>
        protected global_asax ApplicationInstance
        {
            get
            {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        /// <summary>
        /// Writes the response body from top to bottom. Opening tags, attributes and closing "&gt;"
        /// characters are often spread over separate calls, so reordering or removing one call can
        /// leave broken markup rather than just move content.
        /// </summary>
        public override void Execute()
        {
            
            #line 6 "..\..\Views\Projects\Api.cshtml"
   
    // Sets the title before any markup is written. It joins two localized strings with " | ",
    // giving the application name followed by the API label.
    ViewBag.Title = Resources.GetResource("ApplicationName") + " | " + Resources.GetResource("API");


#line default
#line hidden
// WriteLiteral emits its text with no HTML encoding. Here "<div" is written separately from its
// class attribute and closing ">", a split that repeats throughout the method.
WriteLiteral("\r\n\r\n<div");

WriteLiteral(" class=\"row wrapper border-bottom white-bg page-heading\"");

WriteLiteral(">\r\n    <div");

WriteLiteral(" class=\"col-lg-9\"");

WriteLiteral(">\r\n        <h2>");

            
            #line 12 "..\..\Views\Projects\Api.cshtml"
       // Unlike WriteLiteral, Write HTML-encodes plain strings. Any markup inside the localized
       // text therefore appears as text rather than being parsed.
       Write(Resources.GetResource("API"));

            
            #line default
            #line hidden
WriteLiteral("</h2>\r\n        <ol");

WriteLiteral(" class=\"breadcrumb\"");

WriteLiteral(">\r\n            <li>\r\n");

WriteLiteral("                ");

            
            #line 16 "..\..\Views\Projects\Api.cshtml"
           // First breadcrumb. It passes the view's Html helper, a localized label and a target
           // from NavigateHelper, and writes whatever the menu helper returns.
           Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("Home"), NavigateHelper.ToHome));

            
            #line default
            #line hidden
WriteLiteral("\r\n            </li>\r\n\r\n            <li>");

            
            #line 19 "..\..\Views\Projects\Api.cshtml"
           Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("Projects"), NavigateHelper.ToProjects));

            
            #line default
            #line hidden
WriteLiteral("</li>\r\n\r\n            <li>");

            
            #line 21 "..\..\Views\Projects\Api.cshtml"
           // Last breadcrumb labels the link with the project's Name and builds its target from
           // Model.ID. This is the first place the model is dereferenced.
           Write(MenuHelper.CreateActionLinkUrl(Html, Model.Name, NavigateHelper.ToProject(Model.ID)));

            
            #line default
            #line hidden
WriteLiteral("</li>\r\n        </ol>\r\n    </div>\r\n</div>\r\n\r\n<div");

WriteLiteral(" class=\"wrapper wrapper-content animated fadeInRight\"");

WriteLiteral(">\r\n\r\n    <div");

WriteLiteral(" class=\"row\"");

WriteLiteral(">\r\n        <div");

WriteLiteral(" class=\"col-lg-12\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" class=\"ibox\"");

WriteLiteral(">\r\n                <div");

WriteLiteral(" class=\"ibox-title\"");

// The heading mixes fixed English text ("Start Project ") with the localized API label that
// follows it.
WriteLiteral(">\r\n                    <h5>Start Project ");

            
            #line 34 "..\..\Views\Projects\Api.cshtml"
                                 Write(Resources.GetResource("API"));

            
            #line default
            #line hidden
WriteLiteral("</h5>\r\n                </div>\r\n                <div");

WriteLiteral(" class=\"ibox-content\"");

WriteLiteral(">\r\n\r\n                    <div>To start this project via REST call initiate an Authenti" +
"cated GET request to <strong>");

            
            #line 38 "..\..\Views\Projects\Api.cshtml"
                                                                                    Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api/projects/start/");

            
            #line 38 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                   // The integer ID is converted to text and encoded by
                                                                                                                                   // Write, then closed by the strong and div tags that
                                                                                                                                   // follow.
                                                                                                                                   Write(Model.ID);

            
            #line default
            #line hidden
WriteLiteral("</strong></div>\r\n                    <div");

WriteLiteral(" class=\"m-t\"");

// The sample Start response is fixed text. Its ProjectID and InstanceID are example values and
// never come from the model or from a live call.
WriteLiteral(">This will return a Json response including the InstanceID assigned to this t" +
"ask.</div>\r\n<pre>\r\n{\r\n    \"Action\": \"Start\",\r\n    \"ProjectID\": 10,\r\n    \"InstanceID\": 1" +
"000,\r\n    \"Status\": \"OK\"\r\n}\r\n</pre>\r\n                    <div");

WriteLiteral(" class=\"alert alert-info m-t\"");

// The PowerShell example is built from the same authority and start path, so the command shown
// matches the host the page was served from.
WriteLiteral(">\r\n                        <h4>Powershell Example</h4>\r\n                       " +
" <pre>Invoke-RestMethod -Method GET -ContentType application/json -UseDefaultCredential" +
"s -Uri ");

            
            #line 45 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                      Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api/projects/start/");

            
            #line 45 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                                                             Write(Model.ID);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n                    </div>\r\n\r\n                    <div");

WriteLiteral(" class=\"m-t\"");

// Shows the context query parameter with a fixed placeholder value, appended after the same
// authority and start path built below.
WriteLiteral(">\r\n                        To pass a data value to the project use the <strong>co" +
"ntext</strong> parameter to pass a value to the project which can then be retrieve" +
"d via Ouvvi variables or Data Sync project properties. <strong>");

            
            #line 49 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                                                                                             Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api/projects/start/");

            
            #line 49 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                                                                                                                                    Write(Model.ID);

            
            #line default
            #line hidden
WriteLiteral("?context=MyValue</strong>\r\n                    </div>\r\n\r\n\r\n                    <d" +
"iv");

WriteLiteral(" class=\"m-t\"");

// The query endpoint uses the same authority, but the instance id stays as the literal text
// {instanceid}, since this page has no instance to fill in.
WriteLiteral(">To get an update on the project initiate a Query GET request to <strong>");

            
            #line 52 "..\..\Views\Projects\Api.cshtml"
                                                                                    Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
// The sample Query response is also static text, and its IDs are unrelated to Model.ID. This
// literal also closes the start panel's divs and opens the next row.
WriteLiteral("/api/projects/query/{instanceid}</strong></div>\r\n\r\n<pre>\r\n{\r\n    \"Action\": \"Qu" +
"ery\",\r\n    \"ProjectID\": 1075,\r\n    \"InstanceID\": 52,\r\n    \"StatusID\": 1,\r\n  " +
"  \"Status\": \"Success\",\r\n    \"StartTime\": \"2018-03-17 11:12:15.703Z\",\r\n    \"EndTi" +
"me\": \"2018-03-17 11:12:16.010Z\",\r\n    \"Results\": \r\n        [\r\n            {\r\n     " +
"           \"ID\": 53,\r\n                \"StepID\": 1159,\r\n                \"StepName\": \"" +
"Products\",\r\n                \"StatusID\": 0,\r\n                \"Status\": \"OK\",\r\n    " +
"            \"StartTime\": \"2018-03-17 11:12:15.800Z\",\r\n                \"EndTime\": \"2018-" +
"03-17 11:12:15.983Z\"\r\n            }\r\n        ]\r\n}\r\n</pre>\r\n                </div>\r\n    " +
"        </div>\r\n        </div>\r\n    </div>\r\n\r\n    <div");

WriteLiteral(" class=\"row\"");

WriteLiteral(">\r\n        <div");

WriteLiteral(" class=\"col-lg-12\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" class=\"ibox\"");

WriteLiteral(">\r\n                <div");

WriteLiteral(" class=\"ibox-title\"");

WriteLiteral(">\r\n                    <h5>Metadata ");

            
            #line 75 "..\..\Views\Projects\Api.cshtml"
                              Write(Resources.GetResource("API"));

            
            #line default
            #line hidden
WriteLiteral("</h5>\r\n                </div>\r\n                <div");

WriteLiteral(" class=\"ibox-content\"");

// Metadata panel. Its base URI is the request authority followed by /api, written by the next two
// calls.
WriteLiteral(">\r\n\r\n                    <div>The Metadata API returns details about the Project" +
"s and Steps. The base URI to use with the Data Sync Belverel Web API connector is " +
"<strong>");

            
            #line 79 "..\..\Views\Projects\Api.cshtml"
                                                                                  Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api</strong> The API supports GET,POST,PUT and DELETE verbs.</div>\r\n            " +
"        <div>Call the List API to get a list of Tables that can be queried <a");

// The href is root-relative while the link text shows the absolute URL built from the authority.
// On the current host both resolve to the same list resource.
WriteLiteral(" href=\"/api/list\"");

WriteLiteral(">");

            
            #line 80 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                              Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api/list</a></div>\r\n                    <table");

WriteLiteral(" class=\"m-t table table-hover\"");

WriteLiteral(">\r\n                        <tr>\r\n                            <th>API</th>\r\n       " +
"                     <th>URL</th>\r\n                        </tr>\r\n                  " +
"      <tr>\r\n                            <td>Project</td>\r\n                            <t" +
"d><a");

// WriteAttribute takes the attribute name, prefix and suffix, then each value part. The integer in
// every tuple is a position in the view source and is not output. The bool marks literal parts
// (true, written as is) or dynamic parts (false, encoded). With Model.ID 10 this writes
// href="/api/list/projects/10".
WriteAttribute("href", Tuple.Create(" href=\"", 4128), Tuple.Create("\"", 4163)
            
            #line 90 "..\..\Views\Projects\Api.cshtml"
                   , Tuple.Create(Tuple.Create("", 4135), Tuple.Create("/api/list/projects/", 4135), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 4154), Tuple.Create<System.Object, System.Int32>(Model.ID
            
            #line default
            #line hidden
, 4154), false)
);

WriteLiteral(">");

            
            #line 90 "..\..\Views\Projects\Api.cshtml"
                                                                                                           // The visible link text repeats the href target, but
                                                                                                           // as an absolute URL with the request authority in
                                                                                                           // front.
                                                                                                           Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api/list/projects/");

            
            #line 90 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                   Write(Model.ID);

            
            #line default
            #line hidden
WriteLiteral("</a></td>\r\n                        </tr>\r\n                        <tr>\r\n       " +
"                     <td>Steps</td>\r\n                            <td><a");

// The filter in the href encodes spaces as "+", giving
// /api/list/steps?filter=ProjectID+eq+10&columns=ID,ProjectID,... for ID 10. The third part is
// marked literal, so its "&" and column list are written without encoding.
WriteAttribute("href", Tuple.Create(" href=\"", 4389), Tuple.Create("\"", 4536)
            
            #line 94 "..\..\Views\Projects\Api.cshtml"
                   , Tuple.Create(Tuple.Create("", 4396), Tuple.Create("/api/list/steps?filter=ProjectID+eq+", 4396), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 4432), Tuple.Create<System.Object, System.Int32>(Model.ID
            
            #line default
            #line hidden
, 4432), false)
, Tuple.Create(Tuple.Create("", 4441), Tuple.Create("&columns=ID,ProjectID,Name,Status,RunCondition,Enab" +
"led,LastInstanceID,LastSuccessfulRun,LastRun", 4441), true)
);

WriteLiteral(">");

            
            #line 94 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                     Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
// The link text shows the same filter with real spaces ("ProjectID eq 10") for readability. The
// href above carries the "+" form.
WriteLiteral("/api/list/steps?filter=ProjectID eq ");

            
            #line 94 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                                                                   Write(Model.ID);

            
            #line default
            #line hidden
WriteLiteral("&columns=ID,ProjectID,Name,Status,RunCondition,Enabled,LastInstanceID,LastSucc" +
"essfulRun,LastRun</a></td>\r\n                        </tr>\r\n                        <t" +
"r>\r\n                            <td>Instance</td>\r\n                            <td>" +
"<a");

// Same pattern for instances, filtered by ProjectID but with no columns parameter, so the column
// selection is left to the API.
WriteAttribute("href", Tuple.Create(" href=\"", 4877), Tuple.Create("\"", 4932)
            
            #line 98 "..\..\Views\Projects\Api.cshtml"
                   , Tuple.Create(Tuple.Create("", 4884), Tuple.Create("/api/list/instance?filter=ProjectID+eq+", 4884), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 4923), Tuple.Create<System.Object, System.Int32>(Model.ID
            
            #line default
            #line hidden
, 4923), false)
);

WriteLiteral(">");

            
            #line 98 "..\..\Views\Projects\Api.cshtml"
                                                                                                             // The displayed instance URL again prefixes the
                                                                                                             // authority to the path that the root-relative href
                                                                                                             // uses.
                                                                                                             Write(Request.Url.GetLeftPart(UriPartial.Authority));

            
            #line default
            #line hidden
WriteLiteral("/api/list/instance?filter=ProjectID eq ");

            
            #line 98 "..\..\Views\Projects\Api.cshtml"
                                                                                                                                                Write(Model.ID);

            
            #line default
            #line hidden
// Closes the table, the metadata ibox, its row and column divs, and the outer wrapper div opened
// after the page heading.
WriteLiteral("</a></td>\r\n                        </tr>\r\n                    </table>\r\n  " +
"              </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n\r\n</div>\r\n");

        }
    }
}
