/*
 * Builds a designer list of dependency names from the data service, each item using the name as
 * both value and text, and leaves out any "[Project]" entry regardless of letter case.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class DependencyListItems : DesignerListCollection
    {
        public DependencyListItems(IDataService dataService)
        {
            var list = dataService.ServiceGetDependencyList();

            foreach (var item in list)
            {
                if (!string.Equals(item, "[Project]", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.Add(new DesignerListItem { Value = item, Text = item });
                }
            }
        }
    }
}
