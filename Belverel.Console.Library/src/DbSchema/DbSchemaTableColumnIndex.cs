/*
 * One index or constraint entry over named columns. Type decides whether it is written inside
 * CREATE TABLE or as a separate CREATE INDEX.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.DbSchema
{
    public enum DbSchemaTableColumnIndexType
    {
        Index,
        Constraint
    }

    public class DbSchemaTableColumnIndex
    {
        public IEnumerable<string> Columns { get; set; }
        public IEnumerable<string> Include { get; set; }

        public bool PrimaryKey { get; set; }
        public bool Clustered { get; set; }
        public bool Unique { get; set; }
        public DbSchemaTableColumnIndexType Type { get; set; }
    }
}
