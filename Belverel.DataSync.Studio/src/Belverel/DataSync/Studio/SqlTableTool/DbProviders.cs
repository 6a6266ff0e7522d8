using System.Linq;
using System.Text;
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Studio.SqlTableTool.Interfaces;
using Belverel.DataSync.Studio.SqlTableTool.Models;

namespace Belverel.DataSync.Studio.SqlTableTool
{
    /// <summary>
    /// CREATE TABLE script for one database engine (the layout of 032's DbSchemaDefinitionWriter):
    /// the columns, then the constraint indexes inside the table, then the other indexes as
    /// CREATE INDEX statements. Subclasses give the engine's quoting, types and defaults.
    /// </summary>
    internal abstract class DbProviderBase : IDbSchemaProvider
    {
        protected abstract string Quote(string name);
        protected abstract string ColumnType(DbSchemaTableColumn column);
        protected abstract string Identity { get; }
        protected abstract string DefaultValue(DbSchemaColumnDefault value);
        protected virtual string StatementEnd => ";";

        protected virtual string TableName(DbSchemaTable table) =>
            string.IsNullOrEmpty(table.Schema) ? Quote(table.Name) : Quote(table.Schema) + "." + Quote(table.Name);

        public string GenerateCreateTableObject(DbSchemaTable table)
        {
            var hash = new HashHelper(HashHelper.HashType.MD5);
            var sb = new StringBuilder();
            sb.AppendLine("CREATE TABLE " + TableName(table) + " (");

            var lines = table.Columns.Select(c =>
            {
                var line = "\t" + Quote(c.Name) + " " + ColumnType(c);
                if (c.Identity) line += " " + Identity;
                var def = DefaultValue(c.Default);
                if (!string.IsNullOrEmpty(def)) line += " DEFAULT " + def;
                return line + (c.NotNull || c.PrimaryKey ? " NOT NULL" : " NULL");
            }).ToList();

            foreach (var constraint in table.Indexes.Where(i => i.Type == DbSchemaTableColumnIndexType.Constraint))
            {
                var columns = string.Join(", ", constraint.Columns.Select(Quote));
                var name = Quote(constraint.Name ?? constraint.GetName(hash, table, "Name"));
                lines.Add("\tCONSTRAINT " + name + (constraint.PrimaryKey ? " PRIMARY KEY" : " UNIQUE") + ClusteredText(constraint) + " (" + columns + ")");
            }

            sb.AppendLine(string.Join("," + System.Environment.NewLine, lines));
            sb.AppendLine(")" + StatementEnd);

            foreach (var index in table.Indexes.Where(i => i.Type == DbSchemaTableColumnIndexType.Index))
            {
                var name = Quote(index.Name ?? index.GetName(hash, table, "Name"));
                sb.AppendLine("CREATE " + (index.Unique ? "UNIQUE " : string.Empty) + "INDEX " + name + " ON " + TableName(table) + " (" + string.Join(", ", index.Columns.Select(Quote)) + ")" + StatementEnd);
            }

            return sb.ToString();
        }

        protected virtual string ClusteredText(DbSchemaTableColumnIndex index) => string.Empty;
    }

    /// <summary>
    /// SQL Server.
    /// </summary>
    internal class SqlClientDbProvider : DbProviderBase
    {
        protected override string Quote(string name) => "[" + name.Replace("]", "]]") + "]";
        protected override string Identity => "IDENTITY(1, 1)";
        protected override string StatementEnd => string.Empty;
        protected override string ClusteredText(DbSchemaTableColumnIndex index) => index.Clustered ? " CLUSTERED" : " NONCLUSTERED";

        protected override string ColumnType(DbSchemaTableColumn c)
        {
            switch (c.Type)
            {
                case DbSchemaColumnDataType.TinyInt: return "tinyint";
                case DbSchemaColumnDataType.Integer: return "int";
                case DbSchemaColumnDataType.BigInteger: return "bigint";
                case DbSchemaColumnDataType.Double: return "float";
                case DbSchemaColumnDataType.Decimal: return $"decimal({c.Precision}, {c.Scale})";
                case DbSchemaColumnDataType.Boolean: return "bit";
                case DbSchemaColumnDataType.DateTime: return "datetime";
                case DbSchemaColumnDataType.UniqueIdentifier: return "uniqueidentifier";
                case DbSchemaColumnDataType.VarString: return $"nvarchar({c.Length})";
                case DbSchemaColumnDataType.Blob: return "varbinary(MAX)";
                default: return "nvarchar(MAX)";
            }
        }

        protected override string DefaultValue(DbSchemaColumnDefault value)
        {
            switch (value)
            {
                case DbSchemaColumnDefault.CurrentDateTime: return "(getutcdate())";
                case DbSchemaColumnDefault.NewUniqueIdentifier: return "(newid())";
                case DbSchemaColumnDefault.Zero: return "(0)";
                case DbSchemaColumnDefault.One: return "(1)";
                case DbSchemaColumnDefault.Two: return "(2)";
                case DbSchemaColumnDefault.Three: return "(3)";
                default: return null;
            }
        }
    }

    /// <summary>
    /// PostgreSQL.
    /// </summary>
    internal class PostgreSqlDbProvider : DbProviderBase
    {
        protected override string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        protected override string Identity => "GENERATED BY DEFAULT AS IDENTITY";

        protected override string ColumnType(DbSchemaTableColumn c)
        {
            switch (c.Type)
            {
                case DbSchemaColumnDataType.TinyInt: return "smallint";
                case DbSchemaColumnDataType.Integer: return "integer";
                case DbSchemaColumnDataType.BigInteger: return "bigint";
                case DbSchemaColumnDataType.Double: return "double precision";
                case DbSchemaColumnDataType.Decimal: return $"numeric({c.Precision}, {c.Scale})";
                case DbSchemaColumnDataType.Boolean: return "boolean";
                case DbSchemaColumnDataType.DateTime: return "timestamp";
                case DbSchemaColumnDataType.UniqueIdentifier: return "uuid";
                case DbSchemaColumnDataType.VarString: return $"varchar({c.Length})";
                case DbSchemaColumnDataType.Blob: return "bytea";
                default: return "text";
            }
        }

        protected override string DefaultValue(DbSchemaColumnDefault value)
        {
            switch (value)
            {
                case DbSchemaColumnDefault.CurrentDateTime: return "(now() at time zone 'utc')";
                case DbSchemaColumnDefault.NewUniqueIdentifier: return "gen_random_uuid()";
                case DbSchemaColumnDefault.Zero: return "0";
                case DbSchemaColumnDefault.One: return "1";
                case DbSchemaColumnDefault.Two: return "2";
                case DbSchemaColumnDefault.Three: return "3";
                default: return null;
            }
        }
    }

    /// <summary>
    /// MySQL / MariaDB.
    /// </summary>
    internal class MySqlDbProvider : DbProviderBase
    {
        protected override string Quote(string name) => "`" + name.Replace("`", "``") + "`";
        protected override string Identity => "AUTO_INCREMENT";

        // MySQL has no schemas inside a database: the table name alone.
        protected override string TableName(DbSchemaTable table) => Quote(table.Name);

        protected override string ColumnType(DbSchemaTableColumn c)
        {
            switch (c.Type)
            {
                case DbSchemaColumnDataType.TinyInt: return "tinyint";
                case DbSchemaColumnDataType.Integer: return "int";
                case DbSchemaColumnDataType.BigInteger: return "bigint";
                case DbSchemaColumnDataType.Double: return "double";
                case DbSchemaColumnDataType.Decimal: return $"decimal({c.Precision}, {c.Scale})";
                case DbSchemaColumnDataType.Boolean: return "bit";
                case DbSchemaColumnDataType.DateTime: return "datetime";
                case DbSchemaColumnDataType.UniqueIdentifier: return "char(36)";
                case DbSchemaColumnDataType.VarString: return $"varchar({c.Length})";
                case DbSchemaColumnDataType.Blob: return "longblob";
                // MySQL / MariaDB can't key a text column without a prefix length.
                default: return c.PrimaryKey ? "varchar(255)" : "longtext";
            }
        }

        protected override string DefaultValue(DbSchemaColumnDefault value)
        {
            switch (value)
            {
                case DbSchemaColumnDefault.CurrentDateTime: return "CURRENT_TIMESTAMP";
                case DbSchemaColumnDefault.NewUniqueIdentifier: return "(uuid())";
                case DbSchemaColumnDefault.Zero: return "0";
                case DbSchemaColumnDefault.One: return "1";
                case DbSchemaColumnDefault.Two: return "2";
                case DbSchemaColumnDefault.Three: return "3";
                default: return null;
            }
        }
    }
}
