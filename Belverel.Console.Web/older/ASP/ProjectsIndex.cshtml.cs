#pragma warning disable 1591

namespace ASP
{
    using System;
    using System.Data.SqlTypes;
    using System.Linq;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    using Belverel.Console;
    using Belverel.Console.Providers;
    using Belverel.Console.Web;
    using Belverel.Console.Web.Library;
    using Belverel.Console.Web.Library.Helpers;
    using Belverel.Console.Web.Library.ViewModels;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Optimization;
    using System.Web.Routing;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/Projects/Index.cshtml")]
    public partial class _Page_Views_Projects_Index_cshtml : System.Web.Mvc.WebViewPage<Belverel.Console.Web.Library.ViewModels.ProjectsPageViewModel>
    {
        public _Page_Views_Projects_Index_cshtml()
        {
        }
        protected global_asax ApplicationInstance
        {
        	get
        	{
        		return ((global_asax)(Context.ApplicationInstance));
        	}
        }
        public override void Execute()
        {
  
    ViewBag.Title = Resources.GetResource("ApplicationName") + " | " + Resources.GetResource("Projects");

WriteLiteral("\r\n\r\n");

DefineSection("PageHead", () => {
WriteLiteral("\r\n    <div class=\"row wrapper border-bottom white-bg page-heading\">\r\n        <div class" +
"=\"col-lg-9\">\r\n");

 if (string.IsNullOrEmpty(Model.Group))
{

WriteLiteral("                <h2>");

Write(Resources.GetResource("Projects"));

WriteLiteral("</h2>\r\n");

}else{

WriteLiteral("                <h2>");

Write(Model.Group);

WriteLiteral(" ");

Write(Resources.GetResource("Projects"));

WriteLiteral("</h2>\r\n");

}

WriteLiteral("            <ol class=\"breadcrumb\">\r\n                <li>\r\n");

WriteLiteral("                    ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("Home"), NavigateHelper.ToHome, null));

WriteLiteral("\r\n                </li>\r\n");

 if (!string.IsNullOrEmpty(Model.Group))
{

WriteLiteral("                    <li>");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("Projects"), NavigateHelper.ToProjects, null));

WriteLiteral("</li>\r\n");

}

WriteLiteral("            </ol>\r\n        </div>\r\n    </div>\r\n\r\n    <nav class=\"row wrapper navbar " +
"navbar-default white-bg border-bottom\" role=\"navigation\">\r\n        <div class=\"co" +
"ntainer-fluid\">\r\n            <div class=\"navbar-header hidden-sm hidden-md hidden-l" +
"g\">\r\n                <a class=\"sub-navbar-toggle btn btn-primary collapsed\" href=" +
"\"#\" data-toggle=\"collapse\" data-target=\"#bs-example-navbar-collapse-2\" aria-expan" +
"ded=\"false\"><i class=\"fa fa-bars\"></i> </a>\r\n            </div>\r\n        \r\n     " +
"       <!-- Collect the nav links, forms, and other content for toggling -->\r\n  " +
"          <div class=\"collapse navbar-collapse\" id=\"bs-example-navbar-collapse-2\">" +
"\r\n                <ul class=\"nav navbar-nav\">\r\n");

 if (HttpContextHelper.IsAdmin)
{

WriteLiteral("                        <li>\r\n");

WriteLiteral("                            ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("Edit"), NavigateHelper.ToProjectsManage, null));

WriteLiteral("\r\n                        </li>\r\n");

WriteLiteral("                        <li>\r\n");

WriteLiteral("                            ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("New"), NavigateHelper.ToNewProject(Model.Group), null));

WriteLiteral("\r\n                        </li>\r\n");

}

WriteLiteral("                    ");

 if (HttpContextHelper.IsAdmin)
{

WriteLiteral("                        <li>\r\n");

WriteLiteral("                            ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("ImportProjectList"), NavigateHelper.ToProjectsImport, null));

WriteLiteral("\r\n                        </li>\r\n");

}

WriteLiteral("                    ");

 if (HttpContextHelper.IsAdmin || Model.UserCanExportProjects)
{

WriteLiteral("                        <li>\r\n");

WriteLiteral("                            ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("ExportProjectList"), NavigateHelper.ToProjectsExport(Model.Group), null));

WriteLiteral("\r\n                        </li>\r\n");

}

WriteLiteral("                    <li>\r\n");

WriteLiteral("                        ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("RssStatusFeed"), NavigateHelper.ToProjectsFeed, null));

WriteLiteral("\r\n                    </li>\r\n                    <li>\r\n");

WriteLiteral("                        ");

Write(MenuHelper.CreateActionLinkUrl(Html, Resources.GetResource("Documentation"), NavigateHelper.ToDocumentation(), null));

WriteLiteral("\r\n                    </li>\r\n                </ul>\r\n                <ul class=\"nav na" +
"vbar-nav navbar-right\">\r\n                    <li class=\"dropdown\">\r\n                 " +
"       <a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\">View <span clas" +
"s=\"caret\"></span></a>\r\n                        <ul class=\"dropdown-menu\" role=\"menu\"" +
">\r\n");

 foreach (string option in Model.LayoutOptions)
{

WriteLiteral("                                <li>");

Write(MenuHelper.CreateActionLinkUrl(Html, option, NavigateHelper.ToProjectsFilter(Model.Group, Model.Filter, option), null));

WriteLiteral("</li>\r\n");

}

WriteLiteral("                        </ul>\r\n                    </li>\r\n                </" +
"ul>\r\n\r\n            </div><!-- /.navbar-collapse -->\r\n        </div><!-- /.cont" +
"ainer-fluid -->\r\n    </nav>\r\n");

});

WriteLiteral("\r\n<div class=\"wrapper wrapper-content animated fadeInRight\">\r\n\r\n    <div id=\"S" +
"tats\">\r\n\r\n        <div class=\"row\">\r\n            <div class=\"col-xs-6 col-sm-6 col-" +
"md-3 col-lg-3\">\r\n                <div class=\"ibox\">\r\n                    <div clas" +
"s=\"ibox-title\" style=\"background-color: #1c84c6; border-top-width: 0px;color: whit" +
"e;\">\r\n                        <div class=\"pull-right\"><h5>");

Write(MenuHelper.CreateActionLinkUrl(Html, Model.RunningCount.ToString(), NavigateHelper.ToProjectsFilter(Model.Group, "1000", Model.Layout), new { @class = "text-white" }));

WriteLiteral("</h5></div>\r\n                        <h5>Running</h5>\r\n                    </div>\r" +
"\n                </div>\r\n            </div>\r\n            <div class=\"col-xs-6 col" +
"-sm-6 col-md-3 col-lg-3\">\r\n                <div class=\"ibox\">\r\n                 " +
"   <div class=\"ibox-title\" style=\"background-color: #1ab394; border-top-width: 0px" +
";color: white;\">\r\n                        <div class=\"pull-right\"><h5>");

Write(MenuHelper.CreateActionLinkUrl(Html, Model.SuccessCount.ToString(), NavigateHelper.ToProjectsFilter(Model.Group, "1002", Model.Layout), new { @class = "text-white" }));

WriteLiteral("</h5></div>\r\n                        <h5>Success</h5>\r\n                    </div>\r" +
"\n                </div>\r\n            </div>\r\n            <div class=\"col-xs-6 co" +
"l-sm-6 col-md-3 col-lg-3\">\r\n                <div class=\"ibox\">\r\n                 " +
"   <div class=\"ibox-title\" style=\"background-color: #ed5565; border-top-width: 0px" +
";color: white;\">\r\n                        <div class=\"pull-right\"><h5>");

Write(MenuHelper.CreateActionLinkUrl(Html, Model.FailedCount.ToString(), NavigateHelper.ToProjectsFilter(Model.Group, "1001", Model.Layout), new { @class = "text-white" }));

WriteLiteral("</h5></div>\r\n                        <h5>Failed</h5>\r\n                    </div>\r" +
"\n                </div>\r\n            </div>\r\n            <div class=\"col-xs-6 co" +
"l-sm-6 col-md-3 col-lg-3\">\r\n                <div class=\"ibox\">\r\n                 " +
"   <div class=\"ibox-title\" style=\"background-color: #f8ac59; border-top-width: 0px" +
";color: white;\">\r\n                        <div class=\"pull-right\"><h5>");

Write(MenuHelper.CreateActionLinkUrl(Html, Model.AbortedCount.ToString(), NavigateHelper.ToProjectsFilter(Model.Group, "1003", Model.Layout), new { @class = "text-white" }));

WriteLiteral("</h5></div>\r\n                        <h5>Aborted</h5>\r\n                    </div>" +
"\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n\r\n        ");

WriteLiteral("\r\n    </div>\r\n\r\n    <div id=\"Projects\">\r\n");

 if (Model.Layout.Equals("Card", StringComparison.OrdinalIgnoreCase))
{

if (string.IsNullOrEmpty(Model.Group))
{

Write(Html.Partial("_ProjectGroupCardWebPart",new ProjectGroupWebPartViewModel{ Projects = Model.Projects, SparklineGraphPoints = Model.StatsView }));

}
else
{

Write(Html.Partial("_ProjectGroupCardWebPart",new ProjectGroupWebPartViewModel{ Projects = Model.Projects.Where(p=>Model.Group.Equals(p.Group, StringComparison.OrdinalIgnoreCase)), SparklineGraphPoints = Model.StatsView }));

}

}
else
{

foreach (ProjectGroupViewModel filter in Model.Groups)
{

Write(Html.Partial("_ProjectGroupWebPart",new ProjectGroupWebPartViewModel{ Projects = Model.Projects.Where(p=>filter.Name.Equals(p.Group, StringComparison.OrdinalIgnoreCase)), Group = filter, SparklineGraphPoints = Model.StatsView }));

}

Write(Html.Partial("_ProjectGroupWebPart",new ProjectGroupWebPartViewModel{ Projects = Model.Projects.Where(p=> string.IsNullOrEmpty(p.Group)), SparklineGraphPoints = Model.StatsView }));

}

WriteLiteral("    </div>\r\n</div>\r\n\r\n\r\n");

DefineSection("Script", () => {
WriteLiteral("\r\n    <script type=\"text/javascript\">\r\n\r\n            var timeout;\r\n            var ha" +
"sh = \"");

Write(Model.Hash);

WriteLiteral("\";\r\n\r\n            function updatePanel() {\r\n                $.ajax({\r\n            " +
"        type: \"POST\",\r\n                    url: \"/projects/hash\",\r\n               " +
"     data: \"{}\",\r\n                    contentType: \"application/json; charset=utf-" +
"8\",\r\n                    dataType: \"json\",\r\n                    success: function (m" +
"sg) {\r\n\r\n                        if (msg != hash) {\r\n                            has" +
"h = msg;\r\n\r\n                            $.ajax({\r\n                            typ" +
"e: \"GET\",\r\n                            url: window.location.href,\r\n                  " +
"          success: function (data) {\r\n\r\n                                $(\"#Stats" +
"\").html($(\'#Stats\', data).html());\r\n                                $(\"#Projects\").htm" +
"l($(\'#Projects\', data).html());\r\n\r\n                                sparkLine();\r\n  " +
"                          }\r\n                        });\r\n                        }" +
"\r\n                    }\r\n                });\r\n\r\n                setTimeout(updatePan" +
"el, 1500);\r\n            }\r\n\r\n            function sparkLine() {\r\n                " +
"$(\'.inlinebar\').sparkline(\'html\', {\r\n                    type: \'bar\',\r\n            " +
"        barWidth: 4,\r\n                    height: \'18px\',\r\n                    bar" +
"Color: \'#1ab394\',\r\n                    negColor: \'#ed5565\',\r\n                    ze" +
"roColor: \'#1ab394\',\r\n                    disableTooltips: true,\r\n                   " +
" stackedBarColor: [\'#1ab394\', \'#ed5565\', \'#f8ac59\']\r\n                });\r\n      " +
"      }\r\n            $(document).ready(function () {\r\n\r\n                sparkLin" +
"e();\r\n                $.ajaxSetup({ cache: false });\r\n                updatePanel(" +
");\r\n            });\r\n\r\n    </script>\r\n");

});

        }
    }
}
#pragma warning restore 1591
