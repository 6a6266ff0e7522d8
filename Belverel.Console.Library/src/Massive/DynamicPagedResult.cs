/*
 * Holds a page of rows as name-value dictionaries with total record and page counts.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace Belverel.Console.Library.Massive
{
    public class DynamicPagedResult
    {
        public int TotalRecords { get; set; }

        public int TotalPages { get; set; }

        public IEnumerable<IDictionary<string, object>> Items { get; set; }
    }
}
