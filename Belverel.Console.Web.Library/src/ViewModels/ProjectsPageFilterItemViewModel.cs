/*
 * Describes one projects-page filter option and builds the link that toggles it within a
 * pipe-separated filter list, handing the result to NavigateHelper.ToProjectsFilter.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectsPageFilterItemViewModel
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public bool IsSelected { get; set; }

        public string ClassName => IsSelected ? "selected" : null;

        public string Url(string layout, string filter)
        {
            if (!string.IsNullOrEmpty(Value) && !string.IsNullOrEmpty(filter))
            {
                // Drops every copy of Value, then re-adds it only when unselected: for filter
                // "a|b" and Value "b", selected gives "a" and unselected gives "a|b".
                List<string> i =
                    filter.Split('|').Where(e => !e.Equals(Value)).ToList();

                if (!IsSelected)
                {
                    i.Add(Value);
                }

                return NavigateHelper.ToProjectsFilter(null, string.Join("|", i), layout);
            }

            // With no Value or no filter, the link filters by Value alone, whatever IsSelected is.
            return NavigateHelper.ToProjectsFilter(null, Value, layout);
        }
    }
}
