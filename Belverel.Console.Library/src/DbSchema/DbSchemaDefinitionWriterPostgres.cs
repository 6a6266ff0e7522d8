/*
 * Produces PostgreSQL-style DDL by overriding the base writer's name, column, constraint and index
 * helpers, while the inherited GenerateTable supplies the statement layout. Identifiers are
 * written unquoted and lower-cased in table names, column names and index targets. Identity is
 * expressed by choosing serial types rather than by a separate clause, and Clustered is ignored
 * for both constraints and indexes. Name suffixes use eight lowercase hex digits.
 */
using System.Linq;
using System.Text;

namespace Belverel.Console.Library.DbSchema
{
    public class DbSchemaDefinitionWriterPostgres : DbSchemaDefinitionWriter
    {
        public override string GenerateTableName(DbSchemaTable table, string schema)
        {
            // Lower-cases and joins with a dot, with no quoting, e.g. schema App and table Users
            // give app.users.
            return schema.ToLower() + "." + table.Name.ToLower();
        }

        public override string GenerateTableColumn(string schema, DbSchemaTable table, DbSchemaTableColumn column)
        {
            StringBuilder columnBuilder = new StringBuilder();

            // Column names are lower-cased, so names differing only in case collide here.
            columnBuilder.Append("\t" + column.Name.ToLower() + " ");

            switch (column.Type)
            {
                case DbSchemaColumnDataType.BigInteger:
                    // Identity is honoured only for the two integer types, as bigserial or serial;
                    // on any other type it adds nothing.
                    columnBuilder.Append(column.Identity ? "bigserial " : "bigint ");
                    break;
                case DbSchemaColumnDataType.Integer:
                    columnBuilder.Append(column.Identity ? "serial " : "int ");
                    break;
                case DbSchemaColumnDataType.Boolean:
                    // Booleans are stored as int, which the Zero and One defaults below fit.
                    columnBuilder.Append("int ");
                    break;
                case DbSchemaColumnDataType.DateTime:
                    columnBuilder.Append("timestamp ");
                    break;
                case DbSchemaColumnDataType.UniqueIdentifier:
                    columnBuilder.Append("uuid ");
                    break;
                case DbSchemaColumnDataType.VarString:
                    columnBuilder.Append(string.Format("varchar({0}) ", column.Length));
                    break;
                case DbSchemaColumnDataType.Text:
                    columnBuilder.Append("text ");
                    break;
                case DbSchemaColumnDataType.Blob:
                    columnBuilder.Append("bytea ");
                    break;
            }
            
            // NewUniqueIdentifier has no case here, so uuid columns get no DEFAULT clause.
            switch (column.Default)
            {
                case DbSchemaColumnDefault.CurrentDateTime:
                    columnBuilder.Append("DEFAULT(CURRENT_TIMESTAMP) ");
                    break;
                case DbSchemaColumnDefault.Zero:
                    columnBuilder.Append("DEFAULT(0) ");
                    break;
                case DbSchemaColumnDefault.One:
                    columnBuilder.Append("DEFAULT(1) ");
                    break;
                case DbSchemaColumnDefault.Two:
                    columnBuilder.Append("DEFAULT(2) ");
                    break;
                case DbSchemaColumnDefault.Three:
                    columnBuilder.Append("DEFAULT(3) ");
                    break;
            }

            columnBuilder.Append(column.NotNull ? "NOT NULL" : "NULL");

            return columnBuilder.ToString();
        }

        public override string GenerateTableColumnConstriant(string schema, DbSchemaTable table, DbSchemaTableColumnIndex constraint)
        {
            string columns = string.Join(",", constraint.Columns.Select(c => c.ToLower()));

            // PrimaryKey is checked before Unique and Clustered is not read. The table name is
            // used as given, while the listed columns are lower-cased; an entry with neither flag
            // yields null.
            if (constraint.PrimaryKey)
            {
                return "\tCONSTRAINT pk_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("x8") + " PRIMARY KEY (" + columns + ")";
            }

            if (constraint.Unique)
            {
                return "\tCONSTRAINT ix_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("x8") + " UNIQUE (" + columns + ")";
            }

            return null;
        }

        public override string GenerateTableColumnIndex(string schema, DbSchemaTable table, DbSchemaTableColumnIndex index)
        {
            string columns = string.Join(",", index.Columns.Select(c => c.ToLower()));
            // Unlike the constraint names, the table part of the index name is lower-cased.
            return "CREATE INDEX ix_" + table.Name.ToLower() + "_" + System.Guid.NewGuid().GetHashCode().ToString("x8") + " ON " + schema.ToLower() + "." + table.Name.ToLower() + " (" + columns + ")";
        }
    }
}
