/*
 * Supplies the two OData version choices for the designer's Version select: value "V1" shown as
 * Version 1.0, and "V2", the ODataTriggerData default, shown as Version 2.0.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	public class ODataVersionListItems : global::Belverel.Console.Library.Designer.DesignerListCollection
	{
		public ODataVersionListItems(global::Belverel.Console.Library.Interfaces.IDataService dataService)
		{
			Add(new global::Belverel.Console.Library.Designer.DesignerListItem
			{
				Value = "V1",
				Text = "Version 1.0"
			});
			Add(new global::Belverel.Console.Library.Designer.DesignerListItem
			{
				Value = "V2",
				Text = "Version 2.0"
			});
		}
	}
}
