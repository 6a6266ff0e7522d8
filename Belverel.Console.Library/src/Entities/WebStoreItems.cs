/*
 * A ReturnResult flag and rows, each row a dictionary of string keys to object values.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class WebStoreItems
    {
        public bool ReturnResult { get; set; }
        public List<Dictionary<string, object>> Items { get; set; }
    }
}
