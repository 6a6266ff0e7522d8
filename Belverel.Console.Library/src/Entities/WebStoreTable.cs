/*
 * Store table description with its columns, plus a filter type that holds one column name, a list
 * of filter values and a columns string.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class WebStoreTable
    {
        public string Name { get; set; }
        public string Content1 { get; set; }
        public string TableName { get; set; }
        public string TableUpdateKey { get; set; }
        /// <summary>
        /// Columns starts as an empty list, while Filters in WebStoreFilter starts null.
        /// </summary>
        public ICollection<WebStoreTableColumn> Columns { get; set; } = new List<WebStoreTableColumn>();
    }

    public class WebStoreFilter
    {
        public string Column { get; set; }
        public List<object> Filters { get; set; }
        public string Columns { get; set; }
    }
}
