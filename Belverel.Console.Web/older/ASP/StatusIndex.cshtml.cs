#pragma warning disable 1591

namespace ASP
{
    using System;
    using System.Linq;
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
    
    #line 1 "..\..\Views\_ViewImports.cshtml"
    using System.Web.Mvc;
    
    #line default
    #line hidden
    
    #line 2 "..\..\Views\_ViewImports.cshtml"
    using System.Web.Mvc.Ajax;
    
    #line default
    #line hidden
    
    #line 3 "..\..\Views\_ViewImports.cshtml"
    using System.Web.Mvc.Html;
    
    #line default
    #line hidden
    
    #line 4 "..\..\Views\_ViewImports.cshtml"
    using System.Web.Routing;
    
    #line default
    #line hidden
    
    #line 5 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Library.Entities;
    
    #line default
    #line hidden
    
    #line 6 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Library.Helpers;
    
    #line default
    #line hidden
    
    #line 7 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Web.Library;
    
    #line default
    #line hidden
    
    #line 8 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Web.Library.App_LocalResources;
    
    #line default
    #line hidden
    
    #line 9 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Web.Library.Helpers;
    
    #line default
    #line hidden
    
    #line 10 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Web.Library.Resources;
    
    #line default
    #line hidden
    
    #line 11 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Web.Library.ViewModels;
    
    #line default
    #line hidden
    
    #line 12 "..\..\Views\_ViewImports.cshtml"
    using Belverel.Console.Web.Library.ViewModels.Configuration;
    
    #line default
    #line hidden
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "4.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/Status/Index.cshtml")]
    public class _Page_Views_Status_Index_cshtml : System.Web.Mvc.WebViewPage<Belverel.Console.Web.Library.ViewModels.DailyStatusPageViewModel>
    {
        private HtmlString RowColour(ProjectStatus status)
        {
            return new HtmlString(status == ProjectStatus.Failure ? "background-color: #ffeeee;" : "");
        }

        private HtmlString FailureColour(int count)
        {
            return new HtmlString(count > 0 ? "color: red;" : "");
        }

        public _Page_Views_Status_Index_cshtml()
        {
        }
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return ((ASP.global_asax)(Context.ApplicationInstance));
            }
        }
        public override void Execute()
        {
  
    Layout = null;

WriteLiteral(@"
<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"" />
    <meta http-equiv=""X-UA-Compatible"" content=""IE=10,9,8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
    <title>");

            
            #line 24 "..\..\Views\Status\Index.cshtml"
      Write(Model.ApplicationName);

            
            #line default
            #line hidden
WriteLiteral(" | Status Report</title>    \r\n    <style>\r\n        body {\r\n            font-size:" +
" 10pt;\r\n            font-family: Tahoma, \"Segoe UI\", \"Segoe WP\", \"Helvetica Neue\"" +
", sans-serif;\r\n            color: #696969;\r\n        }\r\n    </style>\r\n</head>\r\n" +
"<body style=\"font-size: 10pt;color: #696969;\">\r\n    <h4 style=\"font-size: small;" +
"font-weight: normal;padding-bottom: 10px;margin-bottom: 10px;\">Report of Project" +
" Status since - ");

            
            #line 31 "..\..\Views\Status\Index.cshtml"
                                                                                  Write(Model.ReportDate);

            
            #line default
            #line hidden
WriteLiteral("</h4>\r\n");

            
            #line 32 "..\..\Views\Status\Index.cshtml"
     if (Model.Projects.Any())
    {

            
            #line default
            #line hidden
WriteLiteral("    <table style=\"width: 100%;border: solid 1px #e8eef4;border-collapse: collap" +
"se;background-color: #FFF;\" cellpadding=\"4\" cellspacing=\"4\">\r\n        <tr>\r\n        " +
"    <th style=\"background-color: #e8eef4;border: solid 1px #e8eef4;text-align:" +
" center; width: 50px;\">Status</th>\r\n            <th style=\"background-color: #" +
"e8eef4;border: solid 1px #e8eef4;text-align: left;\">Project</th>\r\n            <" +
"th style=\"background-color: #e8eef4;border: solid 1px #e8eef4;text-align: cente" +
"r; width: 50px;\">Success</th>\r\n            <th style=\"background-color: #e8eef4;b" +
"order: solid 1px #e8eef4;text-align: center; width: 50px;\">Failure</th>\r\n       " +
"     <th style=\"background-color: #e8eef4;border: solid 1px #e8eef4;text-align: " +
"center; width: 50px;\">Total</th>\r\n            <th style=\"background-color: #e8eef" +
"4;border: solid 1px #e8eef4;text-align: center; width: 150px;\">Last Run</th>\r\n    " +
"    </tr>\r\n");

            
            #line 47 "..\..\Views\Status\Index.cshtml"
         foreach (var i in Model.Projects)
        {

            
            #line default
            #line hidden
WriteLiteral("            <tr style=\"");

            
            #line 49 "..\..\Views\Status\Index.cshtml"
                 Write(RowColour(i.Status));

            
            #line default
            #line hidden
WriteLiteral("\">\r\n                <td style=\"text-align: center;border: solid 1px #e8eef4;\">\r\n");

            
            #line 51 "..\..\Views\Status\Index.cshtml"
                     switch (i.Status)
                    {
                        case ProjectStatus.Failure:

            
            #line default
            #line hidden
WriteLiteral("                                <span style=\"color: red;\">\r\n                                " +
"    &#x2717;\r\n                                </span>\r\n");

            
            #line 58 "..\..\Views\Status\Index.cshtml"
                            break;

                        default:

            
            #line default
            #line hidden
WriteLiteral("                                <span style=\"color: green;\">\r\n                                " +
"    &#x2713;\r\n                                </span>\r\n");

            
            #line 65 "..\..\Views\Status\Index.cshtml"
                            break;
                    }

            
            #line default
            #line hidden
WriteLiteral("\r\n                </td>\r\n                <td style=\"text-align: left;border" +
": solid 1px #e8eef4;\">");

            
            #line 70 "..\..\Views\Status\Index.cshtml"
                                                      Write(MenuHelper.CreateActionLinkUrl(Html, i.Name, Model.BaseUrl + NavigateHelper.ToProject(i.ID)));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                <td style=\"text-align: center;border: solid 1px #e8eef4;\"" +
">");

            
            #line 71 "..\..\Views\Status\Index.cshtml"
                                                                    Write(i.Success);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                <td style=\"text-align: center;border: solid 1px #e8eef" +
"4; ");

            Write(FailureColour(i.Failure));

WriteLiteral("\">");

            
            #line 72 "..\..\Views\Status\Index.cshtml"
                                                      Write(i.Failure);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                <td style=\"text-align: center;border: solid 1px #e8eef" +
"4;\">");

            
            #line 73 "..\..\Views\Status\Index.cshtml"
                                                                    Write(i.Total);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                <td style=\"text-align: center;border: solid 1px #e8eef" +
"4;\">\r\n");

            
            #line 75 "..\..\Views\Status\Index.cshtml"
                     if (i.LastRun != null) { 

            
            #line default
            #line hidden
            
            #line 75 "..\..\Views\Status\Index.cshtml"
                                                   Write(DateTimeHelper.GetDisplayDateString(i.LastRun.Value));

            
            #line default
            #line hidden
            
            #line 75 "..\..\Views\Status\Index.cshtml"
                                                                                                              }

            
            #line default
            #line hidden
WriteLiteral("                </td>\r\n            </tr>\r\n");

            
            #line 78 "..\..\Views\Status\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("    </table>\r\n");

            
            #line 80 "..\..\Views\Status\Index.cshtml"
    } else
    {

            
            #line default
            #line hidden
WriteLiteral("        <p>No projects have been run to report.</p>\r\n");

            
            #line 83 "..\..\Views\Status\Index.cshtml"
    }

            
            #line default
            #line hidden
WriteLiteral("</body>\r\n</html>\r\n\r\n");

        }
    }
}
#pragma warning restore 1591
