/*
 * Supplies the two choices offered in the designer's select list for the HTTP and JSON triggers'
 * Method setting, GET and POST, each with value equal to its displayed text.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	public class HttpMethodTypeListItems : global::Belverel.Console.Library.Designer.DesignerListCollection
	{
		public HttpMethodTypeListItems(global::Belverel.Console.Library.Interfaces.IDataService dataService)
		{
			Add(new global::Belverel.Console.Library.Designer.DesignerListItem
			{
				Value = "GET",
				Text = "GET"
			});
			Add(new global::Belverel.Console.Library.Designer.DesignerListItem
			{
				Value = "POST",
				Text = "POST"
			});
		}
	}
}
