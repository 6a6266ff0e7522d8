#pragma warning disable 1591

namespace ASP
{
    #line hidden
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
    using System.Web.WebPages;
    using Belverel.Console.Library;
    
    #line 1 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
    using Belverel.Console.Library.Designer;
    
    #line default
    #line hidden
    using Belverel.Console.Web;
    
    #line 5 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
    using Belverel.Console.Web.Library;
    
    #line default
    #line hidden
    using Belverel.Console.Web.Library.Helpers;
    
    #line 4 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
    using Belverel.Console.Web.Library.ViewModels;
    
    #line default
    #line hidden
    using Belverel.Console.Web.Models;
    
    #line 3 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
    using Belverel.Console.Web.ViewModels;
    
    #line default
    #line hidden
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/Triggers/GenericTriggerPartialView.cshtml")]
    public class _Page_Views_Triggers_GenericTriggerPartialView_cshtml : System.Web.Mvc.WebViewPage<Belverel.Console.Web.Library.ViewModels.ConfigurationViewModel<System.Collections.Generic.IList<Belverel.Console.Web.Library.ViewModels.ConfigurationItemViewModel>>>
    {
        public _Page_Views_Triggers_GenericTriggerPartialView_cshtml()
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
WriteLiteral("<div");

WriteLiteral(" class=\"row\"");

WriteLiteral(">\r\n    <div");

WriteLiteral(" class=\"col-lg-12\"");

WriteLiteral(">\r\n        <div");

WriteLiteral(" class=\"ibox\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" class=\"ibox-title\"");

WriteLiteral(">\r\n                <h5>Configuration<small> ");


            
            #line 11 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                            Write(Model.Description);

            
            #line default
            #line hidden
WriteLiteral("</small></h5>\r\n            </div>\r\n");


            
            #line 13 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
             if (Model.ConfigurationData.Any()) { 
            
            #line default
            #line hidden
WriteLiteral("                <div");

WriteLiteral(" class=\"ibox-content\"");

WriteLiteral(">\r\n                    <table");

WriteLiteral(" class=\"table table-hover\"");

WriteLiteral(">\r\n                        <tr>\r\n                            <th>Parameter</th>\r\n " +
"                           <th>Value</th>\r\n                        </tr>\r\n");


            
            #line 19 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                         foreach (var i in Model.ConfigurationData) { 
            
            #line default
            #line hidden
WriteLiteral("                            <tr>\r\n                                <td");

WriteLiteral(" class=\"ali\"");

WriteLiteral(">\r\n");


            
            #line 21 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                     if (String.IsNullOrEmpty(i.Description)) { 
            
            #line default
            #line hidden
            
            #line 21 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                Write(i.Name);

            
            #line default
            #line hidden
            
            #line 21 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                             } else { 
            
            #line default
            #line hidden
            
            #line 21 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                              Write(i.Description);

            
            #line default
            #line hidden
            
            #line 21 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                                                  }





            
            #line default
            #line hidden
WriteLiteral("                                </td>\r\n                                <td>\r\n");


            
            #line 28 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                     switch (i.ControlType) {
                                        case DesignerControlType.Iframe:

            
            #line default
            #line hidden
WriteLiteral("                                                <iframe");

WriteAttribute("src", Tuple.Create(" src=\"", 1635), Tuple.Create("\"", 1698)
            
            #line 30 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
    , Tuple.Create(Tuple.Create("", 1641), Tuple.Create<System.Object, System.Int32>(NavigateHelper.ToConfigurationValue(Model.ID, i.Name)
            
            #line default
            #line hidden
    , 1641), false)
);

WriteLiteral(" seamless=\"seamless\"");

WriteLiteral("></iframe>\r\n");


            
            #line 31 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                            break;
                                        case DesignerControlType.MultiLine:

            
            #line default
            #line hidden
WriteLiteral("                                                <pre");

WriteLiteral(" class=\"overflow\"");

WriteLiteral(">");


            
            #line 33 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                               Write(i.Value);

            
            #line default
            #line hidden
WriteLiteral("</pre>\r\n");


            
            #line 34 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                            break;
                                        case DesignerControlType.PasswordMasked:

            
            #line default
            #line hidden
            
            #line 36 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                       Write(StringHelper.AsDBConnectionStringForDisplay(i.Value));

            
            #line default
            #line hidden
            
            #line 36 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                                                 
                                            break;
                                        case DesignerControlType.File:
                                        case DesignerControlType.Document:

            
            #line default
            #line hidden
            
            #line 39 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                       Write(MenuHelper.CreateActionLinkUrl(Html, "Open File", NavigateHelper.ToDownloadDocument(Model.ID)));

            
            #line default
            #line hidden
            
            #line 39 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                                                                                          
                                            break;
                                        case DesignerControlType.ConfigurationFile:

            
            #line default
            #line hidden
            
            #line 41 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                       Write(MenuHelper.CreateActionLinkUrl(Html, "Open File", NavigateHelper.ToDownloadConfiguration(Model.ID)));

            
            #line default
            #line hidden
            
            #line 41 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                                                                                                
                                            break;
                                        case DesignerControlType.CheckBox:
                                            if (BooleanHelper.GetBoolValue(i.Value)) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i>\r\n");


            
            #line 44 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i>\r\n");


            
            #line 46 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            break;
                                        case DesignerControlType.Password:

            
            #line default
            #line hidden
            
            #line 48 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                             if (!String.IsNullOrEmpty(i.Value)) { 
            
            #line default
            #line hidden
WriteLiteral("                                                    <span>********</span>\r\n");


            
            #line 49 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                             } else {
                                        
            
            #line default
            #line hidden
            
            #line 50 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                         }
                                            break;
                                        case DesignerControlType.DayOfWeek:
                                            if ((Convert.ToInt32(i.Value) & 2) == 2) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Mon</span>\r\n");


            
            #line 53 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else { 
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Mon</span>\r\n");


            
            #line 54 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 4) == 4) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Tue</span>\r\n");


            
            #line 56 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Tue</span>\r\n");


            
            #line 57 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 8) == 8) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Wed</span>\r\n");


            
            #line 59 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Wed</span>\r\n");


            
            #line 60 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 16) == 16) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Thr</span>\r\n");


            
            #line 62 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Thr</span>\r\n");


            
            #line 63 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 32) == 32) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Fri</span>\r\n");


            
            #line 65 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Fri</span>\r\n");


            
            #line 66 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 64) == 64) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Sat</span>\r\n");


            
            #line 68 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Sat</span>\r\n");


            
            #line 69 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 1) == 1) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Sun</span>\r\n");


            
            #line 71 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Sun</span>\r\n");


            
            #line 72 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            break;
                                        case DesignerControlType.MonthOfYear:

            
            #line default
            #line hidden
            
            #line 75 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                       if ((Convert.ToInt32(i.Value) & 1) == 1) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Jan</span>\r\n");


            
            #line 77 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Jan</span>\r\n");


            
            #line 78 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 2) == 2) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Feb</span>\r\n");


            
            #line 80 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Feb</span>\r\n");


            
            #line 81 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 4) == 4) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Mar</span>\r\n");


            
            #line 83 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Mar</span>\r\n");


            
            #line 84 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 8) == 8) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Apr</span>\r\n");


            
            #line 86 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Apr</span>\r\n");


            
            #line 87 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 16) == 16) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> May</span>\r\n");


            
            #line 89 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> May</span>\r\n");


            
            #line 90 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 32) == 32) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Jun</span>\r\n");


            
            #line 92 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Jun</span>\r\n");


            
            #line 93 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 64) == 64) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Jul</span>\r\n");


            
            #line 95 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Jul</span>\r\n");


            
            #line 96 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 128) == 128) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Aug</span>\r\n");


            
            #line 98 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Aug</span>\r\n");


            
            #line 99 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 256) == 256) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Sep</span>\r\n");


            
            #line 101 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Sep</span>\r\n");


            
            #line 102 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 512) == 512) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Oct</span>\r\n");


            
            #line 104 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Oct</span>\r\n");


            
            #line 105 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 1024) == 1024) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Nov</span>\r\n");


            
            #line 107 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Nov</span>\r\n");


            
            #line 108 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }
                                            if ((Convert.ToInt32(i.Value) & 2048) == 2048) {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-check\"");

WriteLiteral("></i> Dec</span>\r\n");


            
            #line 110 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    } else {
                                        
            
            #line default
            #line hidden
WriteLiteral("                                                    <span><i");

WriteLiteral(" class=\"fa fa-times\"");

WriteLiteral("></i> Dec</span>\r\n");


            
            #line 111 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                    }

            
            #line default
            #line hidden
            
            #line 112 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                            break;
                                        default:

            
            #line default
            #line hidden
            
            #line 114 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                       Write(Html.StepPropertyValue(i.Value));

            
            #line default
            #line hidden
            
            #line 114 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                                                                           
                                            break;
                                    }

            
            #line default
            #line hidden
WriteLiteral("\r\n                                </td>\r\n                            </tr>\r\n");


            
            #line 119 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
                        } 
            
            #line default
            #line hidden
WriteLiteral("                    </table>\r\n                </div>\r\n");


            
            #line 122 "..\..\Views\Triggers\GenericTriggerPartialView.cshtml"
            } 
            
            #line default
            #line hidden
WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n\r\n\r\n");


        }
    }
}
#pragma warning restore 1591
