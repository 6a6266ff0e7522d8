/*
 * Produces MySQL-style DDL by overriding the base writer's name, column, constraint and index
 * helpers, while GenerateTable and GenerateSchema are inherited unchanged, so the statement
 * layout, commas and GO lines come from the base class. Identifiers are quoted with backticks
 * instead of brackets. Column types differ where the base uses SQL Server types: unique
 * identifiers become binary(16), text mediumtext and blobs mediumblob. Constraint and index names
 * keep the random eight-digit hex suffix.
 */
using System.Linq;
using System.Text;

namespace Belverel.Console.Library.DbSchema
{
    public class DbSchemaDefinitionWriterMySQL : DbSchemaDefinitionWriter
    {
        public override string GenerateTableName(DbSchemaTable table, string schema)
        {
            // Backtick-quotes both parts, e.g. schema app and table Users give `app`.`Users`.
            return "`" + schema + "`.`" + table.Name + "`";
        }

        /// <summary>
        /// Builds the same column line shape as the base, with backtick quoting and AUTO_INCREMENT
        /// in place of IDENTITY(1, 1). For example, a BigInteger Id with Identity and NotNull set
        /// gives "\t`Id` bigint AUTO_INCREMENT NOT NULL".
        /// </summary>
        public override string GenerateTableColumn(string schema, DbSchemaTable table, DbSchemaTableColumn column)
        {
            StringBuilder columnBuilder = new StringBuilder();

            columnBuilder.Append("\t`" + column.Name + "` ");

            switch (column.Type)
            {
                case DbSchemaColumnDataType.BigInteger:
                    columnBuilder.Append("bigint ");
                    break;
                case DbSchemaColumnDataType.Integer:
                    columnBuilder.Append("int ");
                    break;
                case DbSchemaColumnDataType.Boolean:
                    columnBuilder.Append("bit ");
                    break;
                case DbSchemaColumnDataType.DateTime:
                    columnBuilder.Append("datetime ");
                    break;
                case DbSchemaColumnDataType.UniqueIdentifier:
                    // A Guid is stored as 16 raw bytes rather than a native identifier type.
                    columnBuilder.Append("binary(16) ");
                    break;
                case DbSchemaColumnDataType.VarString:
                    columnBuilder.Append(string.Format("nvarchar({0}) ", column.Length));
                    break;
                case DbSchemaColumnDataType.Text:
                    columnBuilder.Append("mediumtext ");
                    break;
                case DbSchemaColumnDataType.Blob:
                    columnBuilder.Append("mediumblob ");
                    break;
            }

            if (column.Identity)
            {
                columnBuilder.Append("AUTO_INCREMENT ");
            }
            
            // NewUniqueIdentifier has no case here, so such columns get no DEFAULT clause, as do
            // None and any other unlisted value.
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

        /// <summary>
        /// Same decision order as the base: PrimaryKey is checked before Unique, Clustered picks
        /// the keyword, and an entry with neither flag yields null.
        /// </summary>
        public override string GenerateTableColumnConstriant(string schema, DbSchemaTable table, DbSchemaTableColumnIndex constraint)
        {
            string columns = string.Join(",", constraint.Columns.Select(c => "`" + c + "`"));

            if (constraint.PrimaryKey && constraint.Clustered)
            {
                return "\tCONSTRAINT `PK_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "` PRIMARY KEY CLUSTERED (" + columns + ")";
            }

            if (constraint.PrimaryKey && !constraint.Clustered)
            {
                return "\tCONSTRAINT `PK_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "` PRIMARY KEY NONCLUSTERED (" + columns + ")";
            }

            if (constraint.Unique && constraint.Clustered)
            {
                return "\tCONSTRAINT `IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "` UNIQUE CLUSTERED (" + columns + ")";
            }

            if (constraint.Unique && !constraint.Clustered)
            {
                return "\tCONSTRAINT `IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "` UNIQUE NONCLUSTERED (" + columns + ")";
            }

            return null;
        }

        public override string GenerateTableColumnIndex(string schema, DbSchemaTable table, DbSchemaTableColumnIndex index)
        {
            string columns = string.Join(",", index.Columns.Select(c => "`" + c + "`"));
            // Clustered is not read here; every index becomes a plain CREATE INDEX with a random
            // eight-digit hex suffix on its name.
            return "CREATE INDEX `IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "` ON `" + schema + "`.`" + table.Name + "` (" + columns + ")";
        }
    }
}
