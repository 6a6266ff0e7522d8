using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Schema collections for an ODBC connection read from the standard INFORMATION_SCHEMA views,
    /// shaped like the ODBC GetSchema collections (TABLE_CAT, TABLE_SCHEM, TABLE_NAME, ...). Used
    /// where OdbcConnection.GetSchema is not available (Mono's System.Data lacks the ODBC metadata
    /// it needs and throws). For the current database only; a schema equal to the database name
    /// (MySQL / MariaDB) is reported as no schema.
    /// </summary>
    internal static class OdbcInformationSchema
    {
        private static readonly string[] systemSchemas = { "information_schema", "pg_catalog", "mysql", "performance_schema", "sys" };

        public static DataTable GetSchema(OdbcConnection connection, string collectionName, string[] restriction)
        {
            string schema = restriction != null && restriction.Length > 1 ? restriction[1] : null;
            string name = restriction != null && restriction.Length > 2 ? restriction[2] : null;

            switch (collectionName)
            {
                case "MetaDataCollections":
                    DataTable collections = new DataTable(collectionName);
                    collections.Columns.Add("CollectionName", typeof(string));
                    foreach (string c in new[] { "MetaDataCollections", "DataSourceInformation", "DataTypes", "Tables", "Columns", "Indexes", "Procedures", "ProcedureParameters" })
                        collections.Rows.Add(c);
                    return collections;

                case "DataSourceInformation":
                    DataTable info = new DataTable(collectionName);
                    info.Columns.Add("ParameterMarkerFormat", typeof(string));
                    info.Columns.Add("QuotedIdentifierPattern", typeof(string));
                    bool backQuote = connection.Driver.IndexOf("maodbc", StringComparison.OrdinalIgnoreCase) >= 0
                        || connection.Driver.IndexOf("myodbc", StringComparison.OrdinalIgnoreCase) >= 0;
                    info.Rows.Add("?", backQuote ? "`(([^`]|``)*)`" : "\"(([^\"]|\"\")*)\"");
                    return info;

                case "DataTypes":
                    return DataTypes(connection);

                case "Tables":
                    return Query(connection, collectionName,
                        "SELECT TABLE_SCHEMA AS TABLE_CAT, TABLE_SCHEMA AS TABLE_SCHEM, TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE " + InDatabase("TABLE_SCHEMA", "TABLE_CATALOG", schema),
                        Args(connection, schema));

                case "Columns":
                    return Query(connection, collectionName,
                        "SELECT TABLE_SCHEMA AS TABLE_CAT, TABLE_SCHEMA AS TABLE_SCHEM, TABLE_NAME, COLUMN_NAME, DATA_TYPE AS TYPE_NAME, CHARACTER_MAXIMUM_LENGTH AS COLUMN_SIZE, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE, ORDINAL_POSITION FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = ? AND " + InDatabase("TABLE_SCHEMA", "TABLE_CATALOG", schema),
                        Prepend(name, Args(connection, schema)));

                case "Indexes":
                    return Query(connection, collectionName,
                        "SELECT k.TABLE_SCHEMA AS TABLE_CAT, k.TABLE_SCHEMA AS TABLE_SCHEM, k.TABLE_NAME, 0 AS NON_UNIQUE, t.CONSTRAINT_NAME AS INDEX_NAME, k.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS t JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k ON t.CONSTRAINT_NAME = k.CONSTRAINT_NAME AND t.TABLE_SCHEMA = k.TABLE_SCHEMA AND t.TABLE_NAME = k.TABLE_NAME WHERE t.CONSTRAINT_TYPE IN ('PRIMARY KEY', 'UNIQUE') AND k.TABLE_NAME = ? AND " + InDatabase("k.TABLE_SCHEMA", "k.TABLE_CATALOG", schema),
                        Prepend(name, Args(connection, schema)));

                case "Procedures":
                    return Query(connection, collectionName,
                        "SELECT ROUTINE_SCHEMA AS PROCEDURE_CAT, ROUTINE_SCHEMA AS PROCEDURE_SCHEM, ROUTINE_NAME AS PROCEDURE_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'PROCEDURE' AND " + InDatabase("ROUTINE_SCHEMA", "ROUTINE_CATALOG", schema),
                        Args(connection, schema));

                case "ProcedureParameters":
                    DataTable parameters = Query(connection, collectionName,
                        "SELECT SPECIFIC_SCHEMA AS PROCEDURE_CAT, SPECIFIC_SCHEMA AS PROCEDURE_SCHEM, SPECIFIC_NAME AS PROCEDURE_NAME, PARAMETER_NAME AS COLUMN_NAME, DATA_TYPE AS TYPE_NAME, ORDINAL_POSITION, PARAMETER_MODE FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME = ? AND PARAMETER_NAME IS NOT NULL AND " + InDatabase("SPECIFIC_SCHEMA", "SPECIFIC_CATALOG", schema),
                        Prepend(name, Args(connection, schema)));
                    // ODBC parameter types: 1 input, 2 input/output, 4 output.
                    parameters.Columns.Add("COLUMN_TYPE", typeof(int));
                    foreach (DataRow row in parameters.Rows)
                    {
                        string mode = Convert.ToString(row["PARAMETER_MODE"], CultureInfo.InvariantCulture);
                        row["COLUMN_TYPE"] = mode == "INOUT" ? 2 : mode == "OUT" ? 4 : 1;
                    }
                    return parameters;
            }

            throw new ArgumentException(string.Format("The schema collection [{0}] is not supported.", collectionName), "collectionName");
        }

        /// <summary>
        /// The current database (schema name for MySQL / MariaDB, catalog name for the others),
        /// or the given schema, without the system schemas.
        /// </summary>
        private static string InDatabase(string schemaColumn, string catalogColumn, string schema)
        {
            string filter = string.Format("({0} = ? OR {1} = ?) AND {0} NOT IN ('{2}')", schemaColumn, catalogColumn, string.Join("', '", systemSchemas));
            if (schema != null)
                filter += string.Format(" AND {0} = ?", schemaColumn);
            return filter;
        }

        private static List<object> Args(OdbcConnection connection, string schema)
        {
            List<object> args = new List<object> { connection.Database, connection.Database };
            if (schema != null) args.Add(schema);
            return args;
        }

        private static List<object> Prepend(string value, List<object> args)
        {
            args.Insert(0, value ?? string.Empty);
            return args;
        }

        private static DataTable Query(OdbcConnection connection, string collectionName, string sql, List<object> args)
        {
            DataTable table = new DataTable(collectionName);
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                foreach (object arg in args)
                    command.Parameters.AddWithValue("?", arg);
                using (OdbcDataAdapter adapter = new OdbcDataAdapter(command))
                    adapter.Fill(table);
            }

            // A schema that is the database itself (MySQL / MariaDB) is no schema.
            foreach (DataColumn column in table.Columns)
            {
                if (column.ColumnName != "TABLE_SCHEM" && column.ColumnName != "PROCEDURE_SCHEM") continue;
                foreach (DataRow row in table.Rows)
                {
                    if (Convert.ToString(row[column], CultureInfo.InvariantCulture) == connection.Database)
                        row[column] = DBNull.Value;
                }
            }
            return table;
        }

        /// <summary>
        /// One row per type name used by the database's columns and parameters, with the ODBC type
        /// and CLR type that name stands for. The name is reduced to its first word, as the
        /// navigator looks types up by it.
        /// </summary>
        private static DataTable DataTypes(OdbcConnection connection)
        {
            DataTable names = Query(connection, "Names",
                "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE " + InDatabase("TABLE_SCHEMA", "TABLE_CATALOG", null) +
                " UNION SELECT DATA_TYPE FROM INFORMATION_SCHEMA.PARAMETERS WHERE " + InDatabase("SPECIFIC_SCHEMA", "SPECIFIC_CATALOG", null),
                new List<object> { connection.Database, connection.Database, connection.Database, connection.Database });

            DataTable types = new DataTable("DataTypes");
            types.Columns.Add("TypeName", typeof(string));
            types.Columns.Add("ProviderDbType", typeof(int));
            types.Columns.Add("DataType", typeof(string));
            types.Columns.Add("IsFixedLength", typeof(bool));

            HashSet<string> seen = new HashSet<string>();
            Regex firstWord = new Regex(@"\w+");
            foreach (DataRow row in names.Rows)
            {
                Match m = firstWord.Match(Convert.ToString(row[0], CultureInfo.InvariantCulture));
                if (!m.Success || !seen.Add(m.Value)) continue;

                OdbcType odbcType;
                Type clrType;
                bool fixedLength = true;
                switch (m.Value.ToLowerInvariant())
                {
                    case "int": case "integer": case "mediumint": case "int4": case "serial":
                        odbcType = OdbcType.Int; clrType = typeof(int); break;
                    case "bigint": case "int8": case "bigserial":
                        odbcType = OdbcType.BigInt; clrType = typeof(long); break;
                    case "smallint": case "int2": case "year":
                        odbcType = OdbcType.SmallInt; clrType = typeof(short); break;
                    case "tinyint":
                        odbcType = OdbcType.TinyInt; clrType = typeof(byte); break;
                    case "bit": case "boolean": case "bool":
                        odbcType = OdbcType.Bit; clrType = typeof(bool); break;
                    case "decimal": case "numeric": case "money":
                        odbcType = OdbcType.Numeric; clrType = typeof(decimal); break;
                    case "float": case "double": case "float8":
                        odbcType = OdbcType.Double; clrType = typeof(double); break;
                    case "real": case "float4":
                        odbcType = OdbcType.Real; clrType = typeof(float); break;
                    case "date":
                        odbcType = OdbcType.Date; clrType = typeof(DateTime); break;
                    case "datetime": case "timestamp": case "smalldatetime": case "datetime2":
                        odbcType = OdbcType.DateTime; clrType = typeof(DateTime); break;
                    case "time":
                        odbcType = OdbcType.Time; clrType = typeof(TimeSpan); break;
                    case "char": case "nchar": case "character":
                        odbcType = OdbcType.Char; clrType = typeof(string); break;
                    case "binary": case "varbinary": case "blob": case "tinyblob": case "mediumblob": case "longblob": case "bytea": case "image":
                        odbcType = OdbcType.VarBinary; clrType = typeof(byte[]); fixedLength = false; break;
                    case "uuid": case "uniqueidentifier":
                        odbcType = OdbcType.UniqueIdentifier; clrType = typeof(Guid); break;
                    default:
                        odbcType = OdbcType.VarChar; clrType = typeof(string); fixedLength = false; break;
                }
                types.Rows.Add(m.Value, (int)odbcType, clrType.FullName, fixedLength);
            }
            return types;
        }
    }
}
