/*
 * Turns a DbSchemaDefinition into SQL Server DDL text. GenerateSchema walks the tables and calls
 * GenerateTable for each. GenerateTable builds one CREATE TABLE statement from the per-column and
 * per-constraint helpers, then appends a CREATE INDEX statement for each index entry, with GO
 * lines between statements. All helpers are virtual, so the MySQL and Postgres writers reuse this
 * layout and change only quoting, type names and clauses. Constraint and index names end in a
 * random hex suffix, so the same definition yields different names on each run.
 */
using System.Linq;
using System.Text;

namespace Belverel.Console.Library.DbSchema
{    
    public class DbSchemaDefinitionWriter
    {
        /// <summary>
        /// Appends each table's block in the order definition.Tables enumerates. No separator is
        /// added because every block already ends with a GO line; an empty table list gives an
        /// empty string.
        /// </summary>
        public string GenerateSchema(DbSchemaDefinition definition, string schema)
        {
            StringBuilder schemaBuilder = new StringBuilder();

            foreach (var table in definition.Tables)
            {
                schemaBuilder.Append(GenerateTable(table, schema));
            }

            return schemaBuilder.ToString();
        }

        /// <summary>
        /// Builds one table block. For example, table Users in schema dbo with columns Id and Email
        /// and one Index entry gives "CREATE TABLE [dbo].[Users] (", the two column lines joined by
        /// a comma and newline, ")", then "GO", the CREATE INDEX line and a final "GO".
        /// </summary>
        public virtual string GenerateTable(DbSchemaTable table, string schema)
        {
            StringBuilder tableDefinition = new StringBuilder();

            // This flag is true once anything has been written; it decides
            // whether a comma is needed before the next item.
            bool notFirst = false;

            tableDefinition.AppendLine("CREATE TABLE " + this.GenerateTableName(table, schema) + " (");

            foreach (var column in table.Columns)
            {
                if (notFirst)
                {
                    tableDefinition.Append(",");
                    tableDefinition.AppendLine();
                }
                
                tableDefinition.Append(GenerateTableColumn(schema, table, column));
                notFirst = true;           
            }

            // Only Constraint entries go inside the parentheses; Index entries are written after
            // the closing parenthesis. The notFirst flag is set only by the column loop, so a
            // comma precedes each constraint whenever at least one column was written.
            foreach (var constraint in table.Indexes.Where(p => p.Type == DbSchemaTableColumnIndexType.Constraint))
            {
                if (notFirst)
                {
                    tableDefinition.Append(",");
                    tableDefinition.AppendLine();
                }
                
                // When the helper returns null, AppendLine adds only a line break.
                tableDefinition.AppendLine(GenerateTableColumnConstriant(schema, table, constraint));
            }

            tableDefinition.AppendLine(")");

            // Each index becomes its own statement after the table, preceded by a GO line, and the
            // block's last GO follows them.
            foreach (var index in table.Indexes.Where(p => p.Type == DbSchemaTableColumnIndexType.Index))
            {
                tableDefinition.AppendLine("GO");
                tableDefinition.AppendLine(GenerateTableColumnIndex(schema, table, index));
            }
            tableDefinition.AppendLine("GO");

            return tableDefinition.ToString();
        }

        public virtual string GenerateTableName(DbSchemaTable table, string schema)
        {
            // Bracket-quotes both parts, e.g. schema dbo and table Users give [dbo].[Users].
            return "[" + schema + "].[" + table.Name + "]";
        }

        /// <summary>
        /// Builds one column line: tab, bracketed name, type, optional IDENTITY, optional DEFAULT,
        /// then NULL or NOT NULL. For example, a VarString column Email with Length 50 and NotNull
        /// set gives "\t[Email] nvarchar(50) NOT NULL".
        /// </summary>
        public virtual string GenerateTableColumn(string schema, DbSchemaTable table, DbSchemaTableColumn column )
        {
            StringBuilder columnBuilder = new StringBuilder();

            columnBuilder.Append("\t[" + column.Name + "] ");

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
                    columnBuilder.Append("uniqueidentifier ");
                    break;
                case DbSchemaColumnDataType.VarString:
                    // Length is written as given, so it must be set for VarString columns; the
                    // default of 0 gives nvarchar(0).
                    columnBuilder.Append(string.Format("nvarchar({0}) ", column.Length));
                    break;
                case DbSchemaColumnDataType.Text:
                    columnBuilder.Append("nvarchar(MAX) ");
                    break;
                case DbSchemaColumnDataType.Blob:
                    columnBuilder.Append("varbinary(MAX) ");
                    break;
            }

            if (column.Identity)
            {
                columnBuilder.Append("IDENTITY(1, 1) ");
            }

            // None, and any value without a case here, adds no DEFAULT clause.
            switch (column.Default)
            {
                case DbSchemaColumnDefault.CurrentDateTime:
                    columnBuilder.Append("DEFAULT(getutcdate()) ");
                    break;
                case DbSchemaColumnDefault.NewUniqueIdentifier:
                    columnBuilder.Append("DEFAULT(newid()) ");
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

            // Written last with no trailing space, so the column line ends on the null rule.
            columnBuilder.Append(column.NotNull ? "NOT NULL" : "NULL");

            return columnBuilder.ToString();
        }

        /// <summary>
        /// Checks PrimaryKey before Unique, so an entry with both set becomes a primary key, and
        /// Clustered picks CLUSTERED or NONCLUSTERED. The name is PK_ or IX_ plus the table name
        /// and the hash of a new Guid as eight uppercase hex digits; a hash of -1 gives FFFFFFFF,
        /// e.g. PK_Users_FFFFFFFF.
        /// </summary>
        public virtual string GenerateTableColumnConstriant(string schema, DbSchemaTable table, DbSchemaTableColumnIndex constraint)
        {
            string columns = string.Join(",", constraint.Columns.Select(c => "[" + c + "]"));

            if (constraint.PrimaryKey && constraint.Clustered)
            {
                return "\tCONSTRAINT [PK_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "] PRIMARY KEY CLUSTERED (" + columns + ")";
            }

            if (constraint.PrimaryKey && !constraint.Clustered)
            {
                return "\tCONSTRAINT [PK_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "] PRIMARY KEY NONCLUSTERED (" + columns + ")";
            }

            if (constraint.Unique && constraint.Clustered)
            {
                return "\tCONSTRAINT [IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "] UNIQUE CLUSTERED (" + columns + ")";
            }

            if (constraint.Unique && !constraint.Clustered)
            {
                return "\tCONSTRAINT [IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "] UNIQUE NONCLUSTERED (" + columns + ")";
            }

            // An entry with neither PrimaryKey nor Unique yields null, which GenerateTable writes
            // as a blank line.
            return null;
        }

        /// <summary>
        /// Clustered picks CLUSTERED or NONCLUSTERED; the name gets the same random eight-digit hex
        /// suffix as the constraints, and Unique and PrimaryKey are not read here.
        /// </summary>
        public virtual string GenerateTableColumnIndex(string schema, DbSchemaTable table, DbSchemaTableColumnIndex index)
        {
            string columns = string.Join(",", index.Columns.Select(c => "[" + c + "]"));

            if (index.Clustered)
            {
                return "CREATE CLUSTERED INDEX [IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "] ON [" + schema + "].[" + table.Name + "] (" + columns + ")";
            }

            return "CREATE NONCLUSTERED INDEX [IX_" + table.Name + "_" + System.Guid.NewGuid().GetHashCode().ToString("X8") + "] ON [" + schema + "].[" + table.Name + "] (" + columns + ")";
        }
    }
}
