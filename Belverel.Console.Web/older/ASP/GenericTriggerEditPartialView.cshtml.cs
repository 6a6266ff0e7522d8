/*
 * Renders an edit form for a list of configuration items as an HTML table, one row per item,
 * inside a titled panel whose subtitle is the model's description. Execute is the only entry
 * point: it writes fixed markup with WriteLiteral and values with Write, in document order. Each
 * row's label is the item's description, or its name if the description is empty. The item's
 * control type chooses the input widget, and every widget is named after the item's Name so posted
 * form fields can be matched back to items.
 */
namespace ASP {
    using System;
    
    
    /// <summary>
    ///Page_Views_Triggers_GenericTriggerEditPartialView_cshtml 的类
    ///</summary>
    public class _Page_Views_Triggers_GenericTriggerEditPartialView_cshtml : System.Web.Mvc.WebViewPage<Belverel.Console.Web.Library.ViewModels.ConfigurationViewModel<System.Collections.Generic.IList<Belverel.Console.Web.Library.ViewModels.ConfigurationItemViewModel>>> {
        
        
        /// <summary>
        /// Does no setup of its own; all output is produced later by Execute.
        /// </summary>
        public _Page_Views_Triggers_GenericTriggerEditPartialView_cshtml() {
        }
        
        /// <summary>
        ///类型 &quot;global_asax&quot; 的帮助器
        ///</summary>
        protected global_asax ApplicationInstance {
            // Casts the current request's application object to global_asax, so this throws
            // InvalidCastException if the running application instance is of another type.
            get {
                return ((global_asax)(Context.ApplicationInstance));
            }
        }
        
        /// <summary>
        /// Builds the whole fragment in one pass. The order of WriteLiteral and Write calls is the
        /// order of the HTML, so moving a call moves or breaks the markup around it.
        /// </summary>
        public override void Execute() {



            WriteLiteral("<div");

            WriteLiteral(" class=\"row\"");

            WriteLiteral(">\r\n    <div");

            WriteLiteral(" class=\"col-lg-12\"");

            WriteLiteral(">\r\n        <div");

            WriteLiteral(" class=\"ibox\"");

            WriteLiteral(">\r\n            <div");

            WriteLiteral(" class=\"ibox-title\"");

            WriteLiteral(">\r\n                <h5>Configuration<small> ");


// Write HTML-encodes plain strings, so markup in the description is shown as text rather than
// interpreted.
Write(Model.Description);


            WriteLiteral("</small></h5>\r\n            </div>\r\n            <div");

            WriteLiteral(" class=\"ibox-content\"");

            WriteLiteral(">\r\n                <table");

            WriteLiteral(" class=\"table\"");

            WriteLiteral(">\r\n                    <tr>\r\n                        <th");

            WriteLiteral(" class=\"col-md-3\"");

            WriteLiteral(">Parameter</th>\r\n                        <th>Value</th>\r\n                    </tr>\r\n");

            

                // A null ConfigurationData throws here, after the table header has already been
                // written. An empty list leaves a table with only the header row.
                foreach (var i in Model.ConfigurationData)
                {
                    

            WriteLiteral("                        <tr>\r\n                            <td>\r\n");

                            
                            

                                // Falls back to the raw Name only when Description is null or
                                // empty; a description of only spaces is still used and shows a
                                // blank label.
                                if (string.IsNullOrEmpty(i.Description)) {

                                    
Write(i.Name);

                                } 
                                else
                                {
                                    
Write(i.Description);

                                }

                            

            WriteLiteral("                            </td>\r\n                            <td>\r\n");

                            

                                // The cases emit different widgets but all use i.Name as the form
                                // field name, or as its prefix for the day and month lists. Any
                                // ControlType not listed falls to the default text box.
                                switch (i.ControlType)
                                {
                                    // Multiline and MultilineText render the same five-row text
                                    // area and differ only in CSS class, "editor" versus
                                    // "form-control".
                                    case Belverel.Console.Library.Designer.DesignerControlType.Multiline:
                                        

Write(Html.TextArea(i.Name, i.Value, new{@rows=5, @class="editor"}));




                                        break;
                                    case Belverel.Console.Library.Designer.DesignerControlType.MultilineText:
                                        

Write(Html.TextArea(i.Name, i.Value, new{@rows=5, @class="form-control"}));




                                        break;
                                    // All three file types share one file input. Its value is
                                    // passed as null, so the item's stored Value is not shown in
                                    // the field.
                                    case Belverel.Console.Library.Designer.DesignerControlType.Filename:
                                    case Belverel.Console.Library.Designer.DesignerControlType.FilenameOpen:
                                    case Belverel.Console.Library.Designer.DesignerControlType.FilenameSave:
                                        

Write(Html.TextBox(i.Name, null, new  {@type="file"}));




                                        break;
                                    case Belverel.Console.Library.Designer.DesignerControlType.Boolean:
                                        

// The CheckBox helper also writes a hidden "false" input with the same name, so an unchecked box
// still posts a value.
Write(Html.CheckBox(i.Name, Belverel.Console.Library.BooleanHelper.GetBoolValue(i.Value), new{@type="checkbox"}));




                                        break;
                                    case Belverel.Console.Library.Designer.DesignerControlType.Password:
                                        

            WriteLiteral("                                            <div");

            WriteLiteral(" class=\"settings_enabled textbox\"");

            WriteLiteral(">\r\n");

            WriteLiteral("                                                ");

// The field is filled with the fixed text "********", so the item's real Value is never written
// into the page. Unless the user types over it, that placeholder is what gets submitted.
Write(Html.Password(i.Name, "********", new { @class = "form-control" }));

            WriteLiteral("\r\n                                            </div>\r\n");

                                        break;
                                    case Belverel.Console.Library.Designer.DesignerControlType.List:
                                        

            WriteLiteral("                                            <div");

            WriteLiteral(" class=\"settings_enabled textbox\"");

            WriteLiteral(">\r\n");

            WriteLiteral("                                                ");

// Options come from ListValues. If ListValues is null, the helper looks for options in ViewData
// under the same name.
Write(Html.DropDownList(i.Name, i.ListValues, new { @class = "form-control" }));

            WriteLiteral("\r\n                                            </div>\r\n");

                                        break;
                                    // Value is read as a bitmask with Sunday as bit 1 and Monday
                                    // through Saturday as bits 2 to 64. Suffixes _0 to _5 are
                                    // Monday to Saturday, and _6 is Sunday with the lowest bit.
                                    // For example, 3 checks _6 (Sun) and _0 (Mon). A null Value
                                    // converts to 0, so nothing is checked. A non-numeric string
                                    // throws and stops rendering.
                                    case Belverel.Console.Library.Designer.DesignerControlType.DaysList:
                                        

            WriteLiteral("                                            <ul");

            WriteLiteral(" class=\"list-inline\"");

            WriteLiteral(">\r\n                                                <li>");

// Value is converted again for every box rather than once; each checkbox repeats the same
// conversion and mask test.
Write(Html.CheckBox(i.Name + "_0", (Convert.ToInt32(i.Value) & 2) == 2));

            WriteLiteral(" Mon</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_1", (Convert.ToInt32(i.Value) & 4) == 4));

            WriteLiteral(" Tue</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_2", (Convert.ToInt32(i.Value) & 8) == 8));

            WriteLiteral(" Wed</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_3", (Convert.ToInt32(i.Value) & 16) == 16));

            WriteLiteral(" Thu</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_4", (Convert.ToInt32(i.Value) & 32) == 32));

            WriteLiteral(" Fri</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_5", (Convert.ToInt32(i.Value) & 64) == 64));

            WriteLiteral(" Sat</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_6", (Convert.ToInt32(i.Value) & 1) == 1));

            WriteLiteral(" Sun</li>\r\n                                            </ul>\r\n");

                                        break;
                                    // Here suffix _k maps straight to bit 1<<k, from January as 1
                                    // to December as 2048. For example, 5 checks _0 (Jan) and _2
                                    // (Mar). The same null and parse rules as the day list apply.
                                    case Belverel.Console.Library.Designer.DesignerControlType.MonthsList:
                                        

            WriteLiteral("                                            <ul");

            WriteLiteral(" class=\"list-inline\"");

            WriteLiteral(">\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_0", (Convert.ToInt32(i.Value) & 1) == 1));

            WriteLiteral(" Jan</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_1", (Convert.ToInt32(i.Value) & 2) == 2));

            WriteLiteral(" Feb</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_2", (Convert.ToInt32(i.Value) & 4) == 4));

            WriteLiteral(" Mar</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_3", (Convert.ToInt32(i.Value) & 8) == 8));

            WriteLiteral(" Apr</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_4", (Convert.ToInt32(i.Value) & 16) == 16));

            WriteLiteral(" May</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_5", (Convert.ToInt32(i.Value) & 32) == 32));

            WriteLiteral(" Jun</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_6", (Convert.ToInt32(i.Value) & 64) == 64));

            WriteLiteral(" Jul</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_7", (Convert.ToInt32(i.Value) & 128) == 128));

            WriteLiteral(" Aug</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_8", (Convert.ToInt32(i.Value) & 256) == 256));

            WriteLiteral(" Sep</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_9", (Convert.ToInt32(i.Value) & 512) == 512));

            WriteLiteral(" Oct</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_10", (Convert.ToInt32(i.Value) & 1024) == 1024));

            WriteLiteral(" Nov</li>\r\n                                                <li>");

Write(Html.CheckBox(i.Name + "_11", (Convert.ToInt32(i.Value) & 2048) == 2048));

            WriteLiteral(" Dec</li>\r\n                                            </ul>\r\n");

                                        break;
                                    // The default case is a text box for Value with a cog icon
                                    // beside it. The icon's anchor has class csBuilder and no
                                    // href, so clicking it does nothing unless script outside this
                                    // method handles that class.
                                    default:
                                        

            WriteLiteral("                                            <div");

            WriteLiteral(" class=\"input-group\"");

            WriteLiteral(">\r\n");

            WriteLiteral("                                                ");

Write(Html.TextBox(i.Name,i.Value, new {@class="form-control"}));

            WriteLiteral("\r\n                                                <span");

            WriteLiteral(" class=\"input-group-addon\"");

            WriteLiteral("><a");

            WriteLiteral(" class=\"csBuilder\"");

            WriteLiteral(" title=\"Use string builder\"");

            WriteLiteral("><i");

            WriteLiteral(" class=\"fa fa-cog\"");

            WriteLiteral("></i></a></span>\r\n                                            </div>\r\n");

                                        break;
                                }
                            

            // Closes the value cell and the row. This runs for every item whatever case was taken,
            // so each case must leave its own markup balanced.
            WriteLiteral("\r\n                            </td>\r\n                        </tr>\r\n");

            
                }
            

            // Closes the table and the four wrapping divs opened before the loop. Their count must
            // match the opening tags at the start of Execute.
            WriteLiteral("                </table>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n\r\n\r\n");

        }
    }
}
