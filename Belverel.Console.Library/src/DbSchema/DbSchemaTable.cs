/*
 * Describes one table for the writers: a name, its columns and its index and constraint entries.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.DbSchema
{
    public class DbSchemaTable
    {
        public string Name { get; set; }
        public IEnumerable<DbSchemaTableColumn> Columns { get; set; }
        public IEnumerable<DbSchemaTableColumnIndex> Indexes { get; set; }
    }
}
