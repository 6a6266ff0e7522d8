/*
 * Describes one database table by schema and name, with its column and index definitions; both
 * lists start empty rather than null.
 */
using System.Collections.Generic;

namespace Belverel.DataSync.Studio.SqlTableTool.Models
{
    public class DbSchemaTable
    {
        public string Schema { get; set; }
        public string Name { get; set; }
        public IList<DbSchemaTableColumn> Columns { get; set; } = new List<DbSchemaTableColumn>();
        public IList<DbSchemaTableColumnIndex> Indexes { get; set; } = new List<DbSchemaTableColumnIndex>();
    }
}
