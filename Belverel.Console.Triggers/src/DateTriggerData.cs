/*
 * Holds the date trigger's settings for the designer: the months, which day of the month it fires
 * on, and the start time.
 */
using System;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Triggers
{
    public class DateTriggerData
    {
        /// <summary>
        /// Sets the defaults. Months is 4095, and Occurrence is "1", which matches the day-1 entry
        /// of DateTriggerOccurrenceTypeListItems. StartTime holds the literal text
        /// "{{StartOfDay}}".
        /// </summary>
        public DateTriggerData()
        {
            Months = 4095;
            Occurrence = "1";
            StartTime = "{{StartOfDay}}";
        }

        [Designer(ControlType = DesignerControlType.T_DesignerDayButton, Description = "Months", RequiredField = true)]
        public int Months { get; set; }

        [Designer(ControlType = DesignerControlType.T_DropDown, Description = "On Date", RequiredField = true, ListValuesDataSource = typeof(DateTriggerOccurrenceTypeListItems))]
        public string Occurrence { get; set; }

        [Designer(ControlType = DesignerControlType.T_Time, Description = "Start Time", RequiredField = true)]
        public string StartTime { get; set; }
    }
}
