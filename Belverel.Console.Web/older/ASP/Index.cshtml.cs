#pragma warning disable 1591

namespace ASP {
    using System;
    using System.Collections.Generic;
    using System.IO;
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
    using WebMatrix.Data;
    using WebGrease;
    using Belverel.Console.Library.Entities;
    using Belverel.Console.Web.Library;
    
    #line 1 "..\..\Views\Documentation\Index.cshtml"
    using Belverel.Console.Library.Data;
    
    #line default
    #line hidden
    using Belverel.Console.Library.Entities;
    
    #line 2 "..\..\Views\Documentation\Index.cshtml"
    using Belverel.Console.Web.Library;
    
    #line default
    #line hidden
    using Belverel.Console.Web;
    
    #line 1 "..\..\Views\Documentation\Index.cshtml"
    using Belverel.Console.Library;
    
    #line default
    #line hidden
    using Belverel.Console.Web.Library;
    
    #line 3 "..\..\Views\Documentation\Index.cshtml"
    using Belverel.Console.Library.DataSync;
    
    #line default
    #line hidden
    using Belverel.Console.Library.Entities;
    
    #line 4 "..\..\Views\Documentation\Index.cshtml"
    using Belverel.Console.Library.Engine;
    
    #line default
    #line hidden
    using Belverel.Console.Library.Logging;
    
    #line default
    #line hidden
    using System.IO.Compression;
    
    #line 5 "..\..\Views\Documentation\Index.cshtml"
    using System.IO.Compression;
    
    #line default
    #line hidden
    
    #line 7 "..\..\Views\Documentation\Index.cshtml"
    
    #line default
    #line hidden
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/Documentation/Index.cshtml")]
    public class _Page_Views_Documentation_Index_cshtml : System.Web.Mvc.WebViewPage<Belverel.Console.Web.Library.DocumentationHelper> {
        public _Page_Views_Documentation_Index_cshtml() {
        }
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        public override void Execute() {
            
            #line 9 "..\..\Views\Documentation\Index.cshtml"
  
    Layout = null;

            
            #line default
            #line hidden
WriteLiteral("\r\n<!DOCTYPE html>\r\n<html");

WriteLiteral(" xmlns=\"http://www.w3.org/1999/xhtml\"");

WriteLiteral(">\r\n<head>\r\n    <title>\r\n        Integration Documentation\r\n    </title>\r\n    <meta");

WriteLiteral(" http-equiv=\"X-UA-Compatible\"");

WriteLiteral(" content=\"IE=10,9,8\"");

WriteLiteral(" />\r\n    <link");

WriteLiteral(" href=\"/favicon.ico\"");

WriteLiteral(" rel=\"Shortcut Icon\"");

WriteLiteral(" />\r\n    <style>\r\n        body {\r\n            font-family: Helvetica, arial, sans-s" +
"erif;\r\n            font-size: 14px;\r\n            line-height: 1.6;\r\n            padding-" +
"top: 10px;\r\n            padding-bottom: 10px;\r\n            background-color: white;" +
"\r\n            padding: 30px;\r\n        }\r\n\r\n            body > *:first-child {\r\n   " +
"             margin-top: 0 !important;\r\n            }\r\n\r\n            body > *:la" +
"st-child {\r\n                margin-bottom: 0 !important;\r\n            }\r\n\r\n        " +
"a {\r\n            color: #4183C4;\r\n        }\r\n\r\n            a.absent {\r\n             " +
"   color: #cc0000;\r\n            }\r\n\r\n            a.anchor {\r\n                displa" +
"y: block;\r\n                padding-left: 30px;\r\n                margin-left: -30px;\r\n " +
"               cursor: pointer;\r\n                position: absolute;\r\n               " +
" top: 0;\r\n                left: 0;\r\n                bottom: 0;\r\n            }\r\n\r\n        " +
"h1, h2, h3, h4, h5, h6 {\r\n            margin: 20px 0 10px;\r\n            padding: 0;\r\n   " +
"         font-weight: bold;\r\n            -webkit-font-smoothing: antialiased;\r\n       " +
"     cursor: text;\r\n            position: relative;\r\n        }\r\n\r\n            h1:" +
"hover a.anchor, h2:hover a.anchor, h3:hover a.anchor, h4:hover a.anchor, h5:hover a." +
"anchor, h6:hover a.anchor {\r\n                text-decoration: none;\r\n            }\r\n" +
"\r\n            h1 tt, h1 code {\r\n                font-size: inherit;\r\n            }\r\n" +
"\r\n            h2 tt, h2 code {\r\n                font-size: inherit;\r\n            }\r\n" +
"\r\n            h3 tt, h3 code {\r\n                font-size: inherit;\r\n            }\r\n" +
"\r\n            h4 tt, h4 code {\r\n                font-size: inherit;\r\n            }\r\n" +
"\r\n            h5 tt, h5 code {\r\n                font-size: inherit;\r\n            }\r\n" +
"\r\n            h6 tt, h6 code {\r\n                font-size: inherit;\r\n            }\r\n" +
"\r\n        h1 {\r\n            font-size: 28px;\r\n            color: black;\r\n        }\r" +
"\n\r\n        h2 {\r\n            font-size: 24px;\r\n            border-bottom: 1px solid" +
" #cccccc;\r\n            color: black;\r\n        }\r\n\r\n        h3 {\r\n            font-" +
"size: 18px;\r\n        }\r\n\r\n        h4 {\r\n            font-size: 16px;\r\n        }\r\n\r" +
"\n        h5 {\r\n            font-size: 14px;\r\n        }\r\n\r\n        h6 {\r\n            col" +
"or: #777777;\r\n            font-size: 14px;\r\n        }\r\n\r\n        p, blockquote, ul, o" +
"l, dl, li, table, pre {\r\n            margin: 15px 0;\r\n        }\r\n\r\n        hr {\r\n      " +
"      border: 0 none;\r\n            color: #cccccc;\r\n            height: 4px;\r\n        " +
"    padding: 0;\r\n        }\r\n\r\n        body > h2:first-child {\r\n            margin-to" +
"p: 0;\r\n            padding-top: 0;\r\n        }\r\n\r\n        body > h1:first-child {\r\n   " +
"         margin-top: 0;\r\n            padding-top: 0;\r\n        }\r\n\r\n            body" +
" > h1:first-child + h2 {\r\n                margin-top: 0;\r\n                padding-top: " +
"0;\r\n            }\r\n\r\n        body > h3:first-child, body > h4:first-child, body > h5" +
":first-child, body > h6:first-child {\r\n            margin-top: 0;\r\n            paddi" +
"ng-top: 0;\r\n        }\r\n\r\n        a:first-child h1, a:first-child h2, a:first-child h" +
"3, a:first-child h4, a:first-child h5, a:first-child h6 {\r\n            margin-top: 0;\r" +
"\n            padding-top: 0;\r\n        }\r\n\r\n        h1 p, h2 p, h3 p, h4 p, h5 p, h6 p" +
" {\r\n            margin-top: 0;\r\n        }\r\n\r\n        li p.first {\r\n            displ" +
"ay: inline-block;\r\n        }\r\n\r\n        ul, ol {\r\n            padding-left: 30px;\r\n" +
"        }\r\n\r\n            ul :first-child, ol :first-child {\r\n                margin-t" +
"op: 0;\r\n            }\r\n\r\n            ul :last-child, ol :last-child {\r\n             " +
"   margin-bottom: 0;\r\n            }\r\n\r\n        dl {\r\n            padding: 0;\r\n        " +
"}\r\n\r\n            dl dt {\r\n                font-size: 14px;\r\n                font-w" +
"eight: bold;\r\n                font-style: italic;\r\n                padding: 0;\r\n        " +
"        margin: 15px 0 5px;\r\n            }\r\n\r\n                dl dt:first-child {\r\n   " +
"                 padding: 0;\r\n                }\r\n\r\n                dl dt > :first-chil" +
"d {\r\n                    margin-top: 0;\r\n                }\r\n\r\n                dl dt > :" +
"last-child {\r\n                    margin-bottom: 0;\r\n                }\r\n\r\n            d" +
"l dd {\r\n                margin: 0 0 15px;\r\n                padding: 0 15px;\r\n            " +
"}\r\n\r\n                dl dd > :first-child {\r\n                    margin-top: 0;\r\n    " +
"            }\r\n\r\n                dl dd > :last-child {\r\n                    margin-botto" +
"m: 0;\r\n                }\r\n\r\n        blockquote {\r\n            border-left: 4px solid #" +
"dddddd;\r\n            padding: 0 15px;\r\n            color: #777777;\r\n        }\r\n\r\n    " +
"        blockquote > :first-child {\r\n                margin-top: 0;\r\n            }\r\n\r\n " +
"           blockquote > :last-child {\r\n                margin-bottom: 0;\r\n            }\r\n" +
"\r\n        table {\r\n            padding: 0;\r\n        }\r\n\r\n            table tr {\r" +
"\n                border-top: 1px solid #cccccc;\r\n                background-color: whi" +
"te;\r\n                margin: 0;\r\n                padding: 0;\r\n            }\r\n\r\n         " +
"       table tr:nth-child(2n) {\r\n                    background-color: #f8f8f8;\r\n      " +
"          }\r\n\r\n                table tr th {\r\n                    font-weight: bold;\r" +
"\n                    border: 1px solid #cccccc;\r\n                    text-align: left;" +
"\r\n                    margin: 0;\r\n                    padding: 6px 13px;\r\n                }\r\n\r\n        " +
"        table tr td {\r\n                    border: 1px solid #cccccc;\r\n                " +
"    text-align: left;\r\n                    margin: 0;\r\n                    padding: 6px 1" +
"3px;\r\n                }\r\n\r\n                    table tr th :first-child, table tr td " +
":first-child {\r\n                        margin-top: 0;\r\n                    }\r\n\r\n           " +
"         table tr th :last-child, table tr td :last-child {\r\n                        ma" +
"rgin-bottom: 0;\r\n                    }\r\n\r\n        img {\r\n            max-width: 100%;\r\n" +
"        }\r\n\r\n        span.frame {\r\n            display: block;\r\n            overflow:" +
" hidden;\r\n        }\r\n\r\n            span.frame > span {\r\n                border: 1px so" +
"lid #dddddd;\r\n                display: block;\r\n                float: left;\r\n             " +
"   overflow: hidden;\r\n                margin: 13px 0 0;\r\n                padding: 7px;\r\n  " +
"              width: auto;\r\n            }\r\n\r\n            span.frame span img {\r\n        " +
"        display: block;\r\n                float: left;\r\n            }\r\n\r\n            spa" +
"n.frame span span {\r\n                clear: both;\r\n                color: #333333;\r\n     " +
"           display: block;\r\n                padding: 5px 0 0;\r\n            }\r\n\r\n        spa" +
"n.align-center {\r\n            display: block;\r\n            overflow: hidden;\r\n          " +
"  clear: both;\r\n        }\r\n\r\n            span.align-center > span {\r\n                di" +
"splay: block;\r\n                overflow: hidden;\r\n                margin: 13px auto 0;\r\n" +
"                text-align: center;\r\n            }\r\n\r\n            span.align-center sp" +
"an img {\r\n                margin: 0 auto;\r\n                text-align: center;\r\n       " +
"     }\r\n\r\n        span.align-right {\r\n            display: block;\r\n            overflo" +
"w: hidden;\r\n            clear: both;\r\n        }\r\n\r\n            span.align-right > spa" +
"n {\r\n                display: block;\r\n                overflow: hidden;\r\n               " +
" margin: 13px 0 0;\r\n                text-align: right;\r\n            }\r\n\r\n            span" +
".align-right span img {\r\n                margin: 0;\r\n                text-align: right;\r\n " +
"           }\r\n\r\n        span.float-left {\r\n            display: block;\r\n            marg" +
"in-right: 13px;\r\n            overflow: hidden;\r\n            float: left;\r\n        }\r\n\r\n  " +
"          span.float-left span {\r\n                margin: 13px 0 0;\r\n            }\r\n\r\n   " +
"     span.float-right {\r\n            display: block;\r\n            margin-left: 13px;\r\n   " +
"         overflow: hidden;\r\n            float: right;\r\n        }\r\n\r\n            span.f" +
"loat-right > span {\r\n                display: block;\r\n                overflow: hidden;\r\n  " +
"              margin: 13px auto 0;\r\n                text-align: right;\r\n            }\r\n\r\n  " +
"      code, tt {\r\n            margin: 0 2px;\r\n            padding: 0 5px;\r\n            wh" +
"ite-space: nowrap;\r\n            border: 1px solid #eaeaea;\r\n            background-color" +
": #f8f8f8;\r\n            border-radius: 3px;\r\n        }\r\n\r\n        pre code {\r\n        " +
"    margin: 0;\r\n            padding: 0;\r\n            white-space: pre;\r\n            bord" +
"er: none;\r\n            background: transparent;\r\n        }\r\n\r\n        .highlight pre" +
" {\r\n            background-color: #f8f8f8;\r\n            border: 1px solid #cccccc;\r\n    " +
"        font-size: 13px;\r\n            line-height: 19px;\r\n            overflow: auto;\r\n  " +
"          padding: 6px 10px;\r\n            border-radius: 3px;\r\n        }\r\n\r\n        pre" +
" {\r\n            background-color: #f8f8f8;\r\n            border: 1px solid #cccccc;\r\n    " +
"        font-size: 13px;\r\n            line-height: 19px;\r\n            overflow: auto;\r\n  " +
"          padding: 6px 10px;\r\n            border-radius: 3px;\r\n        }\r\n\r\n            pr" +
"e code, pre tt {\r\n                background-color: transparent;\r\n                border:" +
" none;\r\n            }\r\n\r\n        .p2 {\r\n            background-color: transparent;\r\n  " +
"          border: none;\r\n            padding: 0px 0px;\r\n        }\r\n\r\n        ");

WriteLiteral(@"@media print {
            h1 {
                page-break-before: always;
            }
        }

        table {
            border-collapse: collapse;
        }

            table th {
                color: white;
                background: #4183c4;
            }
    </style>
</head>
<body>
    <h1>Integration Documentation</h1>
    <h2>Document Date: ");

            
            #line 534 "..\..\Views\Documentation\Index.cshtml"
                  Write(DateTime.Now.ToLongDateString());

            
            #line default
            #line hidden
WriteLiteral("</h2>\r\n    <hr />\r\n    <h2>Introduction</h2>\r\n    <p>");

            
            #line 537 "..\..\Views\Documentation\Index.cshtml"
  Write(Html.Raw(Model.GetOverview()));

            
            #line default
            #line hidden
WriteLiteral("</p>\r\n\r\n    <h2>Management Servers</h2>\r\n    <p>The OUVVI server can be managed fr" +
"om a website located on the management servers.</p>\r\n    <table>\r\n        <tr>\r\n    " +
"        <th>Management Server</th>\r\n        </tr>\r\n        <tr>\r\n            <td>");

            
            #line 545 "..\..\Views\Documentation\Index.cshtml"
           Write(System.Environment.MachineName);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n        </tr>\r\n    </table>\r\n\r\n    <h2>Server SQL Databases</h2>\r\n    <p>T" +
"his database is used to store the projects to be executed, the status of each proj" +
"ect, the logs associated with each run of the project. In addition it manages whe" +
"n a project should be executed.</p>\r\n    <table>\r\n        <tr>\r\n            <th>" +
"SQL Server</th>\r\n            <th>Database Name</th>\r\n        </tr>\r\n");

            
            #line 558 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 558 "..\..\Views\Documentation\Index.cshtml"
     OuvviDbInfo DBInf = Model.GetOuvviDBDetails();

            
            #line default
            #line hidden
WriteLiteral("            <tr>\r\n                <td><b>");

            
            #line 560 "..\..\Views\Documentation\Index.cshtml"
              Write(DBInf.ServerName);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n                <td><b>");

            
            #line 561 "..\..\Views\Documentation\Index.cshtml"
              Write(DBInf.DatabaseName);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n            </tr>\r\n");

WriteLiteral("\r\n    </table>\r\n\r\n    <h2>Worker Servers</h2>\r\n    <p>The worker servers host " +
"the worker services that run the projects stored in the SQL Database in the sectio" +
"n above. There can be more than one worker server but only a single SQL Database " +
"to coordinate the server.</p>\r\n    <table>\r\n        <tr>\r\n            <th>Integr" +
"ation Server(s)</th>\r\n        </tr>\r\n");

            
            #line 569 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 569 "..\..\Views\Documentation\Index.cshtml"
         foreach (var ss in Model.GetServices().Select(s => s.AgentName).Distinct()) {
            
            #line default
            #line hidden
WriteLiteral("            <tr>\r\n                <td><b>");

            
            #line 571 "..\..\Views\Documentation\Index.cshtml"
                  Write(ss);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n            </tr>\r\n");

            
            #line 573 "..\..\Views\Documentation\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("    </table>\r\n    <h2>Worker Service Server Locations</h2>\r\n    <p>Each Worker server" +
" hosts a set of services that can execute projects.</p>\r\n    <table>\r\n\r\n        <tr>" +
"\r\n            <th>Integration Service</th>\r\n            <th>Service Location</th>\r\n  " +
"      </tr>\r\n");

            
            #line 583 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 583 "..\..\Views\Documentation\Index.cshtml"
         foreach (var SVR in Model.GetServices()) {
            
            #line default
            #line hidden
WriteLiteral("            <tr>\r\n                <td><b>");

            
            #line 585 "..\..\Views\Documentation\Index.cshtml"
                  Write(SVR.Name);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                <td>");

            
            #line 587 "..\..\Views\Documentation\Index.cshtml"
               Write(SVR.AgentName);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n            </tr>\r\n");

            
            #line 589 "..\..\Views\Documentation\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("    </table>\r\n\r\n    <h2>Environment Configuration</h2>\r\n    <p>The OUVVI environme" +
"nt is configured as below.</p>\r\n    <table>\r\n        <tr>\r\n            <th>Configur" +
"ation Parameter</th>\r\n            <th>Configuration Value</th>\r\n        </tr>\r\n");

            
            #line 598 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 598 "..\..\Views\Documentation\Index.cshtml"
         foreach (var S in Model.GetConfiguration()) {
            
            #line default
            #line hidden
WriteLiteral("            <tr>\r\n                <td><b>");

            
            #line 600 "..\..\Views\Documentation\Index.cshtml"
                  Write(S.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                <td>");

            
            #line 602 "..\..\Views\Documentation\Index.cshtml"
               Write(S.Value);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n            </tr>\r\n");

            
            #line 604 "..\..\Views\Documentation\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("    </table>\r\n\r\n    <h2>User Configuration</h2>\r\n    <p>The following variables hav" +
"e been created to assist with running projects and are configured as below. </p>\r" +
"\n    <p>These variables are used when sharing Project configuration. e.g. you will s" +
"ee them referenced as {{EndofDay}} in some projects.</p>\r\n    <table>\r\n        <" +
"tr>\r\n            <th>User Parameter</th>\r\n            <th>Configuration Value</th>" +
"\r\n        </tr>\r\n");

            
            #line 614 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 614 "..\..\Views\Documentation\Index.cshtml"
         foreach (var Z in Model.GetUserConfiguration()) {
            
            #line default
            #line hidden
WriteLiteral("            <tr>\r\n                <td><b>");

            
            #line 616 "..\..\Views\Documentation\Index.cshtml"
                  Write(Z.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                <td>");

            
            #line 618 "..\..\Views\Documentation\Index.cshtml"
               Write(Z.Value);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n            </tr>\r\n");

            
            #line 620 "..\..\Views\Documentation\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("    </table>\r\n\r\n    <h2>Projects</h2>\r\n    <p>Below is a list of projects within " +
"this environment. Some of the projects below may have all of their steps disabled." +
"</p>\r\n    <ol>\r\n");

            
            #line 626 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 626 "..\..\Views\Documentation\Index.cshtml"
         foreach (ProjectInfo project in Model.GetProjects()) {
            
            #line default
            #line hidden
WriteLiteral("            <li><a");

WriteAttribute("href", Tuple.Create(" href=\"", 13479), Tuple.Create("\"", 13506)
            
            #line 627 "..\..\Views\Documentation\Index.cshtml"
, Tuple.Create(Tuple.Create("", 13486), Tuple.Create("#project_", 13486), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 13495), Tuple.Create<System.Object, System.Int32>(project.ID
            
            #line default
            #line hidden
, 13495), false)
);

WriteLiteral(">");

            
            #line 627 "..\..\Views\Documentation\Index.cshtml"
                                                Write(project.Name);

            
            #line default
            #line hidden
WriteLiteral("</a></li>\r\n");

            
            #line 628 "..\..\Views\Documentation\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("    </ol>\r\n");

            
            #line 630 "..\..\Views\Documentation\Index.cshtml"
    
            
            #line default
            #line hidden
            
            #line 630 "..\..\Views\Documentation\Index.cshtml"
     foreach (ProjectInfo project in Model.GetProjects()) {
            
            #line default
            #line hidden
WriteLiteral("        <h3");

WriteAttribute("id", Tuple.Create(" id=\"", 13623), Tuple.Create("\"", 13647)
            
            #line 631 "..\..\Views\Documentation\Index.cshtml"
, Tuple.Create(Tuple.Create("", 13628), Tuple.Create("project_", 13628), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 13636), Tuple.Create<System.Object, System.Int32>(project.ID
            
            #line default
            #line hidden
, 13636), false)
);

WriteLiteral(">");

            
            #line 631 "..\..\Views\Documentation\Index.cshtml"
                                                Write(project.Name);

            
            #line default
            #line hidden
WriteLiteral("</h3>\r\n");

WriteLiteral("        <h4>Description</h4>\r\n");

            
            #line 633 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
            
            #line 633 "..\..\Views\Documentation\Index.cshtml"
         if (!string.IsNullOrWhiteSpace(project.Content1)) {
            
            #line default
            #line hidden
WriteLiteral("            <p>\r\n");

WriteLiteral("                ");

            
            #line 635 "..\..\Views\Documentation\Index.cshtml"
           Write(Html.Raw(project.Content1));

            
            #line default
            #line hidden
WriteLiteral("\r\n            </p>\r\n");

            
            #line 637 "..\..\Views\Documentation\Index.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("        <p>\r\n            <span>This project runs in <b>");

            
            #line 639 "..\..\Views\Documentation\Index.cshtml"
                                   Write(project.StartMode.ToString());

            
            #line default
            #line hidden
WriteLiteral("</b> mode</span>\r\n");

            
            #line 640 "..\..\Views\Documentation\Index.cshtml"
            
            
            #line default
            #line hidden
            
            #line 640 "..\..\Views\Documentation\Index.cshtml"
             if (project.StartMode == ProjectStartMode.Singleton) {
            
            #line default
            #line hidden
WriteLiteral("                <span>meaning that <b> only one instance</b> of the project can be" +
" running at any one point in time.</span>\r\n");

            
            #line 642 "..\..\Views\Documentation\Index.cshtml"
            } else {
            
            #line default
            #line hidden
WriteLiteral("                <span>meaning that only <b>many instances</b> of the project can be" +
" run at one point in time.</span>\r\n");

            
            #line 644 "..\..\Views\Documentation\Index.cshtml"
            }
            
            #line default
            #line hidden
WriteLiteral("        </p>\r\n");

WriteLiteral("        <p>\r\n            <span>This project is run under the security context of </s" +
"pan>\r\n");

            
            #line 647 "..\..\Views\Documentation\Index.cshtml"
            
            
            #line default
            #line hidden
            
            #line 647 "..\..\Views\Documentation\Index.cshtml"
             if (!string.IsNullOrWhiteSpace(project.Credentials)) {
            
            #line default
            #line hidden
WriteLiteral("                <strong>");

            
            #line 648 "..\..\Views\Documentation\Index.cshtml"
                   Write(project.Credentials);

            
            #line default
            #line hidden
WriteLiteral("</strong>\r\n");

            
            #line 649 "..\..\Views\Documentation\Index.cshtml"
            } else {
            
            #line default
            #line hidden
WriteLiteral("                <span>the running process</span>\r\n");

            
            #line 651 "..\..\Views\Documentation\Index.cshtml"
            }
            
            #line default
            #line hidden
WriteLiteral("            <span>and will use this context to execute steps.</span>\r\n        </" +
"p>\r\n");

            
            #line 653 "..\..\Views\Documentation\Index.cshtml"
        List<Trigger> Srules = Model.GetTriggers(project);
        if (Srules.Count > 0) {
            
            #line default
            #line hidden
WriteLiteral("            <h4>Triggers that run this Project</h4>\r\n");

            
            #line 655 "..\..\Views\Documentation\Index.cshtml"
            
            
            #line default
            #line hidden
WriteLiteral("            <ol>\r\n");

            
            #line 657 "..\..\Views\Documentation\Index.cshtml"
                foreach (var rule in Srules) {
            
            #line default
            #line hidden
WriteLiteral("                    <li><a");

WriteAttribute("href", Tuple.Create(" href=\"", 15091), Tuple.Create("\"", 15118)
            
            #line 658 "..\..\Views\Documentation\Index.cshtml"
, Tuple.Create(Tuple.Create("", 15098), Tuple.Create("#trigger_", 15098), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 15107), Tuple.Create<System.Object, System.Int32>(rule.ID
            
            #line default
            #line hidden
, 15107), false)
);

WriteLiteral(">");

            
            #line 658 "..\..\Views\Documentation\Index.cshtml"
                                                Write(rule.Name);

            
            #line default
            #line hidden
WriteLiteral("</a></li>\r\n");

            
            #line 659 "..\..\Views\Documentation\Index.cshtml"
                }
            
            #line default
            #line hidden
WriteLiteral("            </ol>\r\n");

            
            #line 661 "..\..\Views\Documentation\Index.cshtml"
        }
            
            #line default
            #line hidden
WriteLiteral("        <h4>Steps</h4>\r\n");

            
            #line 663 "..\..\Views\Documentation\Index.cshtml"
        
            
            #line default
            #line hidden
WriteLiteral("        <ol>\r\n");

            
            #line 665 "..\..\Views\Documentation\Index.cshtml"
            foreach (ProjectStep job in Model.GetSteps(project)) {
            
            #line default
            #line hidden
WriteLiteral("                <li><a");

WriteAttribute("href", Tuple.Create(" href=\"", 15330), Tuple.Create("\"", 15351)
            
            #line 666 "..\..\Views\Documentation\Index.cshtml"
, Tuple.Create(Tuple.Create("", 15337), Tuple.Create("#step_", 15337), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 15343), Tuple.Create<System.Object, System.Int32>(job.ID
            
            #line default
            #line hidden
, 15343), false)
);

WriteLiteral(">");

            
            #line 666 "..\..\Views\Documentation\Index.cshtml"
                                         Write(job.Name);

            
            #line default
            #line hidden
WriteLiteral("</a></li>\r\n");

            
            #line 667 "..\..\Views\Documentation\Index.cshtml"
            }
            
            #line default
            #line hidden
WriteLiteral("        </ol>\r\n");

            
            #line 669 "..\..\Views\Documentation\Index.cshtml"
        if (Srules.Count > 0) {
            
            #line default
            #line hidden
WriteLiteral("            <h5>Trigger Details</h5>\r\n");

            
            #line 671 "..\..\Views\Documentation\Index.cshtml"
            
            
            #line default
            #line hidden
WriteLiteral("            <ol>\r\n");

            
            #line 673 "..\..\Views\Documentation\Index.cshtml"
                foreach (var rule in Srules) {
                    TriggerInfo ruleDetails = Model.GetOuvviTriggerInfo(rule);
            
            #line default
            #line hidden
WriteLiteral("                    <li>\r\n                        <h6");

WriteAttribute("id", Tuple.Create(" id=\"", 15705), Tuple.Create("\"", 15729)
            
            #line 675 "..\..\Views\Documentation\Index.cshtml"
, Tuple.Create(Tuple.Create("", 15710), Tuple.Create("trigger_", 15710), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 15718), Tuple.Create<System.Object, System.Int32>(rule.ID
            
            #line default
            #line hidden
, 15718), false)
);

WriteLiteral(">");

            
            #line 675 "..\..\Views\Documentation\Index.cshtml"
                                                         Write(rule.Name);

            
            #line default
            #line hidden
WriteLiteral("</h6>\r\n                        <p>");

            
            #line 676 "..\..\Views\Documentation\Index.cshtml"
                      Write(Html.Raw(ruleDetails.Description));

            
            #line default
            #line hidden
WriteLiteral("</p>\r\n                        <h6>Configuration for ");

            
            #line 677 "..\..\Views\Documentation\Index.cshtml"
                                       Write(ruleDetails.DisplayName);

            
            #line default
            #line hidden
WriteLiteral("</h6>\r\n                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Configuration Parameter</th>\r\n                        " +
"        <th>Configuration Value</th>\r\n                            </tr>\r\n");

            
            #line 682 "..\..\Views\Documentation\Index.cshtml"
                            
            
            #line default
            #line hidden
            
            #line 682 "..\..\Views\Documentation\Index.cshtml"
                             foreach (var p in ruleDetails.Parameters) {
                            
            #line default
            #line hidden
WriteLiteral("                                <tr>\r\n                                    <td" +
"><b>");

            
            #line 684 "..\..\Views\Documentation\Index.cshtml"
                                           Write(p.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                                    <td>");

            
            #line 686 "..\..\Views\Documentation\Index.cshtml"
                                   Write(p.Value);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                </tr>\r\n");

            
            #line 688 "..\..\Views\Documentation\Index.cshtml"
                            }

            
            #line default
            #line hidden
WriteLiteral("                        </table>\r\n                    </li>\r\n");

            
            #line 691 "..\..\Views\Documentation\Index.cshtml"
                }
            
            #line default
            #line hidden
WriteLiteral("            </ol>\r\n");

            
            #line 693 "..\..\Views\Documentation\Index.cshtml"
        }
            
            #line default
            #line hidden
WriteLiteral("        <h3>Step Details</h3>\r\n");

WriteLiteral("        <div>\r\n");

            
            #line 697 "..\..\Views\Documentation\Index.cshtml"
            foreach (ProjectStep step in Model.GetSteps(project)) {
            
            #line default
            #line hidden
WriteLiteral("                <h3");

WriteAttribute("id", Tuple.Create(" id=\"", 16717), Tuple.Create("\"", 16735)
            
            #line 699 "..\..\Views\Documentation\Index.cshtml"
, Tuple.Create(Tuple.Create("", 16722), Tuple.Create("step_", 16722), true)
            
            #line default
            #line hidden
, Tuple.Create(Tuple.Create("", 16727), Tuple.Create<System.Object, System.Int32>(step.ID
            
            #line default
            #line hidden
, 16727), false)
);

WriteLiteral(">");

            
            #line 699 "..\..\Views\Documentation\Index.cshtml"
                                      Write(step.Name);

            
            #line default
            #line hidden
WriteLiteral("</h3>\r\n");

            
            #line 700 "..\..\Views\Documentation\Index.cshtml"
                
            
            #line default
            #line hidden
            
            #line 700 "..\..\Views\Documentation\Index.cshtml"
                 if (!string.IsNullOrWhiteSpace(step.Content1)) {
            
            #line default
            #line hidden
WriteLiteral("                    <p>");

            
            #line 701 "..\..\Views\Documentation\Index.cshtml"
                  Write(Html.Raw(step.Content1));

            
            #line default
            #line hidden
WriteLiteral("</p>\r\n");

            
            #line 702 "..\..\Views\Documentation\Index.cshtml"
                }

            
            #line default
            #line hidden
            
            #line 703 "..\..\Views\Documentation\Index.cshtml"
                 switch (step.RunCondition) {
                    case RunCondition.Always:
            
            #line default
            #line hidden
WriteLiteral("                        <p>This step is execute under any condition</p>\r\n");

            
            #line 706 "..\..\Views\Documentation\Index.cshtml"
                        break;
                    case RunCondition.LastStepFailed:
            
            #line default
            #line hidden
WriteLiteral("                        <p>This step is will only execute when there has been a" +
" failure within the project</p>\r\n");

            
            #line 709 "..\..\Views\Documentation\Index.cshtml"
                        break;
                    case RunCondition.LastStepSucceded:
            
            #line default
            #line hidden
WriteLiteral("                        <p>This step is will only run when all previous steps h" +
"as been successfully run.</p>\r\n");

            
            #line 712 "..\..\Views\Documentation\Index.cshtml"
                        break;
                }
            
            #line default
            #line hidden
WriteLiteral("                <p>This step is configured to retry ");

            
            #line 714 "..\..\Views\Documentation\Index.cshtml"
                               Write(step.RetryCount);

            
            #line default
            #line hidden
WriteLiteral(" times before marking itself as failed.</p>\r\n");

            
            #line 715 "..\..\Views\Documentation\Index.cshtml"
                
            
            #line default
            #line hidden
            
            #line 715 "..\..\Views\Documentation\Index.cshtml"
                 if (!string.IsNullOrEmpty(step.DependencyName)) {
            
            #line default
            #line hidden
WriteLiteral("                    <p>This step is configured to execute on the named service in" +
"stance(s) <strong>");

            
            #line 716 "..\..\Views\Documentation\Index.cshtml"
                                                                               Write(step.DependencyName);

            
            #line default
            #line hidden
WriteLiteral("</strong>.</p>\r\n");

            
            #line 717 "..\..\Views\Documentation\Index.cshtml"
                }
                DataSyncProject stepinfo = Model.GetDataSyncProjectInfo(step);
                if (stepinfo == null)
                {
                    OuvviStepInfo job = Model.GetOuvviStepInfo(step);
            
            #line default
            #line hidden
WriteLiteral("                    <p>");

            
            #line 720 "..\..\Views\Documentation\Index.cshtml"
                  Write(job.Description);

            
            #line default
            #line hidden
WriteLiteral("</p>\r\n");

WriteLiteral("                    <h3>Configuration for ");

            
            #line 721 "..\..\Views\Documentation\Index.cshtml"
                                   Write(job.DisplayName);

            
            #line default
            #line hidden
WriteLiteral("</h3>\r\n");

WriteLiteral("                    <table>\r\n                        <tr>\r\n                 " +
"           <th>Configuration Parameter</th>\r\n                            <th>Configur" +
"ation Value</th>\r\n                        </tr>\r\n");

            
            #line 726 "..\..\Views\Documentation\Index.cshtml"
                        
            
            #line default
            #line hidden
            
            #line 726 "..\..\Views\Documentation\Index.cshtml"
                         foreach (var p in job.Parameters) {
                        
            #line default
            #line hidden
WriteLiteral("                            <tr>\r\n                                <td><b>");

            
            #line 728 "..\..\Views\Documentation\Index.cshtml"
                                       Write(p.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                                <td>");

            
            #line 730 "..\..\Views\Documentation\Index.cshtml"
                               Write(p.Value);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                            </tr>\r\n");

            
            #line 732 "..\..\Views\Documentation\Index.cshtml"
                        }

            
            #line default
            #line hidden
WriteLiteral("                    </table>\r\n");

            
            #line 734 "..\..\Views\Documentation\Index.cshtml"
                    var ssisStepInfo = Model.GetSSISProjectInfo(step);
                    if (ssisStepInfo != null)
                    {
            
            #line default
            #line hidden
WriteLiteral("                        <h3>SSIS Package Properties</h3>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Configuration Parameter</th>\r\n                        " +
"        <th>Configuration Value</th>\r\n                            </tr>\r\n");

            
            #line 739 "..\..\Views\Documentation\Index.cshtml"
                            
            
            #line default
            #line hidden
            
            #line 739 "..\..\Views\Documentation\Index.cshtml"
                             foreach (KeyValuePair<string,string> p in ssisStepInfo.Properties.OrderBy(p => p.Key)) {
                            
            #line default
            #line hidden
WriteLiteral("                                <tr>\r\n                                    <td" +
"><b>");

            
            #line 741 "..\..\Views\Documentation\Index.cshtml"
                                           Write(p.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                                    <td>");

            
            #line 743 "..\..\Views\Documentation\Index.cshtml"
                                   Write(p.Value);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                </tr>\r\n");

            
            #line 745 "..\..\Views\Documentation\Index.cshtml"
                            }

            
            #line default
            #line hidden
WriteLiteral("                        </table>\r\n");

            
            #line 747 "..\..\Views\Documentation\Index.cshtml"
                    }
                } else if (stepinfo.Source != null && stepinfo.Target != null) {
            
            #line default
            #line hidden
WriteLiteral("                        <h4>Source and Target Configuration</h4>\r\n");

WriteLiteral("                        <p>This step synchronizes data between ");

            
            #line 750 "..\..\Views\Documentation\Index.cshtml"
                                                           Write(stepinfo.Source.Name);

            
            #line default
            #line hidden
WriteLiteral(" and ");

            
            #line 750 "..\..\Views\Documentation\Index.cshtml"
                                                                                      Write(stepinfo.Target.Name);

            
            #line default
            #line hidden
WriteLiteral("</p>\r\n");

WriteLiteral("                        <h4>Source ");

            
            #line 751 "..\..\Views\Documentation\Index.cshtml"
                            Write(stepinfo.Source.Name);

            
            #line default
            #line hidden
WriteLiteral(" configuration</h4>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Configuration Parameter</th>\r\n                        " +
"        <th>Configuration Value</th>\r\n                            </tr>\r\n");

            
            #line 756 "..\..\Views\Documentation\Index.cshtml"
                            
            
            #line default
            #line hidden
            
            #line 756 "..\..\Views\Documentation\Index.cshtml"
                             foreach (var p in stepinfo.Source.Parameters) {
                            
            #line default
            #line hidden
WriteLiteral("                                <tr>\r\n                                    <td" +
"><b>");

            
            #line 758 "..\..\Views\Documentation\Index.cshtml"
                                           Write(p.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                                    <td>\r\n");

            
            #line 760 "..\..\Views\Documentation\Index.cshtml"
                                        
            
            #line default
            #line hidden
            
            #line 760 "..\..\Views\Documentation\Index.cshtml"
                                         if (p.Value.Length > 60) {
                                            
            #line default
            #line hidden
WriteLiteral("                                            <pre");

WriteLiteral(" class=\"p2\"");

WriteLiteral(">");

            
            #line 761 "..\..\Views\Documentation\Index.cshtml"
                                                                     Write(p.Value);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n");

            
            #line 762 "..\..\Views\Documentation\Index.cshtml"
                                        } else {
            
            #line default
            #line hidden
            
            #line 762 "..\..\Views\Documentation\Index.cshtml"
                                       Write(p.Value);

            
            #line default
            #line hidden
            
            #line 762 "..\..\Views\Documentation\Index.cshtml"
                                                    
                                        }
                                        
            
            #line default
            #line hidden
WriteLiteral("\r\n                                    </td>\r\n                                </tr" +
">\r\n");

            
            #line 766 "..\..\Views\Documentation\Index.cshtml"
                            }

            
            #line default
            #line hidden
WriteLiteral("                        </table>\r\n");

WriteLiteral("                        <h3>Source Actions</h3>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Add</th>\r\n                                <th>Upda" +
"te</th>\r\n                                <th>Delete</th>\r\n                       " +
"     </tr>\r\n                            <tr>\r\n                                <td>");

            
            #line 773 "..\..\Views\Documentation\Index.cshtml"
                               Write(Model.YesNo(stepinfo.Source.EnableAdd));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                <td>");

            
            #line 774 "..\..\Views\Documentation\Index.cshtml"
                               Write(Model.YesNo(stepinfo.Source.EnableUpdate));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                <td>");

            
            #line 775 "..\..\Views\Documentation\Index.cshtml"
                               Write(Model.YesNo(stepinfo.Source.EnableDelete));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                            </tr>\r\n                        </table>\r" +
"\n");

            
            #line 777 "..\..\Views\Documentation\Index.cshtml"
                        
            
            #line default
            #line hidden
            
            #line 777 "..\..\Views\Documentation\Index.cshtml"
                         if (!string.IsNullOrEmpty(stepinfo.Source.FilterExpression)) {
            
            #line default
            #line hidden
WriteLiteral("                            <h3>Source Filter Expression</h3>\r\n");

WriteLiteral("                            <p>Client side Expresison to filter source records." +
"</p>\r\n");

WriteLiteral("                            <pre>");

            
            #line 780 "..\..\Views\Documentation\Index.cshtml"
                           Write(stepinfo.Source.FilterExpression);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n");

            
            #line 781 "..\..\Views\Documentation\Index.cshtml"
                        }
            
            #line default
            #line hidden
WriteLiteral("                        <h4>Target ");

            
            #line 782 "..\..\Views\Documentation\Index.cshtml"
                            Write(stepinfo.Target.Name);

            
            #line default
            #line hidden
WriteLiteral(" configuration</h4>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Configuration Parameter</th>\r\n                        " +
"        <th>Configuration Value</th>\r\n                            </tr>\r\n");

            
            #line 787 "..\..\Views\Documentation\Index.cshtml"
                            
            
            #line default
            #line hidden
            
            #line 787 "..\..\Views\Documentation\Index.cshtml"
                             foreach (var p in stepinfo.Target.Parameters) {
                            
            #line default
            #line hidden
WriteLiteral("                                <tr>\r\n                                    <td" +
"><b>");

            
            #line 789 "..\..\Views\Documentation\Index.cshtml"
                                           Write(p.Key);

            
            #line default
            #line hidden
WriteLiteral("</b></td>\r\n\r\n                                    <td>\r\n");

            
            #line 791 "..\..\Views\Documentation\Index.cshtml"
                                        
            
            #line default
            #line hidden
            
            #line 791 "..\..\Views\Documentation\Index.cshtml"
                                         if (p.Value.Length > 60) {
                                            
            #line default
            #line hidden
WriteLiteral("                                            <pre");

WriteLiteral(" class=\"p2\"");

WriteLiteral(">");

            
            #line 792 "..\..\Views\Documentation\Index.cshtml"
                                                                     Write(p.Value);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n");

            
            #line 793 "..\..\Views\Documentation\Index.cshtml"
                                        } else {
            
            #line default
            #line hidden
            
            #line 793 "..\..\Views\Documentation\Index.cshtml"
                                       Write(p.Value);

            
            #line default
            #line hidden
            
            #line 793 "..\..\Views\Documentation\Index.cshtml"
                                                    
                                        }
                                        
            
            #line default
            #line hidden
WriteLiteral("                                    </td>\r\n                                </tr" +
">\r\n");

            
            #line 797 "..\..\Views\Documentation\Index.cshtml"
                            }

            
            #line default
            #line hidden
WriteLiteral("                        </table>\r\n");

WriteLiteral("                        <h4>Target Actions</h4>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Add</th>\r\n                                <th>Upda" +
"te</th>\r\n                                <th>Delete</th>\r\n                       " +
"     </tr>\r\n                            <tr>\r\n                                <td>");

            
            #line 803 "..\..\Views\Documentation\Index.cshtml"
                               Write(Model.YesNo(stepinfo.Target.EnableAdd));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                <td>");

            
            #line 804 "..\..\Views\Documentation\Index.cshtml"
                               Write(Model.YesNo(stepinfo.Target.EnableUpdate));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                <td>");

            
            #line 805 "..\..\Views\Documentation\Index.cshtml"
                               Write(Model.YesNo(stepinfo.Target.EnableDelete));

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                            </tr>\r\n                        </table>\r" +
"\n");

WriteLiteral("                        <h3>Mapping Between Source and Target</h3>\r\n");

WriteLiteral("                        <p>\r\n                            This step is configur" +
"ed to use the synchronise method ");

            
            #line 810 "..\..\Views\Documentation\Index.cshtml"
                                    Write(stepinfo.SyncOption);

            
            #line default
            #line hidden
WriteLiteral(".\r\n                        </p>\r\n");

WriteLiteral("                        <h5>Key Columns</h5>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Source Key</th>\r\n                                <th" +
">Data Type</th>\r\n                                <th>Target Key</th>\r\n             " +
"               </tr>\r\n");

            
            #line 816 "..\..\Views\Documentation\Index.cshtml"
                            
            
            #line default
            #line hidden
            
            #line 816 "..\..\Views\Documentation\Index.cshtml"
                             foreach (DataSchemaItem item in stepinfo.Schema.Map.Where(s => s.Unique == true)) {
                            
            #line default
            #line hidden
WriteLiteral("                                <tr>\r\n                                    <td" +
">");

            
            #line 818 "..\..\Views\Documentation\Index.cshtml"
                               Write(item.ColumnDisplayNameA);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                    <td>");

            
            #line 819 "..\..\Views\Documentation\Index.cshtml"
                                   Write(item.DataType);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                    <td>");

            
            #line 820 "..\..\Views\Documentation\Index.cshtml"
                                   Write(item.ColumnDisplayNameB);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                </tr>\r\n");

            
            #line 822 "..\..\Views\Documentation\Index.cshtml"
                            }

            
            #line default
            #line hidden
WriteLiteral("                        </table>\r\n");

WriteLiteral("                        <h5>Directly Mapped Columns</h5>\r\n");

WriteLiteral("                        <table>\r\n                            <tr>\r\n     " +
"                           <th>Source Column Name</th>\r\n                        " +
"        <th>Data Type</th>\r\n                                <th>Target Column Name<" +
"/th>\r\n                            </tr>\r\n");

            
            #line 829 "..\..\Views\Documentation\Index.cshtml"
                            
            
            #line default
            #line hidden
            
            #line 829 "..\..\Views\Documentation\Index.cshtml"
                             foreach (DataSchemaItem item in stepinfo.Schema.Map.Where(s => s.Dynamic == false)) {
                            
            #line default
            #line hidden
WriteLiteral("                                <tr>\r\n                                    <td" +
">");

            
            #line 831 "..\..\Views\Documentation\Index.cshtml"
                               Write(item.ColumnDisplayNameA);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                    <td>");

            
            #line 832 "..\..\Views\Documentation\Index.cshtml"
                                   Write(item.DataType);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                    <td>");

            
            #line 833 "..\..\Views\Documentation\Index.cshtml"
                                   Write(item.ColumnDisplayNameB);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                </tr>\r\n");

            
            #line 835 "..\..\Views\Documentation\Index.cshtml"
                            }

            
            #line default
            #line hidden
WriteLiteral("                        </table>\r\n");

            
            #line 837 "..\..\Views\Documentation\Index.cshtml"
                        
            
            #line default
            #line hidden
            
            #line 837 "..\..\Views\Documentation\Index.cshtml"
                         if (stepinfo.CalculatedColumns.Count > 0) {
            
            #line default
            #line hidden
WriteLiteral("                            <h5>Calculated Mapped Columns</h5>\r\n");

WriteLiteral("                            <table>\r\n                                <tr>\r" +
"\n                                    <th>Source Column Name</th>\r\n                  " +
"                  <th>Data Type</th>\r\n                                    <th>Ca" +
"lculated Function</th>\r\n                                    <th>Target Column Na" +
"me</th>\r\n                                </tr>\r\n");

            
            #line 846 "..\..\Views\Documentation\Index.cshtml"
                                
            
            #line default
            #line hidden
            
            #line 846 "..\..\Views\Documentation\Index.cshtml"
                                 foreach (DataSchemaItem item in stepinfo.Schema.Map.Where(s => stepinfo.CalculatedColumns.ContainsKey(s.ColumnDisplayNameA))) {
                                
            #line default
            #line hidden
WriteLiteral("                                    <tr>\r\n                                     " +
"   <td>");

            
            #line 848 "..\..\Views\Documentation\Index.cshtml"
                                       Write(item.ColumnDisplayNameA);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                        <td>");

            
            #line 849 "..\..\Views\Documentation\Index.cshtml"
                                       Write(item.DataType);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                        <td>\r\n                   " +
"                         <pre");

WriteLiteral(" class=\"p2\"");

WriteLiteral(">");

            
            #line 852 "..\..\Views\Documentation\Index.cshtml"
                                                                       Write(stepinfo.CalculatedColumns[item.ColumnDisplayNameA].Expression);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n                                        </td>\r\n                       " +
"                 <td>");

            
            #line 854 "..\..\Views\Documentation\Index.cshtml"
                                       Write(item.ColumnDisplayNameB);

            
            #line default
            #line hidden
WriteLiteral("</td>\r\n                                    </tr>\r\n");

            
            #line 856 "..\..\Views\Documentation\Index.cshtml"
                                }

            
            #line default
            #line hidden
WriteLiteral("                            </table>\r\n");

            
            #line 858 "..\..\Views\Documentation\Index.cshtml"
                        }
                        
            
            #line default
            #line hidden
            
            #line 859 "..\..\Views\Documentation\Index.cshtml"
                         if (!string.IsNullOrEmpty(stepinfo.TransformCode)) {
            
            #line default
            #line hidden
WriteLiteral("                            <h5>Dynamic Column Source Code</h5>\r\n");

WriteLiteral("                            <pre>");

            
            #line 861 "..\..\Views\Documentation\Index.cshtml"
                           Write(stepinfo.TransformCode);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n");

            
            #line 862 "..\..\Views\Documentation\Index.cshtml"
                        }
            
            #line default
            #line hidden
            
            #line 863 "..\..\Views\Documentation\Index.cshtml"
                         if (!string.IsNullOrEmpty(stepinfo.AutomationCode)) {
            
            #line default
            #line hidden
WriteLiteral("                            <h4>Automation Source Code</h4>\r\n");

WriteLiteral("                            <pre>");

            
            #line 865 "..\..\Views\Documentation\Index.cshtml"
                           Write(stepinfo.AutomationCode);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n");

            
            #line 866 "..\..\Views\Documentation\Index.cshtml"
                        }
            
            #line default
            #line hidden
            
            #line 867 "..\..\Views\Documentation\Index.cshtml"
                }
            }
            
            #line default
            #line hidden
WriteLiteral("        </div>\r\n");

            
            #line 869 "..\..\Views\Documentation\Index.cshtml"
    }

            
            #line default
            #line hidden
WriteLiteral("</body>\r\n</html>");

        }
    }
}

#pragma warning restore 1591
