using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{    
    /// <summary>
    /// Fills the on-date drop-down with 33 entries in order: "First", then the numbers 1 to 31 used
    /// as both value and text, then "Last".
    /// </summary>
    public class DateTriggerOccurrenceTypeListItems : DesignerListCollection
    {
        public DateTriggerOccurrenceTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem { Value = "First", Text = "First Day of Month" });

            // The numbers use ToString, so the values are "1" to "31", matching the form of
            // DateTriggerData's default Occurrence of "1".
            for (int n = 1; n <= 31; n++) 
            {
                Add(new DesignerListItem { Value = n.ToString(), Text = n.ToString() });
            }
            
            Add(new DesignerListItem { Value = "Last", Text = "Last Day of Month" });
        }
    }
}
