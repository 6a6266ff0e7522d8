/*
 * Holds the designer-bound settings for a status report email step: addresses, subject, the report
 * time window, a flag that limits the report to projects that have run, and a report name. All
 * values are kept as strings, and defaults are filled in when the object is constructed.
 */
using Newtonsoft.Json;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Net.Mail;
using IDataService = Belverel.Console.Library.Interfaces.IDataService;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// From, To and Subject are required in the designer, and Cc and Bcc are optional.
    /// </summary>
    public class StatusReportStepData
    {
        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "From", RequiredField = true)]
        public string From { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "To", RequiredField = true)]
        public string To { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "Cc", RequiredField = false)]
        public string Cc { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "Bcc", RequiredField = false)]
        public string Bcc { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "Subject", RequiredField = true)]
        public string Subject { get; set; }

        /// <summary>
        /// The stored value is taken from StatusReportTimeWindowListItems, and the constructor
        /// default is "7".
        /// </summary>
        [DesignerAttribute(ControlType = DesignerControlType.DropDownList, Description = "Report Time Window", ListValuesDataSource = typeof(StatusReportTimeWindowListItems))]
        public string TimeWindow { get; set; }

        /// <summary>
        /// The checkbox is stored as a string, in the format produced by
        /// BooleanHelper.GetBoolString.
        /// </summary>
        [DesignerAttribute(ControlType = DesignerControlType.CheckBox, Description = "Only Include Projects that have Run")]
        public string OnlyRun { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "Report name")]
        public string Report { get; set; }

        /// <summary>
        /// From and Subject start as strings that contain placeholder tokens, OnlyRun starts as
        /// true and the time window starts as "7".
        /// </summary>
        public StatusReportStepData()
        {
            From = "{{SupportEmail}}";
            Subject = "{{AppTitle}} - Status Report";
            OnlyRun = BooleanHelper.GetBoolString(true);
            TimeWindow = "7";
        }
    }
}
