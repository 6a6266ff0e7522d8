/*
 * Holds the settings of a web list trigger: the workstream URL, the list name, and the username
 * and password. The designer shows each one as a required field.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    public class WebListTriggerData
    {
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Workstream Url", RequiredField = true)]
        public string WorkstreamUrl { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Name of Web List", RequiredField = true)]
        public string ListName { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Username", RequiredField = true)]
        public string Username { get; set; }

        /// <summary>
        /// Edited through the designer's Password control instead of a text box.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = true)]
        public string Password { get; set; }
    }
}
